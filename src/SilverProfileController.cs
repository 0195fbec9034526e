/*
 * Sets up lookups, sign-in, creation and edits for profiles, plus a search for basic users by
 * solution. Every search calls MakeSearchEntity, fills the returned entity's properties with
 * criteria, then calls the parameterless SearchEntity or SearchEntities. Because those calls take
 * no argument, the criteria must reach them through state the base controller keeps. Consumer
 * sign-in tries a refresh token first and then falls back to email and password. On a password
 * match whose token is missing or expired, it stores a new token valid for one year.
 */
using System;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
    public class SilverProfileController : SilverCentralController
    {
        /// <summary>
        /// Passes the profile configuration name to the base, so every search, retrieve and update
        /// here works on profile rows.
        /// </summary>
        public SilverProfileController(AccessControllerNewFacade accessControllerFacade)
            : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_PROFILE)
        { }
        public SilverBusinessEntity RetrieveEntity(Guid profileID)
        {
            return base.RetrieveEntity(profileID);
        }
        public SilverBusinessEntity SearchEntity(string emailAddress, string password)
        {
            // The search entity has to be made before the criteria are set, and the criteria have
            // to be set before the parameterless SearchEntity call that reads them.
            SilverBusinessEntity profileEntity = MakeSearchEntity();
            profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_EMAIL).Value = emailAddress;
            profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PASSWORD).Value = password;

            return SearchEntity();
        }
        public SilverBusinessEntity SearchEntity(string refreshToken)
        {
            SilverBusinessEntity profileEntity = MakeSearchEntity();
            profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_REFRESHTOKEN).Value = refreshToken;

            return SearchEntity();
        }
        public SilverBusinessEntityList SearchPartners(Guid? businessSystemID, Guid? lineOfBusinessID)
        {
            SilverBusinessEntity profileEntity = MakeSearchEntity();
            // Partner search always requires both flags to be 1. The two ids are passed through as
            // given, null included.
            profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_ISPARTNER).Value = 1;
            profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_ISPROFILECOMPLETE).Value = 1;
            profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_BUSINESSSYSTEMID).Value = businessSystemID;
            profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_LINEOFBUSINESSID).Value = lineOfBusinessID;

            return SearchEntities();
        }
        public SilverBusinessEntity GetSilverConsumerUser(string email, string password, string refreshToken)
        {
            SilverBusinessEntity silverConsumerUser = null;

            // Both refreshToken and password must be non-null, because .Length is read on each. An
            // empty string just skips that path.
            if (refreshToken.Length > 0)
            {
                SilverBusinessEntity tokenProfileEntity = MakeSearchEntity();
                tokenProfileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_EMAIL).Value = email;
                tokenProfileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_REFRESHTOKEN).Value = refreshToken;
                // With the "GE" operator below, only rows whose stored expiration is at or after
                // the current time match. For example, a token that expired an hour ago is not
                // found here.
                tokenProfileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_REFRESHTOKENEXPIRATIONDATE).Value = DateTime.Now;
                tokenProfileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_REFRESHTOKENEXPIRATIONDATE).SearchOperator = "GE";
                silverConsumerUser = SearchEntity();
            }
            // The password path runs only when the token path was skipped or found nothing, and a
            // password was supplied.
            if ((silverConsumerUser == null) && (password.Length > 0))
            {
                SilverBusinessEntity passwordProfileEntity = MakeSearchEntity();
                passwordProfileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_EMAIL).Value = email;
                passwordProfileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PASSWORD).Value = password;
                silverConsumerUser = SearchEntity();

                if (silverConsumerUser != null)
                {
                    object value = silverConsumerUser.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_REFRESHTOKENEXPIRATIONDATE).Value;
                    // Renews when no expiration is stored or it lies in the past. For example, a
                    // token that expired yesterday gets a new Guid and an expiration of now plus
                    // one year.
                    if ((value == null) || ((DateTime)value < DateTime.Now))
                    {

                        // The found row becomes the controller's main entity and edit mode is set,
                        // so the parameterless UpdateEntity below writes back this row with the
                        // new token values.
                        Controller.MainBusinessEntity.Data = silverConsumerUser.Data;
                        this.EditMode = EditModes.Edit;
                        silverConsumerUser.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_REFRESHTOKEN).Value = Guid.NewGuid();
                        silverConsumerUser.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_REFRESHTOKENEXPIRATIONDATE).Value = DateTime.Now.AddYears(1);
                        UpdateEntity();

                        // Searches again by email and password so the returned entity carries the
                        // token just stored. It matches properties by mapping name through
                        // Properties.Find rather than Property().
                        passwordProfileEntity = MakeSearchEntity();
                        passwordProfileEntity.Data.Properties.Find(p => (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_PROFILE_EMAIL)).Value = email;
                        passwordProfileEntity.Data.Properties.Find(p => (p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PASSWORD)).Value = password;
                        silverConsumerUser = SearchEntity();
                    }
                }
            }
            // Null when neither path matched.
            return silverConsumerUser;
        }
        public SilverBusinessEntity GetProfileByUserID(Guid userID)
        {
            // The profile id comes from the user row, so a separate user controller on the same
            // facade looks up the user first.
            SilverUserController userController = new SilverUserController(this.accessControllerFacade);
            SilverBusinessEntity user = userController.RetrieveEntity(userID);
            if (user != null)
            {
                SilverBusinessEntity profileEntity = MakeSearchEntity();
                BusinessEntityProperty p = user.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_PROFILEID);
                // A user with no profile id, or an unknown userID, yields null instead of a
                // search.
                if (p.ValueToString.Length > 0)
                {
                    profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PROFILEID).Value = p.Value;
                    return SearchEntity();
                }
            }
            return null;
        }

        public bool CreateEntity(Guid profileID, string email, string password, string profileName)
        {
            // Builds a new entity from the four given values. The result of the base CreateEntity
            // is returned unchanged.
            IBusinessEntity profile = InstantiateEntity(true);
            profile.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PROFILEID).Value = profileID;
            profile.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_EMAIL).Value = email;
            profile.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PASSWORD).Value = password;
            profile.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PROFILENAME).Value = profileName;

            return CreateEntity(profile);
        }

        public void UpdateEntity(Guid profileID, string profileName, string introduction, string aboutMe)
        {
            // Does nothing when the profile is not found. Otherwise UpdateEntity writes the row
            // that this retrieve loaded, so the retrieve must come first.
            SilverBusinessEntity profileEntity = RetrieveEntity(profileID);
            if (profileEntity != null)
            {
                profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_PROFILENAME).Value = profileName;
                profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_INTRODUCTION).Value = introduction;
                profileEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_PROFILE_ABOUTME).Value = aboutMe;
                UpdateEntity();
            }
        }
    }

    public class BasicSilverUserController : SilverCentralController
    {
        /// <summary>
        /// Bound to the basic-user configuration, so searches here run over user rows.
        /// </summary>
        public BasicSilverUserController(AccessControllerNewFacade accessControllerFacade)
            : base(accessControllerFacade, AccessControllerFacadeConstants.CONFIGURATIONNAME_BASICUSER)
        { }
        /// <summary>
        /// Returns every user row whose solution column matches the given name, as a list.
        /// </summary>
        public SilverBusinessEntityList SearchBySolution(string solutionName)
        {
            SilverBusinessEntity userEntity = MakeSearchEntity();
            userEntity.Data.Property(AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).Value = solutionName;

            return SearchEntities();
        }
    }
}
