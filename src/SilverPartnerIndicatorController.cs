/*
 * Retrieves partner indicator records by ID and searches them by instance number through the
 * shared controller base.
 */
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using System;

namespace Silver.BusinessControllers
{
    //*****************************************************************************
    //
    // SilverPartnerIndicatorController
    //
    //*****************************************************************************
    public class SilverPartnerIndicatorController : SilverCentralController
    {
        public SilverPartnerIndicatorController(AccessControllerNewFacade accessControllerFacade)
            : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_PARTNERINDICATOR)
        {
        }

        /// <summary>
        /// Casting to object binds this to the inherited overload instead of to itself.
        /// </summary>
        public SilverBusinessEntity RetrieveEntity(Guid partnerID) { return RetrieveEntity((object)partnerID); }

        public SilverBusinessEntity SearchEntity(String instanceNumber)
        {
            SilverBusinessEntity silverBusinessEntity = MakeSearchEntity();
            silverBusinessEntity.Data.Property(COLUMNNAME_INSTANCE_INSTANCENUMBER).Value = instanceNumber;
            // With no arguments this call binds to the inherited parameterless SearchEntity rather
            // than recursing into this string overload.
            return SearchEntity();
        }
    }
}
