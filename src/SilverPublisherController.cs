/*
 * Gives typed retrieval of publisher records by ID, configured for the publisher table through the
 * shared controller base.
 */
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using System;

namespace Silver.BusinessControllers
{
    //*****************************************************************************
    //
    // SilverPublisherController
    //
    //*****************************************************************************
    public class SilverPublisherController : SilverCentralController
    {
        public SilverPublisherController(AccessControllerNewFacade accessControllerFacade)
            : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_PUBLISHER)
        {
        }

        /// <summary>
        /// The object cast selects the inherited overload; without it this method would call
        /// itself.
        /// </summary>
        public SilverBusinessEntity RetrieveEntity(Guid publisherID) { return RetrieveEntity((object)publisherID); }
    }
}
