/*
 * Records an action on a business entity. The constructor takes the solution and user IDs from the
 * entity's session security properties, the entity name from its configuration and the key in
 * string form.
 */
using System;
using System.Web;
using System.Collections.Generic;
using Silver.Core;
using Silver.Security;
using Silver.BusinessEntities;


namespace Silver.BusinessControllers
{
	public class SilverBusinessEntityAction
	{
		public SilverBusinessEntityAction()
		{
		}
		public SilverBusinessEntityAction(IBusinessEntity businessEntity, string businessController, string crudAction, string message)
		{
            // ActionID is left null, and ActionDate is local time.
            ActionID = null;
            ActionDate = DateTime.Now;
            // Both lookups match by mapping property name and cast the found value to Guid, so the
            // session security properties must contain the solution and user ID entries with Guid
            // values.
            SolutionID = (Guid)businessEntity.SessionSecurityProperties.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_SOLUTIONS_SOLUTIONID).Value;
            UserID = (Guid)businessEntity.SessionSecurityProperties.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID).Value;
            BusinessController = businessController;
            BusinessEntity = businessEntity.Configuration.Name;
            ID = businessEntity.KeyProperty.ValueToString;
            CrudAction = crudAction;
            Message = message;
        }
		public Guid? ActionID { get; set; }
        public DateTime? ActionDate { get; set; }
        public Guid? SolutionID { get; set; }
		public Guid? UserID { get; set; }
		public string BusinessController { get; set; }
        public string BusinessEntity { get; set; }
        public string ID { get; set; }
        public string Message { get; set; }
		public string CrudAction { get; set; }
	}
}
