/*
 * Keeps profile data for a session: credential property sets keyed by profile ID, the ID of the
 * currently selected profile, and a web service token. Name and email are read by looking up
 * CurrentProfileID in that dictionary and then searching the matching properties by mapping name.
 * The dictionary must be filled and CurrentProfileID set before these reads return anything but
 * empty strings.
 */
using Silver.BusinessEntities;
using Silver.Security;
using System;
using System.Collections.Generic;
using Silver.Core.Security;
using static Silver.BusinessControllers.AccessControllerFacadeConstants;

namespace Silver.BusinessControllers
{
    [Serializable]
    public class SilverProfileSession

    {

        public static readonly string PROFILECREDENTIALS = "ProfileCredentials";
        private SilverWebServiceToken userManagementWebServiceToken = null;





        public SilverProfileSession()
        {


        }

        /// <summary>
        /// Identifier of current profile
        /// </summary>
        public Guid CurrentProfileID { get; set; }

        public string CurrentProfileName
        {
            get
            {
                BusinessEntityProperty p = CurrentProfileProperty(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PROFILENAME);
                // A missing property or a null value gives string.Empty, not null.
                if (p != null && p.Value != null) return p.ValueToString;
                else return string.Empty;
            }
        }

        /// <summary>
        /// Email of current profile
        /// </summary>
        public string CurrentEmailAddress
        {
            get
            {
                BusinessEntityProperty p = CurrentProfileProperty(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_EMAIL);
                if (p != null && p.Value != null) return p.ValueToString;
                else return string.Empty;
            }
        }


        /// <summary>
        /// Returns a profile property
        /// </summary>
        /// <param name="propertyName"></param>
        public BusinessEntityProperty CurrentProfileProperty(string propertyName)
        {
            // Returns the first property whose mapping name equals propertyName, compared
            // case-sensitively. Returns null when the current profile has no credentials or no
            // property matches.
            if (CurrentProfileCredentials != null) return CurrentProfileCredentials.Find(p => p.Mapping.PropertyName == propertyName);
            else return null;
        }

        /// <summary>
        /// Returns Profile properties of current profile
        /// </summary>
        public BusinessEntityProperties CurrentProfileCredentials
        {
            // Null when the dictionary was never assigned or has no entry for CurrentProfileID,
            // which is Guid.Empty until it is set.
            get { if (ProfileCredentialsDictionary != null && ProfileCredentialsDictionary.ContainsKey(CurrentProfileID)) return ProfileCredentialsDictionary[CurrentProfileID]; else return null; }
        }

        /// <summary>
        /// Session variable of the security token for calls to the User management webservice
        /// </summary>
        public SilverWebServiceToken UserManagementWebServiceToken
        {
            get { return userManagementWebServiceToken; }
            set { userManagementWebServiceToken = value; }
        }





        public Dictionary<Guid, BusinessEntityProperties> ProfileCredentialsDictionary { get; set; }

        public Guid? InstanceID { get; set; }

    }
}
