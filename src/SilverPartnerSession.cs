using System;
using Silver.Configuration;

using System.Collections.Generic;
using Silver.BusinessEntities;
using Silver.Security;

using static Silver.BusinessControllers.AccessControllerFacadeConstants;



namespace Silver.BusinessControllers
{
    /// <summary>
    /// Session state for one signed-in partner. Every Current* member is resolved by looking up
    /// CurrentPartner in the per-partner dictionaries below, so changing CurrentPartner switches
    /// all of them at once.
    /// </summary>
    [Serializable]
    public class SilverPartnerSession

    {

        public static readonly string PARTNERCREDENTIALS = "PartnerCredentials";
        private SilverWebServiceToken userManagementWebServiceToken = null;
        public SilverEditorSessionSettings EditorSettings = null;



        public SilverPartnerSession()
        {


        }

        /// <summary>
        /// Identifier of current partner
        /// </summary>
        public Guid CurrentPartner { get; set; }

        /// <summary>
        /// Current user ID
        /// </summary>
        public Guid CurrentUser
        {
            get
            {
                // The stored value is unboxed directly to Guid, so the property must hold a Guid;
                // any other type throws InvalidCastException here.
                BusinessEntityProperty p = CurrentPartnerProperty(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERID);
                if (p != null && p.Value != null) return (Guid)(p.Value);
                else return Guid.Empty;
            }
        }

        /// <summary>
        /// UserName of current partner
        /// </summary>
        public string CurrentUserName
        {
            get
            {
                // Returns null, not an empty string, when there are no credentials or the property
                // has no value.
                BusinessEntityProperty p = CurrentPartnerProperty(AccessControllerFacadeConstants.COLUMNNAME_USERS_USERNAME);
                if (p != null && p.Value != null) return p.ValueToString;
                else return null;
            }
        }

        /// <summary>
        /// Email of current partner
        /// </summary>
        public string CurrentEmail
        {
            get
            {
                BusinessEntityProperty p = CurrentPartnerProperty(AccessControllerFacadeConstants.COLUMNNAME_USERS_EMAIL);
                if (p != null && p.Value != null) return p.ValueToString;
                else return null;
            }
        }

        /// <summary>
        /// Profile identifier of current partner
        /// </summary>
        public Guid? CurrentProfileID
        {
            get
            {
                // Null means the partner has no profile; CurrentPartnerHasProfile relies on this.
                BusinessEntityProperty p = CurrentPartnerProperty(AccessControllerFacadeConstants.COLUMNNAME_USERS_PROFILEID);
                if (p != null && p.Value != null) return (Guid)(p.Value);
                else return null;
            }
        }

        /// <summary>
        /// Profiles Flag
        /// </summary>
        public bool CurrentPartnerHasProfile { get { return CurrentProfileID.HasValue; } }

        /// <summary>
        /// Publisher identifier of current partner
        /// </summary>
        public Guid? CurrentMainPublisherID
        {
            get
            {
                // The main publisher is taken to be the first entry of the publisher list, so the
                // list order matters to whoever fills PartnerPublishersDictionary.
                List<Guid> publishers = CurrentPartnerPublishers;
                if (publishers != null && publishers.Count > 0) return publishers[0];
                else return null;
            }
        }

        /// <summary>
        /// Returns a partner property
        /// </summary>
        /// <param name="propertyName"></param>
        public BusinessEntityProperty CurrentPartnerProperty(string propertyName)
        {
            // Matches on the mapping's property name, and only the first matching property is
            // returned.
            if (CurrentPartnerCredentials != null) return CurrentPartnerCredentials.Find(p => p.Mapping.PropertyName == propertyName);
            else return null;
        }

        /// <summary>
        /// Returns Partner properties of current partner
        /// </summary>
        public BusinessEntityProperties CurrentPartnerCredentials
        {
            // Null when the dictionary was never set or holds no entry for CurrentPartner. Every
            // other per-partner getter follows this pattern.
            get { if (PartnerCredentialsDictionary != null && PartnerCredentialsDictionary.ContainsKey(CurrentPartner)) return PartnerCredentialsDictionary[CurrentPartner]; else return null; }
        }

        /// <summary>
        /// List of publisher identifiers of current partner
        /// </summary>
        public List<Guid> CurrentPartnerPublishers
        {
            get { if (PartnerPublishersDictionary != null && PartnerPublishersDictionary.ContainsKey(CurrentPartner)) return PartnerPublishersDictionary[CurrentPartner]; else return null; }
        }

        /// <summary>
        /// List of main and cosolutions of current partner
        /// </summary>
        public List<string> CurrentPartnerSolutions
        {
            get
            {
                // If only the co solutions have an entry, that stored list itself is returned,
                // not a copy.
                List<string> solutions = null;
                if (MainPartnerSolutionsDictionary != null && MainPartnerSolutionsDictionary.ContainsKey(CurrentPartner))
                {
                    // solutions is always null at this point, so a copy of the main solutions is
                    // taken, which the co solutions below are appended to.
                    if (solutions != null) solutions.AddRange(MainPartnerSolutionsDictionary[CurrentPartner]);
                    else solutions = new List<string>(MainPartnerSolutionsDictionary[CurrentPartner]);
                }
                if (CoPartnerSolutionsDictionary != null && CoPartnerSolutionsDictionary.ContainsKey(CurrentPartner))
                {
                    if (solutions != null) solutions.AddRange(CoPartnerSolutionsDictionary[CurrentPartner]);
                    else solutions = CoPartnerSolutionsDictionary[CurrentPartner];
                }
                // Null when the partner has neither main nor co solutions.
                return solutions;
            }
        }

        /// <summary>
        /// List of main solutions of current partner
        /// </summary>
        public List<string> CurrentMainPartnerSolutions
        {
            get { if (MainPartnerSolutionsDictionary != null && MainPartnerSolutionsDictionary.ContainsKey(CurrentPartner)) { return MainPartnerSolutionsDictionary[CurrentPartner]; } else return null; }
        }

        /// <summary>
        /// List of cosolutions of current partner
        /// </summary>
        public List<string> CurrentCoPartnerSolutions
        {
            get { if (CoPartnerSolutionsDictionary != null && CoPartnerSolutionsDictionary.ContainsKey(CurrentPartner)) { return CoPartnerSolutionsDictionary[CurrentPartner]; } else return null; }
        }

        /// <summary>
        /// List of role identifiers of current partner
        /// </summary>
        public List<Guid> CurrentPartnerRoles
        {
            get { if (PartnerRolesDictionary != null && PartnerRolesDictionary.ContainsKey(CurrentPartner)) return PartnerRolesDictionary[CurrentPartner]; else return null; }
        }

        /// <summary>
        /// List of editor settings of current partner
        /// </summary>
        public List<SilverEditorSettings> CurrentPartnerEditorSettings
        {
            get { if (PartnerEditorSettingsDictionary != null && PartnerEditorSettingsDictionary.ContainsKey(CurrentPartner)) return PartnerEditorSettingsDictionary[CurrentPartner]; else return null; }
        }

        /// <summary>
        /// Session variable of the security token for calls to the User management webservice
        /// </summary>
        public SilverWebServiceToken UserManagementWebServiceToken
        {
            get { return userManagementWebServiceToken; }
            set { userManagementWebServiceToken = value; }
        }






        public Dictionary<Guid, BusinessEntityProperties> PartnerCredentialsDictionary { get; set; }



        public Dictionary<Guid, List<Guid>> PartnerPublishersDictionary { get; set; }



        public Dictionary<Guid, List<string>> MainPartnerSolutionsDictionary { get; set; }

        public Dictionary<Guid, List<string>> CoPartnerSolutionsDictionary { get; set; }

        public Dictionary<Guid, List<Guid>> PartnerRolesDictionary { get; set; }

        public Dictionary<Guid, List<SilverEditorSettings>> PartnerEditorSettingsDictionary { get; set; }

        /// <summary>
        /// False when there are no roles. Otherwise true only if this exact role id is in the
        /// current partner's role list.
        /// </summary>
        public bool IsPartnerInOneRole(Guid RoleTypeID)
        {
            if (CurrentPartnerRoles == null || CurrentPartnerRoles.Count == 0) return false;
            else return CurrentPartnerRoles.Contains(RoleTypeID);
        }

        /// <summary>
        /// Counter held on the session itself; nothing in this class reads or resets it.
        /// </summary>
        public int LoginRetries = 0;
    }
}
