/*
 * Hands out the central-solution controller classes, each built around the one facade given to the
 * constructor. Every property constructs a new controller on each read, so two reads of the same
 * property give two separate objects. A caller that needs one instance across several calls must
 * keep the returned reference.
 */
using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BaseProvider.Exceptions;
using Silver.Configuration;

namespace Silver.BusinessControllers
{
	public class SilverCentralControllerFactory
	{
		/// <summary>
		/// The only state here. It is passed by reference to every controller created, so whatever
		/// the facade records, such as its Errors list, is seen by all of them.
		/// </summary>
		private AccessControllerNewFacade silverCentralControllerFacade;
		
		public SilverCentralControllerFactory(AccessControllerNewFacade silverCentralControllerFacade)
		{
			this.silverCentralControllerFacade = silverCentralControllerFacade;
		}

		/// <summary>
		/// Nothing is cached: each read builds a new instance from the shared facade.
		/// </summary>
		public SilverSolutionController SilverSolutionController{get{return new SilverSolutionController(silverCentralControllerFacade);}}
		public SolutionDefaultController SolutionDefaultController{get{return new SolutionDefaultController(silverCentralControllerFacade);}}
		public SilverTemplateController SilverTemplateController{get{return new SilverTemplateController(silverCentralControllerFacade);}}
		public SilverTemplatePriceController SilverTemplatePriceController{get{return new SilverTemplatePriceController(silverCentralControllerFacade);}}
		public SilverTemplatePublisherItemController SilverTemplatePublisherItemController{get{return new SilverTemplatePublisherItemController(silverCentralControllerFacade);}}
		public SilverTemplateBackupController SilverTemplateBackupController{get{return new SilverTemplateBackupController(silverCentralControllerFacade);}}
		public SilverTemplateDetailController SilverTemplateDetailController{get{return new SilverTemplateDetailController(silverCentralControllerFacade);}}
		public SilverTemplateLanguageController SilverTemplateLanguageController{get{return new SilverTemplateLanguageController(silverCentralControllerFacade);}}
		public SilverSolutionPartnerController SilverSolutionPartnerController{get{return new SilverSolutionPartnerController(silverCentralControllerFacade);}}
		public SilverSolutionTransferController SilverSolutionTransferController{get{return new SilverSolutionTransferController(silverCentralControllerFacade);}}
		public SilverRecoderController SilverRecoderController{get{return new SilverRecoderController(silverCentralControllerFacade);}}
		public SilverPreferenceController SilverPreferenceController{get{return new SilverPreferenceController(silverCentralControllerFacade);}}
		public SilverSolutionEliminatorController SilverSolutionEliminatorController{get{return new SilverSolutionEliminatorController(silverCentralControllerFacade);}}
		public SilverSolutionDomainController SilverSolutionDomainController{get{return new SilverSolutionDomainController(silverCentralControllerFacade);}}
		public SilverUserRemarkController SilverUserRemarkController{get{return new SilverUserRemarkController(silverCentralControllerFacade);}}
		/// <summary>
		/// Each getter pays the construction cost on every read, so in a loop read it once into a
		/// local.
		/// </summary>
		public SilverAccessControllerController SilverAccessControllerController{get{return new SilverAccessControllerController(silverCentralControllerFacade);}}
		public SilverUserAccessTokenController SilverUserAccessTokenController{get{return new SilverUserAccessTokenController(silverCentralControllerFacade);}}
		public SilverUserTypeController SilverUserTypeController {get {return new SilverUserTypeController(silverCentralControllerFacade);}}
		public SilverUserGroupController SilverUserGroupController { get { return new SilverUserGroupController(silverCentralControllerFacade); } }
		public SilverUserLevelController SilverUserLevelController { get { return new SilverUserLevelController(silverCentralControllerFacade); } }
		/// <summary>
		/// BasicSilverUserController and SilverUserController are separate types, each built fresh
		/// from the same facade.
		/// </summary>
		public BasicSilverUserController BasicSilverUserController { get { return new BasicSilverUserController(silverCentralControllerFacade); } }
		public SilverUserController SilverUserController{get{return new SilverUserController(silverCentralControllerFacade);}}
		public SilverRoleLinkController SilverRoleLinkController{get{return new SilverRoleLinkController(silverCentralControllerFacade);}}
		public SilverPublisherLinkController SilverPublisherLinkController{get{return new SilverPublisherLinkController(silverCentralControllerFacade);}}
		public SilverInstanceController SilverInstanceController {get {return new SilverInstanceController(silverCentralControllerFacade);}}
		public SilverPartnerIndicatorController SilverPartnerIndicatorController{get {return new SilverPartnerIndicatorController(silverCentralControllerFacade);}}
		public SilverPublisherController SilverPublisherController {get {return new SilverPublisherController(silverCentralControllerFacade);}}
		public SilverBusinessSystemToolController SilverBusinessSystemToolController{get {return new SilverBusinessSystemToolController(silverCentralControllerFacade);}}
		public SilverPublisherItemController SilverPublisherItemController {get {return new SilverPublisherItemController(silverCentralControllerFacade);}}
	}
}
