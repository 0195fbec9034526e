/*
 * Looks up consumer key records through the shared controller base, which is configured for the
 * consumer key table. Each search method first gets a search entity from MakeSearchEntity, writes
 * its filter values into that entity's columns, and only then calls the parameterless
 * SearchEntity, so the filters must be in place before that call.
 */
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using System;

namespace Silver.BusinessControllers
{
    //*****************************************************************************
    //
    // SilverConsumerKeyController
    //
    //*****************************************************************************
    public class SilverConsumerKeyController : SilverCentralController
    {
        public SilverConsumerKeyController(AccessControllerNewFacade accessControllerFacade)
            : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_CONSUMERKEY)
        {
        }

        /// <summary>
        /// The cast to object makes the call bind to the inherited object overload; without it the
        /// method would call itself forever.
        /// </summary>
        public SilverBusinessEntity RetrieveEntity(Guid consumerKeyID) { return RetrieveEntity((object)consumerKeyID); }

        public SilverBusinessEntity SearchByConsumerKey(Guid consumerKey)
        {
            SilverBusinessEntity silverBusinessEntity = MakeSearchEntity();
            silverBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_CONSUMERKEY).Value = consumerKey;
            // Alongside the key, 1 goes into the Active column; the two user searches below set
            // the same value.
            silverBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_ACTIVE).Value = 1;

            return SearchEntity();
        }

        public SilverBusinessEntity SearchByConsumerUserID(Guid consumerKey, Guid consumerUserID)
        {
            SilverBusinessEntity silverBusinessEntity = MakeSearchEntity();
            silverBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_CONSUMERKEY).Value = consumerKey;
            silverBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_CONSUMERUSERID).Value = consumerUserID;
            silverBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_ACTIVE).Value = 1;

            return SearchEntity();
        }

        public SilverBusinessEntity SearchByConsumerUserName(Guid consumerKey, string consumerUserName)
        {
            SilverBusinessEntity silverBusinessEntity = MakeSearchEntity();
            silverBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_CONSUMERKEY).Value = consumerKey;
            // The user name is written as given, with no realm added.
            silverBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_CONSUMERUSERNAME).Value = consumerUserName;
            silverBusinessEntity.Data.Property(COLUMNNAME_CONSUMERKEY_ACTIVE).Value = 1;

            return SearchEntity();
        }
    }
}
