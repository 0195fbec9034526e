/*
 * Saves changes to, and deletes, a business entity by routing its data through base entities and
 * the business objects that persist them. Update first copies edited values into the base
 * properties, applies settings and runs validation. Any errors move into the controller's shared
 * error list and stop the save. Otherwise the save runs inside ExecuteRules, where a callback
 * picks an order of business-object calls from the entity's Composition. After a successful update
 * the caches are cleared, the entity is fetched again, the action is logged and the configured
 * Update triggers (e-mails and extended methods) run. Delete runs only the ExecuteRules step with
 * its own composition-specific order, then logs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using Silver.Core;
using Silver.Rules;
using Silver.Security;
using Silver.Configuration;
using Silver.BusinessEntities;
using Silver.Rules.Interfaces;
using Silver.Cache;
using Silver.WebServices;
using System.Net;
using System.Net.Mail;
namespace Silver.BusinessControllers
{
    public partial class SilverBusinessController : IRuleBusinessController, IControllerMethods
    {
        /// <summary>
        /// Rule-side entry point for Create: it casts the rule entity to IBusinessEntity and
        /// forwards it with the same rule flag and lock ID, so the entity object must also
        /// implement IBusinessEntity.
        /// </summary>
        bool IRuleBusinessController.Create(IRuleBusinessEntity businessEntity, bool calledFromRule, string parentRuleLockID)
        {
            return Create((IBusinessEntity)businessEntity, calledFromRule, parentRuleLockID);
        }

        /// <summary>
        /// Convenience overload for callers outside the rule engine: it passes calledFromRule as
        /// false and a null parentRuleLockID.
        /// </summary>
        public bool Update(IBusinessEntity businessEntity, bool performTriggers, bool calledFromMethod)
        {
            return Update(businessEntity, performTriggers, calledFromMethod, false, null);
        }

        /// <summary>
        /// Returns true only when validation passed, ExecuteRules reported success and the refetch
        /// and trigger steps raised no exception. Validation and persistence errors go into the
        /// controller's errors list. Trigger problems go to the entity's TriggerErrors and do not
        /// affect the result.
        /// </summary>
        public bool Update(IBusinessEntity businessEntity, bool performTriggers, bool calledFromMethod, bool calledFromRule, string parentRuleLockID)
        {
            bool success = false;
            IBaseEntity baseEntity = null;
            ISilverBusinessObject businessObject = null;

            // Edit mode is set before settings are enforced and validation runs, so both steps see
            // the entity as being updated.
            businessEntity.EditMode = EditModes.Update;
            // Each property's value is pushed into its linked base property first, so the
            // settings, search settings and validators below work on the edited values.
            foreach (BusinessEntityProperty bep in businessEntity.Properties)
            {
                if (bep.Base != null) bep.Base.Value = bep.Value;
            }
            // The first flag is the inverse of calledFromMethod: it is true for a direct update
            // and false when the update comes from a method call.
            businessEntity.EnforceSettings(!calledFromMethod, true);
            foreach (BaseEntity baseent in businessEntity.BaseEntities)
            {
                businessEntity.EnforceSearchSettings(baseent, calledFromMethod);
            }
            // ValidateUpdate seeds the result. The server checks below can only turn it to false,
            // never back to true.
            success = ValidateUpdate(businessEntity);

            // Validate properties on the server
            ValueEvaluatorContext vic = new ValueEvaluatorContext(businessEntity);
            // Only properties whose mapping has validators with ServerValidation switched on are
            // checked; all others pass silently.
            foreach (BusinessEntityProperty bp in businessEntity.Properties)
            {
                if (bp.Mapping.Validators != null)
                {
                    if (bp.Mapping.Validators.ServerValidation)
                    {
                        ValueEvaluator evaluator = new ValueEvaluator(vic);
                        // The basement call is tried first. Because of the short-circuit, the
                        // validation function is evaluated only when that call does not evaluate.
                        // If neither evaluates, the property gets no error at all.
                        if (evaluator.EvaluateBasementCall(bp.Mapping.Validators.ServerValidationBasementCall, bp.Mapping.Validators.ServerValidationDomain, bp.Mapping.Validators.ServerValidationDomainIdentifier)
                            || evaluator.EvaluateBasementCall(bp.Mapping.Validators.ServerValidationFunction, bp.Mapping.Validators.ServerValidationDomain, bp.Mapping.Validators.ServerValidationDomainIdentifier)
                        )
                        {
                            if (evaluator.Errors.Count == 0)
                            {
                                // The evaluated value must be a boolean, because the unboxing cast
                                // throws otherwise. False marks the property and adds the
                                // configured message to the entity's errors.
                                if (!(bool)evaluator.Value)
                                {
                                    bp.ValidationErrorMessage = bp.Mapping.Validators.ServerValidationErrorMessage;
                                    businessEntity.Errors.Add(new Error(bp.Mapping.Validators.ServerValidationErrorMessage));
                                    success = false;
                                }
                            }
                            else
                            {
                                // Evaluation errors replace the boolean check: they are copied to
                                // the entity and the update is marked as failed.
                                businessEntity.Errors.AddRange(evaluator.Errors);
                                success = false;
                            }
                        }
                    }
                }
            }

            // Any error on the entity, from ValidateUpdate, the server checks or earlier, blocks
            // the save. The errors are moved to the controller's list and the entity's list is
            // emptied, so a later retry starts clean.
            if (businessEntity.Errors.Count > 0)
            {
                errors.AddRange(businessEntity.Errors);
                businessEntity.Errors.Clear();
                success = false;
            }
            if (success)
            {
                // The callback does the actual persistence and returns its own success. The value
                // ExecuteRules returns becomes the method's result. The callback also writes the
                // captured baseEntity and businessObject variables.
                success = ExecuteRules(businessEntity, RuleExecutionContext.Update, calledFromRule, parentRuleLockID, () => {
                    switch (businessEntity.Configuration.Composition)
                    {
                        case "SingleEntity":
                            // A base entity with Behaviour "Main" must exist. Find returns null
                            // otherwise, and the next dereference throws.
                            baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                            // Besure base entitiy is filled
                            foreach (BusinessEntityProperty bep in businessEntity.Properties)
                            {
                                if (bep.Base != null)
                                {
                                    // A value is copied only when the main entity has a property
                                    // with the same name that also maps to the same base entity. A
                                    // same-named property belonging to another base entity is left
                                    // alone.
                                    if (baseEntity.Properties.Find(p => p.Name == bep.Base.Name) != null)
                                    {
                                        BaseEntityProperty bp = baseEntity.Properties.Find(p => p.Name == bep.Base.Name);
                                        if (bp.Mapping.BaseEntityName == bep.Base.Mapping.BaseEntityName) bp.Value = bep.Value;
                                    }
                                    
                                }
                            }
                            // The business object is matched first by configuration name and then
                            // by domain. If no object matches both, businessObject stays null and
                            // the "not found" error below is reported.
                            List<ISilverBusinessObject> baseBusinessObjects = businessObjects.FindAll(p => p.Configuration.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName);
                            if (baseBusinessObjects.Count > 0)
                            {
                                businessObject = baseBusinessObjects.Find(p => p.Configuration.Domain == baseEntity.Configuration.BaseEntity.Domain);
                            }
                            // Business object retrieved
                            if (businessObject != null)
                            {
                                // The session's security properties are handed to the business
                                // object before it persists anything.
                                businessObject.SecurityProperties = SessionSecurityProperties;
                                success = businessObject.Update(baseEntity, businessEntity, calledFromMethod);
                                // The business object's errors are copied whether or not its
                                // update succeeded.
                                foreach (Error e in businessObject.Errors)
                                {
                                    errors.Add(e);
                                }
                            }
                            else
                            {
                                errors.Add(new Error("BusinessObject not found"));
                                success = false;
                            }
                            break;

                        // Main is updated first, and the Linked base entity only if Main
                        // succeeded. Business objects are looked up by Name alone, and a missing
                        // one throws on the call.
                        case "LinkedEntity":
                            baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                            success = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Update(baseEntity, businessEntity, calledFromMethod);
                            if (!success)
                            {
                                CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, errors);
                            }
                            else
                            {
                                baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Linked");
                                success = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Update(baseEntity, businessEntity, calledFromMethod);
                                if (!success)
                                {
                                    CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, errors);
                                }
                            }
                            break;

                        // The same value copy as SingleEntity is applied to Main. Main is then
                        // persisted only when CheckIfUpdateNeeded says so.
                        case "SynchedEntity":
                            baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                            // Besure base entitiy is filled
                            foreach (BusinessEntityProperty bep in businessEntity.Properties)
                            {
                                if (bep.Base != null)
                                {
                                    if (baseEntity.Properties.Find(p => p.Name == bep.Base.Name) != null)
                                    {
                                        BaseEntityProperty bp = baseEntity.Properties.Find(p => p.Name == bep.Base.Name);
                                        if (bp.Mapping.BaseEntityName == bep.Base.Mapping.BaseEntityName) bp.Value = bep.Value;
                                    }
                                }
                            }
                            // Only update if requested
                            
                            if (CheckIfUpdateNeeded(baseEntity))
                            {
                                businessObject = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName);
                                businessObject.SecurityProperties = sessionSecurityProperties;
                                success = businessObject.Update(baseEntity, businessEntity, calledFromMethod);
                            }
                            else
                            {
                                // An unchanged Main counts as success, so the synced entities
                                // below are still processed.
                                success = true;
                            }
                            if (!success)
                            {
                                CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, errors);
                            }
                            else
                            {
                                // Each base entity that needs an update and is marked
                                // BehaviourIsSynced is refreshed from the business properties and
                                // saved in list order. The loop stops at the first failure. When
                                // it finishes, success reflects the last synced save, or Main's
                                // result if none ran.
                                foreach (IBaseEntity bea in businessEntity.BaseEntities)
                                {
                                    // Only update if requested
                                    if (CheckIfUpdateNeeded(bea))
                                    {
                                        if (bea.Configuration.BehaviourIsSynced)
                                        {
                                            baseEntity = bea;

                                            // Besure base entitiy is filled
                                            foreach (BusinessEntityProperty bep in businessEntity.Properties)
                                            {
                                                if (bep.Base != null)
                                                {
                                                    if (baseEntity.Properties.Find(p => p.Name == bep.Base.Name) != null)
                                                    {
                                                        BaseEntityProperty bp = baseEntity.Properties.Find(p => p.Name == bep.Base.Name);
                                                        if (bp.Mapping.BaseEntityName == bep.Base.Mapping.BaseEntityName) bp.Value = bep.Value;
                                                    }
                                                }
                                            }
                                            businessObject = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName);
                                            // The business object for each synced entity is found
                                            // by Name. The local businessObject is reused, so
                                            // after the loop it refers to the last one saved.
                                            success = businessObject.Update(baseEntity, businessEntity, calledFromMethod);
                                            if (!success)
                                            {
                                                CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, errors);
                                                // A later synced entity must not turn this failure
                                                // into success.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        default:
                            // The error text carries the unrecognised Composition value, for
                            // example "Unknown Composition [Grouped]".
                            errors.Add(new Error("Unknown Composition [" + businessEntity.Configuration.Composition + "]"));
                            break;
                    }

                    return success;
                });
            }
            if (success)
            {
                // Both the entity's and the controller's data caches and the basement-call cache
                // are cleared, so the following Fetch reads fresh values instead of pre-update
                // ones.
                if (businessEntity.DataObjectCacheController != null) businessEntity.DataObjectCacheController.Clear();
                if (dataObjectCacheController != null) dataObjectCacheController.Clear();
                businessEntity.EntityBasementCallCache.Clear();
                businessEntity.EditMode = EditModes.Update;
                // The entity is reloaded by its key value, converted to a string, using the
                // controller's business objects, so its properties reflect what was stored.
                businessEntity.Fetch(businessEntity.KeyProperty.ValueToString, businessObjects, null, true , true);

                string article = "A ";
                if (businessEntity.Configuration.Name.StartsWith("A") || businessEntity.Configuration.Name.StartsWith("E") || businessEntity.Configuration.Name.StartsWith("I") || businessEntity.Configuration.Name.StartsWith("O")) article = "An ";
                string message = article + businessEntity.Configuration.Name + " was updated: " + businessEntity.EntityIdentifier;
                // The update is logged with action code "U" and the message built above.
                LogCrudAction(businessEntity, "U", message);

                // Triggers run only after a successful save, and only when the caller asked for
                // them.
                if (performTriggers)
                {
                    // Let's do the triggers -> Emailactions
                    foreach (BusinessEntityTrigger bet in businessEntity.Configuration.Triggers)
                    {
                        // Only triggers configured for the Update CRUD action are processed. Each
                        // one sends its e-mails first and then runs its extended methods.
                        if (bet.CrudAction == BusinessEntityTriggerCrudAction.Update)
                        {
                            foreach (BusinessEntityTriggerEmailRecipient recipient in bet.EmailRecipients)
                            {
                                string emailAddress = "";
                                // The array starts empty, so a recipient that resolves to no
                                // address sends nothing.
                                string[] emailAddresses = new string[0];
                                ValueEvaluator evaluator = new ValueEvaluator(vic);
                                // The address comes from the recipient's basement call, or else
                                // from evaluating EmailAddress as an expression. If neither
                                // evaluates, EmailAddress is used literally. Evaluation errors
                                // leave the address empty and are recorded as trigger errors.
                                if (evaluator.EvaluateBasementCall(recipient.EmailAddressBasementCall, recipient.Domain, recipient.DomainIdentifier)
                                    || evaluator.EvaluateBasementCall(recipient.EmailAddress, recipient.Domain, recipient.DomainIdentifier)
                                )
                                {
                                    if (evaluator.Errors.Count == 0)
                                    {
                                        emailAddress = evaluator.ValueToString;
                                    }
                                    else
                                    {
                                        triggerErrors.AddRange(evaluator.Errors);
                                    }
                                }
                                else
                                {
                                    emailAddress = recipient.EmailAddress;
                                }
                                if (emailAddress.Length > 0)
                                {
                                    if (emailAddress.Contains(";"))
                                    {
                                         emailAddresses = emailAddress.Split(';');
                                    }
                                    else
                                    {
                                        // A single address grows the empty array to one slot and
                                        // fills index 0.
                                        Array.Resize(ref emailAddresses, emailAddresses.Length + 1);
                                        emailAddresses.SetValue(emailAddress, 0);
                                    }
                                }

                                if (emailAddresses != null && emailAddresses.Length > 0)
                                {
                                    using SmtpClient mailClient = new SmtpClient(SolutionConfiguration.SmtpServerAddress, SolutionConfiguration.SmtpServerPort);
                                    // Credentials are set only when both username and password are
                                    // configured. A user domain, when present, is included.
                                    // Otherwise the client keeps its default credentials.
                                    if (SolutionConfiguration.SmtpServerUsername.Length > 0 && SolutionConfiguration.SmtpServerPassword.Length > 0)
                                    {
                                        if (SolutionConfiguration.SmtpServerUserDomain.Length > 0)
                                        {
                                            mailClient.Credentials = new NetworkCredential(SolutionConfiguration.SmtpServerUsername, SolutionConfiguration.SmtpServerPassword, SolutionConfiguration.SmtpServerUserDomain);
                                        }
                                        else
                                        {
                                            mailClient.Credentials = new NetworkCredential(SolutionConfiguration.SmtpServerUsername, SolutionConfiguration.SmtpServerPassword);
                                        }
                                    }
                                    // Each address is sent to separately with the same client. The
                                    // client is disposed when this recipient's block ends.
                                    foreach (string emailString in emailAddresses)
                                    {
                                        // Only a minimal check is made: the string must contain an
                                        // '@' and a '.' anywhere. For example "a.b@c" passes.
                                        if (emailString.Contains("@") && emailString.Contains("."))
                                        {
                                            // Failures are caught per address, so one failing send
                                            // does not stop the remaining addresses, recipients or
                                            // triggers.
                                            try
                                            {
                                                using MailMessage msg = new MailMessage(SolutionConfiguration.MailFromAddress, emailString);
                                                // The default subject joins translated parts with "
                                                // | ". A custom subject is prefixed with ": ", for
                                                // example "Invoice: Notification | MySolution |
                                                // Order | Updated".
                                                if (recipient.EmailSubject.Trim().Length == 0)
                                                {
                                                    msg.Subject = GetTranslation("Notification") + " | " + SolutionConfiguration.Name + " | " + GetTranslation(businessEntity.Configuration.UiName) + " | " + GetTranslation("Updated");
                                                }
                                                else
                                                {
                                                    msg.Subject = recipient.EmailSubject + ": " + GetTranslation("Notification") + " | " + SolutionConfiguration.Name + " | " + GetTranslation(businessEntity.Configuration.UiName) + " | " + GetTranslation("Updated");
                                                }
                                                string defaultUI = solutionConfiguration.SilverTheme.DefaultUI;
                                                string businessController = bet.BusinessController;
                                                string path = applicationPath;
                                                // A trigger's BasePath replaces the application path
                                                // in the link. An empty BusinessController falls
                                                // back to the entity's configuration name.
                                                if (bet.BasePath.Length > 0) path = bet.BasePath; 
                                                if (businessController.Length == 0)
                                                {
                                                    businessController = businessEntity.Configuration.Name;
                                                }
                                                if (recipient.EmailBody.Trim().Length > 0){
                                                    // The body ends with a link to the updated record.
                                                    // For example, for key 42 on entity Order it ends in
                                                    // "/SilverSolutionPage.aspx?Controller=Order&ID=42".
                                                    msg.Body = recipient.EmailBody + ": " + path + "/" + defaultUI + "/SilverSolutionPage.aspx?Controller=" + businessController + "&ID=" + businessEntity.KeyProperty.ValueToString;
                                                }
                                                else
                                                {
                                                    msg.Body = "View data  @ " + path + "/" + defaultUI + "/SilverSolutionPage.aspx?Controller=" + businessController + "&ID=" + businessEntity.KeyProperty.ValueToString;
                                                }
                                                msg.IsBodyHtml = recipient.EmailBodyIsHtml;
                                                mailClient.Send(msg);
                                                // Success notices are collected as Error objects in
                                                // triggerNotifications, and only when the recipient
                                                // asks to show notifications.
                                                if (recipient.ShowUserNotifications)
                                                {
                                                    if (recipient.SuccessMessage.Trim().Length == 0)
                                                    {
                                                        triggerNotifications.Add(new Error(GetTranslation("Notification sent")));
                                                    }
                                                    else
                                                    {
                                                        triggerNotifications.Add(new Error(recipient.SuccessMessage));
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // Send failures are reported only when
                                                // ShowUserErrors is set. The recipient's
                                                // FailureMessage, if present, replaces the exception
                                                // text.
                                                if (recipient.ShowUserErrors)
                                                {
                                                    if (recipient.FailureMessage.Trim().Length == 0)
                                                    {
                                                        triggerErrors.Add(new Error(GetTranslation("Notification") + " " + GetTranslation("failed") + ": " + e.Message));
                                                    }
                                                    else
                                                    {
                                                        triggerErrors.Add(new Error(recipient.FailureMessage));
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // An address that fails the '@' and '.' check is
                                            // skipped and reported only when ShowUserErrors is
                                            // set.
                                            if (recipient.ShowUserErrors)
                                            {
                                                triggerErrors.Add(new Error(GetTranslation("Invalid emailaddress")));
                                            }
                                        }
                                    }
                                }
                            }
                            foreach (BusinessEntityTriggerExtendedMethod triggerMethod in bet.ExtendedMethods)
                            {
                                try
                                {
                                    // The configured method name is matched against the
                                    // controller's ExtendedMethods case-insensitively. An unknown
                                    // name is reported as invalid when ShowUserErrors is set.
                                    if (ExtendedMethods.Find(p => p.Name.ToLower() == triggerMethod.MethodName.ToLower()) != null)
                                    {
                                        // The method is executed by its configured name. Its
                                        // boolean result decides between the success and the
                                        // failure message.
                                        if (ExecuteExtendedMethod(triggerMethod.MethodName, true,null))
                                        {
                                            if (triggerMethod.ShowUserNotifications)
                                            {
                                                if (triggerMethod.SuccessMessage.Trim().Length > 0)
                                                {
                                                    triggerNotifications.Add(new Error(triggerMethod.SuccessMessage));
                                                }
                                                else
                                                {
                                                    triggerNotifications.Add(new Error(GetTranslation("Method") + " " + triggerMethod.MethodName + " " + GetTranslation("succeeded")));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (triggerMethod.ShowUserErrors)
                                            {
                                                if (triggerMethod.FailureMessage.Trim().Length > 0)
                                                {
                                                    triggerErrors.Add(new Error(triggerMethod.FailureMessage));
                                                }
                                                else
                                                {
                                                    triggerErrors.Add(new Error(GetTranslation("Method") + " " + triggerMethod.MethodName + " " + GetTranslation("failed")));
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (triggerMethod.ShowUserErrors)
                                        {
                                            triggerErrors.Add(new Error(GetTranslation("Method") + " " + triggerMethod.MethodName + " " + GetTranslation("invalid")));
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An exception thrown while looking up or running the method
                                    // is always recorded, regardless of ShowUserErrors.
                                    triggerErrors.Add(new Error(GetTranslation("Method") + " " + triggerMethod.MethodName + " " + GetTranslation("failed") + ": " + e.Message));
                                }
                            }
                        }
                    }
                    // Once all Update triggers have run, the collected trigger errors and
                    // notifications are copied onto the entity for the caller to show.
                    businessEntity.TriggerErrors.AddRange(triggerErrors);
                    businessEntity.TriggerNotifications.AddRange(triggerNotifications);
                }
            }
            return success;
        }
        /// <summary>
        /// Rule-side Update casts to the concrete BusinessEntity, so any other IRuleBusinessEntity
        /// implementation raises an InvalidCastException.
        /// </summary>
        bool IRuleBusinessController.Update( IRuleBusinessEntity businessEntity, bool performTriggers, bool calledFromMethod, bool calledFromRule, string parentRuleLockID)
        {
            return Update( (BusinessEntity)businessEntity, performTriggers, calledFromMethod, calledFromRule, parentRuleLockID);
        }

        /// <summary>
        /// Convenience overload for callers outside the rule engine: it passes calledFromRule as
        /// false and an empty lock ID.
        /// </summary>
        public bool Delete(IBusinessEntity businessEntity)
        {
            return Delete(businessEntity, false, string.Empty);
        }

        /// <summary>
        /// Unlike Update, Delete runs no validation and no triggers. All work happens inside the
        /// ExecuteRules callback, and only a successful delete is logged.
        /// </summary>
        public bool Delete(IBusinessEntity businessEntity, bool calledFromRule, string parentRuleLockID)
        {
            bool success = false;
            IBaseEntity baseEntity = null;
            ISilverBusinessObject businessObject = null;
            success = ExecuteRules(businessEntity, RuleExecutionContext.Delete, calledFromRule, parentRuleLockID, () => {
                switch (businessEntity.Configuration.Composition)
                {
                    case "SingleEntity":
                        baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                        // For SingleEntity, a delete mode other than Allowed is an error. The
                        // result then stays at its initial false.
                        if (baseEntity.Configuration.DeleteMode== DeleteModes.Allowed)
                        {
                            // The business object is selected by configuration name and domain. A
                            // missing one leaves businessObject null and is reported as "not
                            // found".
                            businessObject=businessObjects.FindAll(p => p.Configuration.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Find(p => p.Configuration.Domain == baseEntity.Configuration.BaseEntity.Domain);
                            if (businessObject != null)
                            {
                                businessObject.SecurityProperties = SessionSecurityProperties;
                                success = businessObject.Delete(baseEntity);
                                foreach (Error e in businessObject.Errors)
                                {
                                    errors.Add(e);
                                }
                            }
                            else
                            {
                                errors.Add(new Error("BusinessObject not found"));
                                success = false;
                            }
                        }
                        else errors.Add(new Error("Entity of type:" + baseEntity.Configuration.Name + " not deletable!"));
                        break;

                    case "LinkedEntity":
                        // Linked is deleted before Main, which is the reverse of the update order.
                        // A base entity whose delete mode is not Allowed is skipped and counted as
                        // success. For example, if Linked is not deletable but Main is, only Main
                        // is removed.
                        baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Linked");
                        if (baseEntity.Configuration.DeleteMode == DeleteModes.Allowed)
                        {
                            success = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Delete(baseEntity);
                        }
                        else success = true;
                        if (!success)
                        {
                            CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, errors);
                        }
                        else
                        {
                            // Main is deleted only if the Linked step succeeded or was skipped.
                            baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                            if (baseEntity.Configuration.DeleteMode == DeleteModes.Allowed)
                            {
                                success = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Delete(baseEntity);
                                if (!success)
                                {
                                    CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, errors);
                                }
                            }
                            else success = true;
                        }
                        break;

                    case "SynchedEntity":
                        // Do synched entities first
                        foreach (IBaseEntity be in businessEntity.BaseEntities)
                        {
                            // Synched base entities are selected here by the Behaviour string
                            // "Synched", and each deletable one is removed before Main.
                            if (be.Configuration.Behaviour == "Synched")
                            {
                                baseEntity = be;
                                if (baseEntity.Configuration.DeleteMode == DeleteModes.Allowed)
                                {
                                    businessObject = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName);
                                    success = businessObject.Delete(baseEntity);
                                    if (!success)
                                    {
                                        CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, errors);
                                        // Main is kept when a synced entity could not be deleted.
                                        return false;
                                    }
                                }
                            }
                        }
                        // Then do Main
                        baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                        // When Main's delete mode is not Allowed, success keeps the result of the
                        // last synched delete, and stays false if none ran.
                        if (baseEntity.Configuration.DeleteMode == DeleteModes.Allowed)
                        {
                            businessObject = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName);
                            // Among the synched-composition deletes, only Main's business object
                            // receives the session security properties before deleting.
                            businessObject.SecurityProperties = sessionSecurityProperties;
                            success = businessObject.Delete(baseEntity);
                            if (!success)
                            {
                                CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, errors);
                            }
                        }
                        break;

                    default:
                        // The default case keeps the initial false, so an unknown composition
                        // reports failure together with this error.
                        errors.Add(new Error("Unknown Composition [" + businessEntity.Configuration.Composition + "]"));
                        break;
                }
                return success;
            });

            if (success)
            {
                string article = "A ";
                if (businessEntity.Configuration.Name.StartsWith("A") || businessEntity.Configuration.Name.StartsWith("E") || businessEntity.Configuration.Name.StartsWith("I") || businessEntity.Configuration.Name.StartsWith("O")) article = "An ";
                string message = article + businessEntity.Configuration.Name + " was deleted: " + businessEntity.EntityIdentifier;
                // The deletion is logged with action code "D" only after the callback and
                // ExecuteRules reported success.
                LogCrudAction(businessEntity, "D", message);
            }
            return success;
        }
    }
}
