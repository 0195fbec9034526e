/*
 * Creates web service user sessions for service consumers. Each public overload authenticates a
 * user with a different kind of credential: a user key, an email plus a reset Guid, a user ID plus
 * a reset Guid, a user ID plus a log ID, or a username and password with an impersonated user.
 * Every overload takes the same three steps, each gated on the shared `errors` list staying empty.
 * First, unless the consumer token is already logged in, it validates the credentials. Next, it
 * tries to reuse a session stored under the supplied token, and drops it when that session belongs
 * to a different user. Last, if no session is left, it looks the user up again (falling back to
 * consumer and refresh tokens), builds a new SilverUserSession wrapped in a
 * SilverWebServiceUserSession, registers it and loads roles and cache items; any error recorded
 * anywhere makes the method return null.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

using HtmlAgilityPack;
using System.Security.Claims;
using System.Net.Mail;
using System.Xml.Serialization;

using Silver.Core;
using Silver.Configuration;
using Silver.BusinessEntities;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.BusinessControllers 
{
    public partial class AccessControllerNewFacade : AccessControllerFacadeConstants, IWebClientExceptionHandler
    {
        /// <summary>
        /// Authenticates by user key. It returns a reused session from webServiceSessions, a newly
        /// registered one, or null when any check fails. When consumerToken is already logged in,
        /// the first step is skipped, so the user is looked up only in the third step, through
        /// GetSilverUserByUserKey or, with no key, through the consumer and refresh tokens.
        /// </summary>
        public SilverWebServiceUserSession GetConsumerUserCredentialsForServiceConsumer(WebServiceSessions webServiceSessions, string userKey, string consumerToken, string consumerRefreshToken, string consumerUserToken)
        {
            SilverWebServiceUserSession session = null;
            SilverBusinessEntity consumerUser = null;
            // errors is instance state shared by every method of the facade; clearing it here
            // ensures the gates below and the final null check see only this call's errors.
            errors.Clear();

            //Check if user is not already logged in by a ConsumerCredential with the solution's web server
            if (!webServiceSessions.ConsumerAlreadyLoggedIn(consumerToken))
            {
                // A null or empty user key skips validation entirely, leaving consumerUser null so
                // the third step must resolve the user by tokens instead.
                if (userKey != null && userKey.Length > 0)
                {
                    SilverUserController userController = new SilverUserController(this);
                    // When the lookup returns several entities, only the first one is used.
                    SilverBusinessEntityList consumerUserEntities = GetSilverConsumerUser(userKey, consumerRefreshToken);
                    if (consumerUserEntities.Count > 0)
                    {
                        consumerUser = consumerUserEntities[0];
                        // The active flag is compared as the string "1"; "0", an empty value or
                        // anything else rejects the user. The user still stays in consumerUser,
                        // but the error blocks both later steps.
                        if (consumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                        {
                            errors.Add(new Silver.Core.Error("Solution user is not active."));
                        }
                    }
                    else
                    {
                        errors.Add(new Silver.Core.Error("Wrong username or password"));
                    }
                }
            }

            // The session search only runs when validation added no error.
            if (errors.Count == 0)
            {
                //We first look if there is a webservice session available
                SilverWebServiceSessionBase baseSession = webServiceSessions.GetSession(consumerUserToken);
                // Finding no session under the token is not an error; session stays null and the
                // third step builds a new one.
                if (baseSession != null)
                {
                    // A session of another type under this token is an error, so the caller gets
                    // null rather than a new session replacing it.
                    if (baseSession is SilverWebServiceUserSession)
                    {
                        // The stored key and the supplied key are compared after ToLower, so "ABC"
                        // and "abc" keep the session; a different key sets session to null so a
                        // fresh session is built for the new user.
                        session = (SilverWebServiceUserSession)baseSession;

                        //If there is a ConsumerUser but it's UserKey is different, then credentials are different, so this profile can not be re-used
                        if (userKey != null 
                            && userKey.Length > 0
                            && session.SilverUserSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERKEY).ValueToString.ToLower() != userKey.ToLower()) session = null;
                    }
                    else
                    {
                        errors.Add(new Silver.Core.Error("ConsumerUserToken refers to non-User based session."));
                    }
                }
            }

            //If session is unknown
            if (session == null && errors.Count == 0)
            {
                //If user nor password is given, we check if the token is from a previous session
                if (consumerUser == null)
                {
                    // Reached only when step one did not load a user, which happens when the
                    // consumer token was already logged in or no key was given.
                    if (userKey != null && userKey.Length > 0)
                    {
                        // This lookup uses only the key and does not pass the refresh token,
                        // unlike the first step's lookup.
                        SilverBusinessEntityList consumerUserBE = GetSilverUserByUserKey(userKey);
                        if (consumerUserBE.Count > 0)
                        {
                            consumerUser = consumerUserBE[0];
                        }
                    }
                    else if ((consumerToken != null) && (consumerToken.Length > 0) && ((consumerRefreshToken != null) && (consumerRefreshToken.Length > 0)))
                    {
                        // The token fallback needs both tokens to be non-empty; with only one of
                        // them, consumerUser stays null and the "can not be found" error follows.
                        consumerUser = GetSilverConsumerUserByToken("User", consumerToken, consumerRefreshToken);
                    }

                    if (consumerUser != null)
                    {
                        if (consumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                        {
                            errors.Add(new Silver.Core.Error("Solution user is not active."));
                        }
                    }
                    else
                    {
                        // No key and no usable token pair ends here, so the method returns null.
                        errors.Add(new Silver.Core.Error("Solution user can not be found."));
                    }
                }

                //If we have a current consumer user, we reinsert a session
                if (consumerUser != null && errors.Count == 0)
                {
                    // The ID is found by its mapped column name and cast to Guid, so the user
                    // entity must carry that column with a Guid value.
                    Guid consumerUserID = (Guid)consumerUser.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERID).Value;
                    string consumerUserName = consumerUser.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).ValueToString;
                    // The refresh token stored on the user record, not the one passed in, becomes
                    // the session's ConsumerRefreshToken.
                    string newConsumerRefreshToken = consumerUser.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKEN).ValueToString;

                    //Create UserCredentials
                    SilverUserSession userSession = new SilverUserSession();
                    // The credentials dictionary holds just this one user, keyed by its ID, and
                    // CurrentUser points at that same key.
                    userSession.UserCredentialsDictionary = new Dictionary<Guid, Silver.BusinessEntities.BusinessEntityProperties>();
                    userSession.UserCredentialsDictionary.Add(consumerUserID, consumerUser.Data.Properties);
                    userSession.CurrentUser = consumerUserID;
                    // No remote user management token applies to this login, so it is set to null.
                    userSession.UserManagementWebServiceToken = null;

                    //Create webservicecredentials
                    session = new SilverWebServiceUserSession(userSession);

                    session.ConsumerUserName = consumerUserName;
                    // Consumer and impersonated names are the same here, because the consumer acts
                    // as itself.
                    session.ImpersonatedUserName = consumerUserName;
                    session.ConsumerRefreshToken = newConsumerRefreshToken;

                    // The session is stored under its own ImpersonatedUserToken; since step two
                    // looks sessions up by the token it is given, a later call reuses this session
                    // only by passing that token.
                    webServiceSessions.AddSession(session.ImpersonatedUserToken, session);

                    // Roles and cache items are loaded into userSession after the session has been
                    // added to webServiceSessions.
                    SetUserRoles(userSession);
                    SetBasementCallCacheItems(userSession);
                }
            }
            // Any error recorded so far turns the result into null, even when a session object was
            // found or built.
            if (errors.Count > 0) session = null;
            return session;
        }
        /// <summary>
        /// Authenticates a password reset by email and reset Guid. A reset is accepted only within
        /// one day of the user's stored reset date. The three steps match the user-key overload,
        /// but an existing session is reused only for the same email, and the facade's InstanceID
        /// is copied into new sessions.
        /// </summary>
        public SilverWebServiceUserSession GetUserCredentialsForServiceConsumer(WebServiceSessions sessions, string email, Guid passwordReset, string consumerToken, string consumerRefreshToken, string consumerUserToken)
        {
            SilverWebServiceUserSession session = null;
            SilverBusinessEntity consumerUser = null;
            errors.Clear();

            //Check if user is not already logged in by a ConsumerCredential with the solution's web server
            if (!sessions.ConsumerAlreadyLoggedIn(consumerToken))
            {
                // The lookup runs even when email is empty or passwordReset is Guid.Empty; a null
                // result is reported as a failed reset.
                consumerUser = GetSilverConsumerUserByEmail(email, passwordReset, consumerRefreshToken);
                if (consumerUser != null)
                {
                    if (consumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                    {
                        errors.Add(new Silver.Core.Error("Solution user is not active."));
                    }
                    else
                    {
                        // A null reset date skips the expiry test. Example: a reset date of Monday
                        // 10:00 expires once DateTime.Now passes Tuesday 10:00; the comparison
                        // uses local time.
                        DateTime? passwordResetDate = (DateTime?)consumerUser.Data.Property(COLUMNNAME_USERS_PASSWORDRESETDATE).Value;
                        if (passwordResetDate != null && DateTime.Now > passwordResetDate.Value.AddDays(1))
                        {
                            errors.Add(new Silver.Core.Error("Password reset period has expired. Please try again."));
                        }
                    }
                }
                else
                {
                    // An unknown email or reset Guid produces this error and no session.
                    errors.Add(new Silver.Core.Error("Can not reset password for this solution user."));
                }
            }

            if (errors.Count == 0)
            {
                //We first look if there is a webservice session available
                SilverWebServiceSessionBase baseSession = sessions.GetSession(consumerUserToken);
                if (baseSession != null)
                {
                    if (baseSession is SilverWebServiceUserSession)
                    {
                        // The email comparison is exact and case-sensitive, unlike the lowercase
                        // key comparison in the user-key overload. A different email drops the
                        // session so a new one is built.
                        session = (SilverWebServiceUserSession)baseSession;

                        //If there is a ConsumerUser but it's UserKey is different, then credentials are different, so this profile can not be re-used
                        if (email != null 
                            && email.Length > 0 
                            && session.SilverUserSession.GetUserEmail() != email) session = null;
                    }
                    else
                    {
                        // A session of another type under the token blocks session creation for
                        // this call.
                        errors.Add(new Silver.Core.Error("ConsumerUserToken refers to non-User based session."));
                    }
                }
            }

            //If session is unknown
            if (session == null && errors.Count == 0)
            {
                //If user nor password is given, we check if the token is from a previous session
                if (consumerUser == null)
                {
                    // In the third step, the email lookup needs both a non-empty email and a
                    // non-empty reset Guid; otherwise only the token pair can identify the user.
                    if ((email != null) 
                        && (email.Length > 0)
                        && (passwordReset != Guid.Empty))
                    {
                        consumerUser = GetSilverConsumerUserByEmail(email, passwordReset, consumerRefreshToken);
                    }
                    else if ((consumerToken != null) && (consumerToken.Length > 0) && ((consumerRefreshToken != null) && (consumerRefreshToken.Length > 0)))
                    {
                        consumerUser = GetSilverConsumerUserByToken("User", consumerToken, consumerRefreshToken);
                    }

                    if (consumerUser != null)
                    {
                        if (consumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                        {
                            // Here an inactive user gets the same message as an unknown one, while
                            // the first step reports inactivity explicitly.
                            errors.Add(new Silver.Core.Error("Can not reset password for this solution user."));
                        }
                        else
                        {
                            // The same one-day expiry rule is applied again, because a user loaded
                            // only in this step has not been checked yet.
                            DateTime? passwordResetDate = (DateTime?)consumerUser.Data.Property(COLUMNNAME_USERS_PASSWORDRESETDATE).Value;
                            if (passwordResetDate != null && DateTime.Now > passwordResetDate.Value.AddDays(1))
                            {
                                errors.Add(new Silver.Core.Error("Password reset period has expired. Please try again."));
                            }
                        }
                    }
                    else
                    {
                        errors.Add(new Silver.Core.Error("Can not reset password for this solution user."));
                    }
                }

                //If we have a current consumer user, we reinsert a session
                if (consumerUser != null && errors.Count == 0)
                {
                    // ID, name and refresh token are read through Property by column name. A
                    // missing or non-Guid ID value makes the cast fail.
                    Guid consumerUserID = (Guid)consumerUser.Data.Property(COLUMNNAME_USERS_USERID).Value;
                    string consumerUserName = consumerUser.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString;
                    string newConsumerRefreshToken = consumerUser.Data.Property(COLUMNNAME_USERS_REFRESHTOKEN).ValueToString;

                    //Create UserCredentials
                    SilverUserSession userSession = new SilverUserSession();
                    userSession.UserCredentialsDictionary = new Dictionary<Guid, Silver.BusinessEntities.BusinessEntityProperties>();
                    userSession.UserCredentialsDictionary.Add(consumerUserID, consumerUser.Data.Properties);
                    // The facade's InstanceID ties the new user session to this instance.
                    userSession.InstanceID = InstanceID;
                    userSession.CurrentUser = consumerUserID;
                    userSession.UserManagementWebServiceToken = null;

                    //Create webservicecredentials
                    session = new SilverWebServiceUserSession(userSession);

                    session.ConsumerUserName = consumerUserName;
                    session.ImpersonatedUserName = consumerUserName;
                    session.ConsumerRefreshToken = newConsumerRefreshToken;

                    // The new session is registered under its ImpersonatedUserToken, the key step
                    // two uses when a later call presents that token.
                    sessions.AddSession(session.ImpersonatedUserToken, session);

                    SetUserRoles(userSession);
                    SetBasementCallCacheItems(userSession);
                }
            }
            // Any error returns null at once.
            if (errors.Count > 0) return null;
            return session;
        }
        /// <summary>
        /// Authenticates a password reset by user ID and reset Guid. Step one runs only when both
        /// Guids are non-empty and the consumer is not logged in. An existing session is reused
        /// when its CurrentUser equals silverUserID, and the user ID of a new session comes from
        /// the entity's key property.
        /// </summary>
        public SilverWebServiceUserSession GetUserCredentialsForServiceConsumer(WebServiceSessions sessions, Guid silverUserID, Guid passwordReset, string consumerToken, string consumerRefreshToken, string impersonationToken)
        {
            SilverWebServiceUserSession session = null;
            SilverBusinessEntity consumerUser = null;
            errors.Clear();

            //Check if user is not already logged in by a ConsumerCredential with the solution's web server
            if (!sessions.ConsumerAlreadyLoggedIn(consumerToken)
                && silverUserID != Guid.Empty 
                && passwordReset != Guid.Empty)
            {
                // The lookup takes the ID, the reset Guid and the refresh token; a null result
                // means the combination is not accepted.
                consumerUser = GetSilverConsumerUserByUserID(silverUserID, passwordReset, consumerRefreshToken);
                if (consumerUser != null)
                {
                    if (consumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                    {
                        errors.Add(new Silver.Core.Error("Solution user is not active."));
                    }
                    else
                    {
                        // A reset date more than one day in the past rejects the user; a null date
                        // passes.
                        DateTime? passwordResetDate = (DateTime?)consumerUser.Data.Property(COLUMNNAME_USERS_PASSWORDRESETDATE).Value;
                        if (passwordResetDate != null && DateTime.Now > passwordResetDate.Value.AddDays(1))
                        {
                            errors.Add(new Silver.Core.Error("Password reset period has expired. Please try again."));
                        }
                    }
                }
                else
                {
                    // This error is added only when the lookup ran and found nothing; empty Guids
                    // skip step one without any error.
                    errors.Add(new Silver.Core.Error("Can not reset the password of the solution user."));
                }
            }

            if (errors.Count == 0)
            {
                //We first look if there is a webservice session available
                SilverWebServiceSessionBase baseSession = sessions.GetSession(impersonationToken);
                if (baseSession != null)
                {
                    if (baseSession is SilverWebServiceUserSession)
                    {
                        // With silverUserID set, a session whose CurrentUser differs is discarded.
                        // With an empty silverUserID, any user session under the token is reused.
                        session = (SilverWebServiceUserSession)baseSession;

                        //If there is a ConsumerUser but it's UserKey is different, then credentials are different, so this profile can not be re-used
                        if (silverUserID != Guid.Empty 
                            && session.SilverUserSession.CurrentUser != silverUserID) session = null;
                    }
                    else
                    {
                        errors.Add(new Silver.Core.Error("ConsumerUserToken refers to non-User based session."));
                    }
                }
            }

            //If session is unknown
            if (session == null && errors.Count == 0)
            {
                //If user nor password is given, we check if the token is from a previous session
                if (consumerUser == null)
                {
                    if (silverUserID != Guid.Empty
                        && passwordReset != Guid.Empty)
                    {
                        // The Guid pair is preferred; the token fallback below is used only when
                        // either Guid is empty.
                        consumerUser = GetSilverConsumerUserByUserID(silverUserID, passwordReset, consumerRefreshToken);
                    }
                    else if ((consumerRefreshToken != null) && (consumerRefreshToken.Length > 0))
                    {
                        // Unlike the other overloads, this fallback checks only the refresh token,
                        // so consumerToken may be null or empty when it is passed to
                        // GetSilverConsumerUserByToken.
                        consumerUser = GetSilverConsumerUserByToken("User", consumerToken, consumerRefreshToken);
                    }                    

                    if (consumerUser != null)
                    {
                        if (consumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                        {
                            errors.Add(new Silver.Core.Error("Solution user is not active."));
                        }
                        else
                        {
                            // The expiry rule also applies to users found through the token
                            // fallback, so a stale reset date rejects them too.
                            DateTime? passwordResetDate = (DateTime?)consumerUser.Data.Property(COLUMNNAME_USERS_PASSWORDRESETDATE).Value;
                            if (passwordResetDate != null && DateTime.Now > passwordResetDate.Value.AddDays(1))
                            {
                                errors.Add(new Silver.Core.Error("Password reset period has expired. Please try again."));
                            }
                        }
                    }
                    else
                    {
                        errors.Add(new Silver.Core.Error("Can not reset the password of the solution user."));
                    }
                }

                //If we have a current consumer user, we reinsert a session
                if (consumerUser != null && errors.Count == 0)
                {
                    // The ID comes from KeyProperty rather than from the user ID column read by
                    // the user-key overload.
                    Guid consumerUserID = (Guid)consumerUser.Data.KeyProperty.Value;
                    string consumerUserName = consumerUser.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString;
                    string newConsumerRefreshToken = consumerUser.Data.Property(COLUMNNAME_USERS_REFRESHTOKEN).ValueToString;

                    //Create UserCredentials
                    SilverUserSession userSession = new SilverUserSession();
                    userSession.UserCredentialsDictionary = new Dictionary<Guid, Silver.BusinessEntities.BusinessEntityProperties>();
                    userSession.UserCredentialsDictionary.Add(consumerUserID, consumerUser.Data.Properties);
                    userSession.InstanceID = InstanceID;
                    userSession.CurrentUser = consumerUserID;
                    userSession.UserManagementWebServiceToken = null;

                    //Create webservicecredentials
                    session = new SilverWebServiceUserSession(userSession);

                    session.ConsumerUserName = consumerUserName;
                    session.ImpersonatedUserName = consumerUserName;
                    session.ConsumerRefreshToken = newConsumerRefreshToken;

                    // The session goes into the shared collection before roles and cache items are
                    // loaded.
                    sessions.AddSession(session.ImpersonatedUserToken, session);

                    SetUserRoles(userSession);
                    SetBasementCallCacheItems(userSession);
                }
            }
            // Errors added after registration still make this call return null.
            if (errors.Count > 0) return null;
            return session;
        }
        /// <summary>
        /// Authenticates a redirected user by user ID and log ID, with an optional log date passed
        /// to the lookup. There is no reset-date check. An existing session is reused when its
        /// CurrentUser equals userID, and a new session records the user as both consumer and
        /// impersonated name.
        /// </summary>
        public SilverWebServiceUserSession GetUserCredentialsForServiceConsumer(WebServiceSessions sessions, Guid userID, Guid logID, DateTime? logDate, string consumerToken, string consumerRefreshToken, string impersonationToken)
        {
            SilverWebServiceUserSession session = null;
            SilverBusinessEntity consumerUser = null;
            errors.Clear();

            //Check if user is not already logged in by a ConsumerCredential with the solution's web server
            if (!sessions.ConsumerAlreadyLoggedIn(consumerToken)
                && userID != Guid.Empty 
                && logID != Guid.Empty)
            {
                // The log lookup receives logDate unchanged, null included, together with the
                // refresh token.
                consumerUser = GetSilverConsumerUserByLogID(userID, logID, logDate, consumerRefreshToken);
                if (consumerUser != null)
                {
                    if (consumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                    {
                        errors.Add(new Silver.Core.Error("Solution user is not active."));
                    }
                }
                else
                {
                    // Reached only when both IDs were non-empty and the lookup found no user.
                    errors.Add(new Silver.Core.Error("Can not authenticate redirected solution user."));
                }
            }

            if (errors.Count == 0)
            {
                //We first look if there is a webservice session available
                SilverWebServiceSessionBase baseSession = sessions.GetSession(impersonationToken);
                if (baseSession != null)
                {
                    if (baseSession is SilverWebServiceUserSession) //Must be an non-profile session, otherwise session will not be re-usable
                    {
                        session = (SilverWebServiceUserSession)baseSession;

                        //If there is a ConsumerUser but it's UserKey is different, then credentials are different, so this profile can not be re-used
                        if (userID != Guid.Empty
                            && session.SilverUserSession.CurrentUser != userID) session = null;
                    }
                    else
                    {
                        // The message names a profile session, but the error applies to any
                        // session that is not a SilverWebServiceUserSession.
                        errors.Add(new Silver.Core.Error("ConsumerUserToken refers to non-Profile based session."));
                    }
                }
            }

            //If session is unknown
            if (session == null && errors.Count == 0)
            {
                //If user nor password is given, we check if the token is from a previous session
                if (consumerUser == null)
                {
                    // Both Guids must be non-empty to retry the log lookup; otherwise the consumer
                    // and refresh tokens are tried.
                    if (userID != Guid.Empty 
                        && logID != Guid.Empty)
                    {
                        consumerUser = GetSilverConsumerUserByLogID(userID, logID, logDate, consumerRefreshToken);
                    }
                    else if ((consumerToken != null) && (consumerToken.Length > 0) && ((consumerRefreshToken != null) && (consumerRefreshToken.Length > 0)))
                    {
                        // The token fallback requires both tokens to be non-empty, as in the
                        // user-key overload.
                        consumerUser = GetSilverConsumerUserByToken("User", consumerToken, consumerRefreshToken);
                    }

                    if (consumerUser != null)
                    {
                        if (consumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1")
                        {
                            errors.Add(new Silver.Core.Error("Solution user is not active."));
                        }
                    }
                    else
                    {
                        // No usable IDs and no usable token pair end the call with null.
                        errors.Add(new Silver.Core.Error("Can not authenticate redirected solution user."));
                    }
                }

                //If we have a current consumer user, we reinsert a session
                if (consumerUser != null && errors.Count == 0)
                {
                    // The user ID of the new session comes from the entity's key property.
                    Guid consumerUserID = (Guid)consumerUser.Data.KeyProperty.Value;
                    string consumerUserName = consumerUser.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString;
                    string newConsumerRefreshToken = consumerUser.Data.Property(COLUMNNAME_USERS_REFRESHTOKEN).ValueToString;

                    //Create UserCredentials
                    SilverUserSession userSession = new SilverUserSession();
                    userSession.UserCredentialsDictionary = new Dictionary<Guid, Silver.BusinessEntities.BusinessEntityProperties>();
                    userSession.UserCredentialsDictionary.Add(consumerUserID, consumerUser.Data.Properties);
                    userSession.InstanceID = InstanceID;
                    userSession.CurrentUser = consumerUserID;
                    userSession.UserManagementWebServiceToken = null;

                    //Create webservicecredentials
                    session = new SilverWebServiceUserSession(userSession);

                    //We always have to create a new session because the user has to be re-impersonated
                    session.ConsumerUserName = consumerUserName;
                    session.ImpersonatedUserName = consumerUserName;
                    session.ConsumerRefreshToken = newConsumerRefreshToken;

                    // The session is added under its own ImpersonatedUserToken, which a later call
                    // must present as impersonationToken to reuse it.
                    sessions.AddSession(session.ImpersonatedUserToken, session);

                    SetUserRoles(userSession);
                    SetBasementCallCacheItems(userSession);
                }
            }
            if (errors.Count > 0) return null;
            return session;
        }

        /// <summary>
        /// Signs a consumer in with username and password, then has it act as another user named by
        /// impersonationUserName. On servers with a remote central database, credentials are first
        /// checked there and the returned token is kept on the session. A new session is built only
        /// when both the consumer and the impersonated user were loaded and validated; the
        /// impersonated user becomes CurrentUser, while the consumer's ID, name and refresh token
        /// are stored on the web service session. Access tokens, web service tokens and solution
        /// data are then loaded for the solution in solutionConfig.
        /// </summary>
        public SilverWebServiceUserSession GetUserCredentialsForServiceConsumer(WebServiceSessions webServiceSessions, string username, string password, string consumerToken, string consumerRefreshToken, string impersonationToken, string impersonationUserName, string impersonationPassword, SilverSolutionConfiguration solutionConfig, SilverUserAccessTokenCache userAccessTokenCache)
        {
            SilverWebServiceToken safeCallToken = null;
            SilverWebServiceUserSession session = null;
            SilverBusinessEntity consumerUser = null;
            SilverBusinessEntity impersonatedUser = null;
            errors.Clear();

            //Check if user is not already logged in by a ConsumerCredential with the solution's web server
            if (!webServiceSessions.ConsumerAlreadyLoggedIn(consumerToken))
            {
                //If this solution server uses a remote user management database, we first must authenticate the relevant solution on that user management database
                //Only use this when the consumer user is obliged to login
                if (UsesRemoteCentralDatabase)
                {
                    //User is an extranet user which must first be authenticated on a remote user management sdatabase
                    webService = new AccessControllerWebServiceFacade(accessControllerCache.SilverCentralWebserviceURL);
                    // The webService field is replaced on every call and authenticates with
                    // username, password, the impersonation name and an empty string.
                    safeCallToken = webService.Authenticate(username, password, impersonationUserName, "");

                    //Check for errors beforehand
                    if (webService.Errors.Count > 0)
                    {
                        //Maybe password is wrong, we need also to throw these errors back to the client
                        foreach (Silver.Core.Error e in webService.Errors) Errors.Add(e);
                        // Errors from the remote service are copied to this call's errors and the
                        // token is dropped, so no partial remote login is kept.
                        safeCallToken = null;
                    }
                    else
                    {
                        // A null token without remote errors is still treated as a failed login.
                        if (safeCallToken == null) Errors.Add(new Silver.Core.Error("Can not authenticate to usermanagement server."));
                    }

                    // The token, null on failure, is also stored on the webService instance.
                    webService.WebServiceToken = safeCallToken;
                }

                // A remote failure returns before any local lookup, with the remote errors left in
                // errors.
                if (errors.Count > 0) return null;

                //Check for actual username and password
                SilverBusinessEntityList consumerUsers = GetSilverConsumerUser(username, password, "", consumerRefreshToken);
                // The local lookup passes an empty string as its third argument; no match means
                // the username or password is wrong.
                if (consumerUsers.Count > 0)
                {
                    consumerUser = consumerUsers[0];
                    // All three checks run, so one user can add several errors: wrong type, other
                    // solution and inactive.
                    if (consumerUser.Data.Property(COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).ValueToString != ACCESSCONTROLLERTYPE_CONSUMERUSER) errors.Add(new Silver.Core.Error("Consumer user for solution is not of type 'ConsumerUser'"));
                    if (consumerUser.Data.Property(COLUMNNAME_USERS_SOLUTION).ValueToString != solutionConfig.Name) errors.Add(new Silver.Core.Error("Consumer user can not be found in this solution"));
                    if (consumerUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1") errors.Add(new Silver.Core.Error("Consumer user is not active."));
                }
                else
                {
                    errors.Add(new Silver.Core.Error("Wrong username or password"));
                }
            }

            if (errors.Count == 0)
            {
                //We first look if there is a webservice session available
                SilverWebServiceSessionBase baseSession = webServiceSessions.GetSession(impersonationToken);
                if (baseSession != null)
                {
                    if (baseSession is SilverWebServiceUserSession)
                    {
                        session = (SilverWebServiceUserSession)baseSession;
                        // A session from another solution adds an error. The variable still holds
                        // that session, but the error makes the method return null.
                        if (session.SilverUserSession.CurrentSolution != solutionConfig.Name) errors.Add(new Silver.Core.Error("The session of the webservice is set up for another solution"));

                        //If there is a ConsumerUser but it's UserName is different, then credentials are different, so this profile can not be re-used
                        if (impersonationUserName != null && impersonationUserName.Length > 0 && session.ImpersonatedUserName != impersonationUserName) session = null;
                    }
                }
            }

            //If session is unknown
            if (session == null && errors.Count == 0)
            {
                //Create UserCredentials
                string consumerUserName = username;
                // When the consumer was already logged in, consumerUser is null and the supplied
                // username is used as the consumer name.
                if (consumerUser != null) consumerUserName = consumerUser.Data.Property(COLUMNNAME_USERS_USERNAME).ValueToString;

                //Search for user
                if (impersonationUserName != null && impersonationUserName.Length > 0)
                {
                    // Impersonation is required whenever a new session must be built.
                    SilverUserController userController = new SilverUserController(this);

                    //If impersonationpassword is given, also check the password, otherwise not.
                    if (impersonationPassword.Length > 0)
                        impersonatedUser = userController.SearchByUsername(impersonationUserName, impersonationPassword);
                    else
                        impersonatedUser = userController.SearchByUsername(impersonationUserName);                    

                    if (impersonatedUser != null)
                    {
                        // The impersonated user must be an internal or external user of this
                        // solution and active; each failing check adds its own error.
                        if (impersonatedUser.Data.Property(COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).ValueToString != ACCESSCONTROLLERTYPE_INTERNALUSER && impersonatedUser.Data.Property(COLUMNNAME_USERS_ACCESSCONTROLLERTYPE).ValueToString != ACCESSCONTROLLERTYPE_EXTERNALUSER) errors.Add(new Silver.Core.Error("Impersonated user is not an internal or external user"));
                        if (impersonatedUser.Data.Property(COLUMNNAME_USERS_SOLUTION).ValueToString != solutionConfig.Name) errors.Add(new Silver.Core.Error("Impersonated user can not be found in this solution"));
                        if (impersonatedUser.Data.Property(COLUMNNAME_USERS_ACTIVE).ValueToString != "1") errors.Add(new Silver.Core.Error("Impersonated user is not active."));
                    }
                    else
                    {
                        errors.Add(new Silver.Core.Error("Impersonated user can not be found or password is invalid."));
                    }
                }
                else
                {
                    // Without an impersonation name, no new session can be created.
                    errors.Add(new Silver.Core.Error("Impersonated user is not specified."));
                }

                // When the consumer was already logged in and no session could be reused,
                // consumerUser is null. No session is built and no error is added, so the method
                // returns null with errors empty.
                if (errors.Count == 0 && consumerUser != null && impersonatedUser != null)
                {
                    // The impersonated user's ID and name are read by column name, while the
                    // consumer ID comes from the key property.
                    Guid impersonatedUserID = (Guid)impersonatedUser.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERID).Value;
                    string impersonatedUserName = impersonatedUser.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_USERNAME).ValueToString;
                    Guid consumerUserID = (Guid)consumerUser.Data.KeyProperty.Value;
                    string consumerRefreshTokenNew = consumerUser.Data.Properties.Find(p => p.Mapping.PropertyName == COLUMNNAME_USERS_REFRESHTOKEN).ValueToString;

                    //Create UserCredentials
                    SilverUserSession userSession = new SilverUserSession();
                    userSession.UserCredentialsDictionary = new Dictionary<Guid, Silver.BusinessEntities.BusinessEntityProperties>();
                    // The credentials dictionary and CurrentUser hold the impersonated user, not
                    // the consumer, so roles and tokens loaded below apply to that user.
                    userSession.UserCredentialsDictionary.Add(impersonatedUserID, impersonatedUser.Data.Properties);
                    userSession.InstanceID = InstanceID;
                    userSession.CurrentUser = impersonatedUserID;
                    // The remote token is kept on the user session; it is null when no remote
                    // central database is used.
                    userSession.UserManagementWebServiceToken = safeCallToken;                    

                    //Create webservicecredentials
                    session = new SilverWebServiceUserSession(userSession, userSession.CurrentSolution);

                    // The consumer's identity is kept on the web service session, apart from the
                    // user it acts as.
                    session.ConsumerUserID = consumerUserID;
                    session.ConsumerUserName = consumerUserName;
                    session.ConsumerRefreshToken = consumerRefreshTokenNew;
                    session.ImpersonatedUserName = impersonationUserName;
                    // The session is registered before the token and solution data below are
                    // loaded.
                    webServiceSessions.AddSession(session.ImpersonatedUserToken, session);

                    SetUserRoles(userSession);
                    SetBasementCallCacheItems(userSession);
                    
                    // User access tokens are loaded only when SetUserAccessTokens returns true.
                    // The cache provider is assigned before the loads, and the cache is filled
                    // from the session only after both loads have run.
                    if (SetUserAccessTokens(userSession, solutionConfig))
                    {
                        //4. Create usercachetoken

                        userSession.CachedUserAccessTokenProvider = userAccessTokenCache;
                        LoadUserAccessTokens(userSession);

                        //5. Create sharededcachetoken
                        LoadSharedUserAccessTokens(userSession);

                        // userAccessTokenCache receives this user session's tokens through
                        // AddRange.
                        userAccessTokenCache.AddRange(userSession);
                    }
                    // Web service tokens and solution data are loaded whether or not access tokens
                    // were set.
                    SetWebServiceTokens(userSession, solutionConfig);
                    SetSolutionData(userSession, solutionConfig);
                }
            }

            // Errors from any step, including remote authentication or impersonation checks, end
            // the call with null.
            if (errors.Count > 0) return null;
            return session;
        }
    }
}
