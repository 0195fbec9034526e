/*
 * Creates a record described by a business entity by writing its base entities through business
 * objects. It runs in phases. First, synced base entities are read back into the entity. Next come
 * ValidateCreate and the per-property server validators. Then, inside the BeforeCreate rules, the
 * base entities are written according to the configured composition. After a successful create it
 * refetches the entity, logs the action, fires create triggers (emails and extended methods) and
 * may copy the new record into a linked user record. Errors gather in this.errors and trigger
 * outcomes in triggerErrors and triggerNotifications, which are then copied onto the entity.
 */
using System;
using System.Net;
using System.Net.Mail;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessControllers
{
    public partial class SilverBusinessController : Silver.Rules.Interfaces.IRuleBusinessController, BusinessEntities.IControllerMethods
    {
        /// <summary>
        /// Returns true only when validation and the composition-specific write both succeed. The
        /// trigger, email and user-copy steps that follow never change the result. calledFromRule
        /// and parentRuleLockID are only passed on to ExecuteRules for the BeforeCreate context.
        /// </summary>
        public bool Create(IBusinessEntity businessEntity, bool calledFromRule, string parentRuleLockID)
        {
            // Starts false and first becomes true only through ValidateCreate. Server validators
            // and moved entity errors can then only lower it, before the rules and the write
            // decide its final value.
            bool success = false;

            // Both locals are reused across the prefetch loop and the write phase, and are
            // captured by the lambda given to ExecuteRules, so they hold whichever base entity and
            // business object were handled last.
            Silver.BusinessEntities.IBaseEntity baseEntity = null;
            Silver.BusinessEntities.ISilverBusinessObject businessObject = null;


            // The entity stays in Edit mode for the whole create. It is only switched to ReadOnly
            // on success, just before the refetch.
            businessEntity.EditMode = Silver.BusinessEntities.EditModes.Edit;
            //Ook toepassen op ander BaseEntities
            foreach (Silver.BusinessEntities.BaseEntity baseEntitySync in businessEntity.BaseEntities)
            {
                // Search settings are enforced on every base entity, whether it is synced or not,
                // before any of them is read or written.
                businessEntity.EnforceSearchSettings(baseEntitySync);
                // Only base entities that are synced and in Synched add-new mode are prefetched
                // here. Their values are read from storage into the entity instead of being
                // created later, because the write phase only creates Default-mode base entities.
                if (baseEntitySync.Configuration.BehaviourIsSynced == true && baseEntitySync.Configuration.AddNewMode == AddNewModes.Synched)
                {
                    // A fresh base entity built from the same configuration serves as the query.
                    // Only its foreign-key properties are filled below before it is handed to
                    // Retrieve.
                    Silver.BusinessEntities.BaseEntity baseEntitySyncFetched = new Silver.BusinessEntities.BaseEntity(baseEntitySync.Configuration);
                    // The business object is resolved by name and domain from the synced base
                    // entity's configuration. It is reused for the Retrieve call after the
                    // property loop.
                    businessObject = GetBusinessObject(baseEntitySync.Configuration.BaseEntity.BusinessObjectName, baseEntitySync.Configuration.BaseEntity.Domain);
                    foreach (Silver.BusinessEntities.BusinessEntityProperty bep in businessEntity.Properties)
                    {
                        // Only PROPERTY-type mappings that belong to this synced base entity and
                        // are marked as foreign-key segments supply values to the query entity.
                        // All other properties are skipped.
                        if (bep.Mapping.Type == "PROPERTY")
                        {
                            if (bep.Base.Mapping.BaseEntityName == baseEntitySync.Configuration.Name)
                            {
                                if (bep.Mapping.IsForeignKeySegment == true) // Koppelsleutel (kan evt ook via Type = "FK" )
                                {
                                    // A blank SynchMasterPropertyName after trimming means the
                                    // segment has no master. In that case only the Source rule
                                    // below can give it a value.
                                    if (bep.Mapping.SynchMasterPropertyName.Trim().Length > 0)
                                    {
                                        // The master is looked up by name on the business entity.
                                        // If it is missing, this step is skipped silently and the
                                        // segment keeps whatever the Source rule sets.
                                        Silver.BusinessEntities.BusinessEntityProperty synchMasterProperty = businessEntity.FindBusinessEntityProperty(bep.Mapping.SynchMasterPropertyName);
                                        if (synchMasterProperty != null)
                                        {
                                            // The value is taken from the base entity that owns
                                            // the master property, matched on the master's
                                            // PropertyName. It is stored on the query property
                                            // that carries the same base property name as this
                                            // segment.
                                            baseEntitySyncFetched.Properties.Find(p => p.Mapping.BaseEntityPropertyName == bep.Base.Mapping.BaseEntityPropertyName).Value =
                                                businessEntity.BaseEntities.Find(p => p.Configuration.Name == synchMasterProperty.Mapping.Base.BaseEntityName).Properties.Find(o => o.Name == synchMasterProperty.Mapping.PropertyName).Value;
                                        }
                                    }

                                    //Set Value if present
                                    if (bep.Mapping.Source != null)
                                    {
                                        // A source of the form BaseEntity:Name.Prop points at
                                        // another base entity's property. Because it runs after
                                        // the master copy, it overrides that value when both are
                                        // configured.
                                        if (bep.Mapping.Source.Identifier.StartsWith("BaseEntity:"))
                                        {
                                            string baseEntityPropertyExpression = bep.Mapping.Source.Identifier.Replace("BaseEntity:", "");
                                            // The split happens at the first dot. For
                                            // BaseEntity:Order.CustomerId the prefix is removed,
                                            // giving Order.CustomerId, so baseEntityName is Order
                                            // and the property part is what follows the dot.
                                            string baseEntityName = baseEntityPropertyExpression.Substring(0, baseEntityPropertyExpression.IndexOf("."));
                                            // The start is the index after the first dot and the
                                            // length is whatever remains. For Order.CustomerId, 16
                                            // characters with the dot at index 5, this takes 16 -
                                            // 5 - 1 = 10 characters from index 6, giving
                                            // CustomerId.
                                            string baseEntityPropertyName = baseEntityPropertyExpression.Substring(baseEntityPropertyExpression.IndexOf(".") + 1, baseEntityPropertyExpression.Length - baseEntityPropertyExpression.IndexOf(".") - 1);
                                            // The same property name is used on both sides. The
                                            // query property and the source property must
                                            // therefore share their base property name, even
                                            // though they belong to different base entities.
                                            baseEntitySyncFetched.Properties.Find(p => p.Mapping.BaseEntityPropertyName == baseEntityPropertyName).Value =
                                               businessEntity.BaseEntities.Find(p => p.Configuration.Name == baseEntityName).Properties.Find(o => o.Mapping.BaseEntityPropertyName == baseEntityPropertyName).Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Search settings are enforced again on the filled query entity, since it is a
                    // new object that did not receive them in the first loop.
                    businessEntity.EnforceSearchSettings(baseEntitySyncFetched);
                    // Security properties must be set on the business object before Retrieve so
                    // that the read runs with the session's security context.
                    businessObject.SecurityProperties = this.sessionSecurityProperties;
                    // The retrieved base entity replaces the query object. From here on, its
                    // properties carry the stored values that are copied back into the business
                    // entity.
                    baseEntitySyncFetched = (BusinessEntities.BaseEntity)businessObject.Retrieve(baseEntitySyncFetched, businessEntity, null);
                    foreach (BusinessEntities.BaseEntityProperty bep in baseEntitySyncFetched.Properties)
                    {
                        // Each retrieved property is matched back to a business entity property by
                        // base entity name and base property name. Properties without a
                        // counterpart are ignored.
                        Silver.BusinessEntities.BusinessEntityProperty beProperty = businessEntity.FindBusinessEntityProperty(baseEntitySync.Configuration.Name, bep.Mapping.BaseEntityPropertyName);
                        if(beProperty != null)
                        {
                            // Value, lookup value and lookup code are copied both to the business
                            // entity property and to its Base. This keeps the two views consistent
                            // for the later write and validation.
                            beProperty.Value = bep.Value;
                            beProperty.LookUpValue = bep.LookUpValue;
                            beProperty.LookUpCodeValue = bep.LookUpCodeValue;
                            beProperty.Base.Value = bep.Value;
                            beProperty.Base.LookUpValue = bep.LookUpValue;
                            beProperty.Base.LookUpCodeValue = bep.LookUpCodeValue;
                        }
                    }
                }
            }

            // ValidateCreate gives the starting verdict. The server-side validators below can turn
            // it false but never back to true.
            success = ValidateCreate(businessEntity);

            // One evaluator context over the entity is shared by the server validators and by the
            // trigger recipient expressions evaluated after the create.
            var valueEvaluatorContext = new Silver.BusinessEntities.ValueEvaluatorContext(businessEntity);
            foreach (Silver.BusinessEntities.BusinessEntityProperty p in businessEntity.Properties)
            {
                //Server side validation
                if (p.Mapping.Validators != null)
                {
                    if (p.Mapping.Validators != null)
                    {
                        if (p.Mapping.Validators.ServerValidation == true)
                        {
                            // A new evaluator per validated property keeps each property's Errors
                            // and Value separate from the others.
                            Silver.BusinessEntities.ValueEvaluator valueEvaluator = new Silver.BusinessEntities.ValueEvaluator(valueEvaluatorContext);
                            // The basement call is tried first, and the validation function only
                            // when the first call returns false. If neither evaluates, the
                            // property is skipped and success stays as it is.
                            if (valueEvaluator.EvaluateBasementCall(p.Mapping.Validators.ServerValidationBasementCall, p.Mapping.Validators.ServerValidationDomain, p.Mapping.Validators.ServerValidationDomainIdentifier) ||
                                valueEvaluator.EvaluateBasementCall(p.Mapping.Validators.ServerValidationFunction, p.Mapping.Validators.ServerValidationDomain, p.Mapping.Validators.ServerValidationDomainIdentifier))
                            {
                                // The flag starts false, so evaluator errors count as a failed
                                // validation as well as an explicit false result.
                                bool validServerSide = false;
                                if(valueEvaluator.Errors.Count == 0)
                                {
                                    // The evaluated value is cast to bool, so a server validation
                                    // expression has to produce a boolean result.
                                    if ((bool)valueEvaluator.Value == true)
                                    {
                                        validServerSide = true;
                                    }
                                    else
                                    {
                                        // The configured message is put on the property for
                                        // display and also added to the entity errors, which are
                                        // moved to the controller below.
                                        p.ValidationErrorMessage = p.Mapping.Validators.ServerValidationErrorMessage;
                                        businessEntity.Errors.Add(new Error(p.Mapping.Validators.ServerValidationErrorMessage));
                                    }
                                }
                                else
                                {
                                    // Evaluation errors go to the entity errors, not straight to
                                    // the controller, so the block below moves them in one place.
                                    businessEntity.Errors.AddRange(valueEvaluator.Errors);
                                }
                                if (validServerSide == false)
                                {
                                    success = false;
                                }
                            }
                        }
                    }
                }
            }
            // Any entity error, whether from ValidateCreate, a validator or evaluation, fails the
            // create, even if ValidateCreate returned true. The errors are moved to this.errors
            // and the entity list is cleared for the next action.
            if (businessEntity.Errors.Count > 0)
            {
                this.errors.AddRange(businessEntity.Errors);
                businessEntity.Errors.Clear();
                success = false;
            }




            // The write and the BeforeCreate rules run only if validation passed. Otherwise the
            // method skips straight to returning false.
            if (success == true)
            {
                // The lambda performs the actual write and returns its outcome. Whatever
                // ExecuteRules returns for the BeforeCreate context becomes success and decides
                // the post-create steps.
                success = ExecuteRules(businessEntity, Silver.Rules.RuleExecutionContext.BeforeCreate, calledFromRule, parentRuleLockID, () =>
                {

                // When both this controller and the entity's configuration are synthesized user
                // controllers, the password is replaced by its hash before anything is stored.
                if (accessControllerFacade != null
                    && accessControllerFacade.IsSynthesizedSilverUserController(this.configuration.Name) == true
                    && accessControllerFacade.IsSynthesizedSilverUserController(businessEntity.Configuration.Name) == true)
                {
                    BusinessEntities.BusinessEntityProperty newPasswordProperty = businessEntity.Properties.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORD);
                    if (newPasswordProperty != null)  // a new SilverUser doesn't always have a user
                    {
                        // The hash is computed from the value's string form and written back into
                        // the same property, so the plain value is not passed to the business
                        // object.
                        newPasswordProperty.Value = Silver.Security.SecurityUtils.HashCode(newPasswordProperty.ValueToString);
                    }
                }

                // Composition selects the write strategy: a single Main row, a Main, Linked and
                // Link triple, or an ordered series of synced base entities.
                switch(businessEntity.Configuration.Composition)
                {
                    case "SingleEntity":
                        // In the SingleEntity case only the base entity whose Behaviour is Main is
                        // written. Any other base entities are left untouched.
                        baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");


                        // Each business entity value is copied to the Main property with the same
                        // Base name, but only when both belong to the same base entity. Lookup
                        // values are not copied here.
                        foreach (Silver.BusinessEntities.BusinessEntityProperty bep in businessEntity.Properties)
                        {
                            if (bep.Base != null)
                            {
                                if (baseEntity.Properties.Find(p => p.Name == bep.Base.Name) != null)
                                {
                                    if (baseEntity.Properties.Find(p => p.Name == bep.Base.Name).Mapping.BaseEntityName == bep.Base.Mapping.BaseEntityName)
                                        baseEntity.Properties.Find(p => p.Name == bep.Base.Name).Value = bep.Value;
                                }
                            }
                        }

                        businessObject = GetBusinessObject(baseEntity.Configuration.BaseEntity.BusinessObjectName, baseEntity.Configuration.BaseEntity.Domain);
                        businessObject.SecurityProperties = this.sessionSecurityProperties;
                        // Errors are cleared before Create so that only this call's errors are
                        // copied to the controller on failure.
                        businessObject.Errors.Clear();
                        success = businessObject.Create(baseEntity, businessEntity);
                        if (success == false)
                        {
                            // The business object is looked up again by name and domain to copy
                            // its errors into this.errors and then clear them.
                            CopySilverErrorLists(GetBusinessObject(baseEntity.Configuration.BaseEntity.BusinessObjectName, baseEntity.Configuration.BaseEntity.Domain).Errors, this.errors);
                            GetBusinessObject(baseEntity.Configuration.BaseEntity.BusinessObjectName, baseEntity.Configuration.BaseEntity.Domain).Errors.Clear();
                        }

                    break;
                    // In the LinkedEntity case, Main is created first, then Linked, and finally a
                    // Link row that joins their primary keys. Business objects are found by name
                    // alone in businessObjects here, not through GetBusinessObject.
                    case "LinkedEntity":
                        baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                        success = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Create(baseEntity, businessEntity);
                        if (success == false)
                        {
                            CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, this.errors);
                        }
                        else
                        {
                            // Linked is only attempted after Main succeeded, so a Main failure
                            // never leaves a Linked row behind.
                            baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Linked");
                            success = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Create(baseEntity, businessEntity);
                            if (success == false)
                            {
                                CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, this.errors);

                                // Main weer verwijderen
                                baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                                Silver.BusinessEntities.BaseEntity mainBaseEntityToDelete = new Silver.BusinessEntities.BaseEntity(baseEntity.Configuration);
                                mainBaseEntityToDelete.Properties.Find(p => p.Mapping.PrimaryKey == true).Value = baseEntity.Properties.Find(p => p.Mapping.PrimaryKey == true).Value;
                                // This removes the Main row created a moment ago, so that no Main
                                // is left without its Linked row. Only the primary key is copied
                                // into a fresh entity to identify the row to delete. The create
                                // has failed whatever the delete gives.
                                businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Delete(mainBaseEntityToDelete);
                            }
                            else
                            {
                                // The Link row's primary-key property takes Main's primary key.
                                // Its first non-primary-key property takes Linked's primary key.
                                // For example, if Main has key 12 and Linked has key 40, the Link
                                // row becomes (12, 40). Both keys are read from the base entities
                                // after their creates.
                                baseEntity = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Link");
                                baseEntity.Properties.Find(p => p.Mapping.PrimaryKey == true).Value =
                                    businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main").Properties.Find(p => p.Mapping.PrimaryKey == true).Value;
                                baseEntity.Properties.Find(p => p.Mapping.PrimaryKey == false).Value =
                                    businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Linked").Properties.Find(p => p.Mapping.PrimaryKey == true).Value;
                                success = businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Create(baseEntity, businessEntity);
                                if (success == false)
                                {
                                    CopySilverErrorLists(businessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName).Errors, this.errors);
                                }
                            }
                        }

                    break;
                    case "SynchedEntity":
                        // Key generation is reset for each created entity, so generated keys from
                        // an earlier create do not carry over.
                        generatedKeySets = new BusinessControllerGeneratedKeySets(); //prepare new Key generation for each businessEntity

                        // Synched Creates
                        Silver.BusinessEntities.BaseEntities syncedBaseEntities = new Silver.BusinessEntities.BaseEntities();

                        // Base entities are ordered by AddNewOrder, scanning 0 to 249. Orders 2,
                        // 0, 1 are processed as 0, 1, 2. Orders outside that range are left out,
                        // and for a duplicate order only the first match is taken.
                        for (int i = 0; i < 250; i++)
                        {
                            if (businessEntity.BaseEntities.Find(p => p.Configuration.AddNewOrder == i) != null)
                            {
                                syncedBaseEntities.Add(businessEntity.BaseEntities.Find(p => p.Configuration.AddNewOrder == i));
                            }
                        }

                        // This flag records whether the Main base entity has been created in this
                        // pass. It controls key propagation for the non-Main base entities that
                        // follow.
                        bool isMainSynced = false;
                        foreach (Silver.BusinessEntities.IBaseEntity be in syncedBaseEntities)
                        {
                            // Base entities for which CheckIfUpdateNeeded returns false are passed
                            // over without any write.
                            if (CheckIfUpdateNeeded(be) == true)
                            {
                                baseEntity = be;
                                businessObject = GetBusinessObject(baseEntity.Configuration.BaseEntity.BusinessObjectName, baseEntity.Configuration.BaseEntity.Domain);
                                businessObject.Errors.Clear();

                                businessObject.SecurityProperties = this.sessionSecurityProperties;

                                // Before a synced Default-mode base entity is written, its
                                // foreign-key segments take the value of their master property
                                // from syncedBaseEntities[0], the base entity with the lowest
                                // AddNewOrder. A missing master adds an error but does not stop
                                // the create.
                                if (baseEntity.BehaviourIsSynced == true && baseEntity.Configuration.AddNewMode == AddNewModes.Default)
                                {
                                    var busEntProps = businessEntity.Properties.FindAll(p => p.Mapping.IsForeignKeySegment == true && p.Mapping.Base.BaseEntityName == be.Configuration.Name);
                                    foreach (Silver.BusinessEntities.BusinessEntityProperty busEntProp in busEntProps)
                                    {
                                        Silver.BusinessEntities.BaseEntityProperty beProp = syncedBaseEntities[0].Properties.Find(p => p.Mapping.BaseEntityPropertyName == busEntProp.Mapping.SynchMasterPropertyName);
                                        if (beProp != null && busEntProp != null)
                                        {
                                            busEntProp.Value = beProp.Value;
                                        }
                                        else
                                        {
                                            this.errors.Add(new Error("SynchMasterProperty not found"));
                                        }
                                    }
                                }
                                // Only Default-mode base entities are created. Synched-mode ones
                                // were already fetched at the start and are not written here.
                                if (be.Configuration.AddNewMode == AddNewModes.Default)
                                {
                                    // As in SingleEntity, values are copied by Base name to
                                    // matching properties of the same base entity just before it
                                    // is created.
                                    foreach (Silver.BusinessEntities.BusinessEntityProperty bep in businessEntity.Properties)
                                    {
                                        if (bep.Base != null)
                                        {
                                            if (baseEntity.Properties.Find(p => p.Name == bep.Base.Name) != null)
                                            {
                                                if (baseEntity.Properties.Find(p => p.Name == bep.Base.Name).Mapping.BaseEntityName == bep.Base.Mapping.BaseEntityName)
                                                    baseEntity.Properties.Find(p => p.Name == bep.Base.Name).Value = bep.Value;
                                            }
                                        }
                                    }

                                   

                                    // A failed create leaves any earlier base entities in the
                                    // order created. The loop stops at the break below.
                                    success = businessObject.Create(baseEntity, businessEntity);
                                    if (success == true)
                                    {
                                        // After Main is created, its property values are pushed
                                        // into the foreign-key masters of other base entities.
                                        // Base entities later in the order then receive Main's key
                                        // values when they are written.
                                        if (baseEntity.Behaviour == "Main")
                                        {
                                            isMainSynced = true;
                                            // The primary key's property name must be non-empty
                                            // for propagation. An empty name skips it.
                                            string key = baseEntity.Properties.Find(p => p.Mapping.PrimaryKey == true).Name;
                                            if (key != "")
                                            {
                                                // Synch all FK segments that reference this object
                                                foreach (Silver.BusinessEntities.BusinessEntityProperty bepContainer in businessEntity.Properties)
                                                {
                                                    if (bepContainer.Mapping.IsForeignKeySegment == true)
                                                    {
                                                        // - Koppelsleutels hoeven niet met de Main mee gesynched te worden en kunnen
                                                        // hier dus eruit gefilterd worden. Mocht het toch gaan om een FK die ook op de main zit,
                                                        // dan moet die hier met deze code eruit.
                                                        // Koppelsleutels hebben een andere BaseEntityName in het mapping

                                                        var busEntProps = businessEntity.Properties.FindAll(p => p.Mapping.PropertyName == bepContainer.Mapping.SynchMasterPropertyName);
                                                        // The first same-named property that belongs to a
                                                        // different base entity is chosen, so Main's own
                                                        // copy of the master property is not overwritten.
                                                        Silver.BusinessEntities.BusinessEntityProperty busEntProp = busEntProps.Find(p => p.Mapping.Base.BaseEntityName != baseEntity.Configuration.Name);
                                                        if (busEntProp != null)
                                                        {
                                                            if (baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == bepContainer.Mapping.SynchMasterPropertyName) != null)
                                                            {
                                                                busEntProp.Value = baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == bepContainer.Mapping.SynchMasterPropertyName).Value;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A non-Main base entity propagates its values only
                                            // while Main has not yet been created. For example,
                                            // with Detail at order 0 and Main at order 1, Detail's
                                            // values are pushed on, while base entities after Main
                                            // are not.
                                            if (isMainSynced == false) // Main Synched:Add Heeft geen baseEntity in BusinessEntity verwerkt
                                            {
                                                // Synch all FK segments that reference this object
                                                foreach (Silver.BusinessEntities.BusinessEntityProperty bepContainer in businessEntity.Properties)
                                                {
                                                    if (bepContainer.Mapping.IsForeignKeySegment == true)
                                                    {
                                                        var busEntProps = businessEntity.Properties.FindAll(p => p.Mapping.PropertyName == bepContainer.Mapping.SynchMasterPropertyName);
                                                        Silver.BusinessEntities.BusinessEntityProperty busEntProp = busEntProps.Find(p => p.Mapping.Base.BaseEntityName != baseEntity.Configuration.Name);
                                                        if (busEntProp != null)
                                                        {
                                                            if (baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == bepContainer.Mapping.SynchMasterPropertyName) != null)
                                                            {
                                                                busEntProp.Value = baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == bepContainer.Mapping.SynchMasterPropertyName).Value;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The business object's errors are copied to this.errors
                                        // and cleared. Break then ends the base entity loop, so no
                                        // later base entities in the order are created.
                                        CopySilverErrorLists(GetBusinessObject(baseEntity.Configuration.BaseEntity.BusinessObjectName, baseEntity.Configuration.BaseEntity.Domain).Errors, this.errors);
                                        GetBusinessObject(baseEntity.Configuration.BaseEntity.BusinessObjectName, baseEntity.Configuration.BaseEntity.Domain).Errors.Clear();
                                        break;
                                    }
                                }
                            }
                        }
                    break;
                    default:
                        // An unrecognised composition adds an error naming the value and writes
                        // nothing.
                        this.errors.Add(new Error("Unknown Composition [" + businessEntity.Configuration.Composition + "]"));
                    break;
                }

                return success;

                });
            }



            // Refetching, logging, triggers and the user copy run only after a successful create.
            if (success == true)
            {

                // Entities with the page-log configuration are not refetched.
                if (businessEntity.Configuration.Name != AccessControllerFacadeConstants.CONFIGURATIONNAME_PAGELOG) // Niet natuurlijk niet bij een log-actie
                {

                    // Doe refresh voor wijzigingen (bv na Before_Create regels)
                    businessEntity.EntityBasementCallCache.Clear();
                    // The basement-call cache is cleared and the entity is reloaded by its key in
                    // ReadOnly mode. Values changed in storage, for example by BeforeCreate rules
                    // or generated keys, are then visible to the log, the triggers and the copy.
                    businessEntity.EditMode = Silver.BusinessEntities.EditModes.ReadOnly;
                    businessEntity.Fetch(businessEntity.KeyProperty.ValueToString, businessObjects);
                }

                // The article depends on the first letter of the configuration name and is
                // case-sensitive. Order gives "An Order was created: …", while User gives "A User
                // was created: …", because U is not in the list.
                string actionName = "A ";
                if (businessEntity.Configuration.Name.StartsWith("A")
                    || businessEntity.Configuration.Name.StartsWith("E")
                    || businessEntity.Configuration.Name.StartsWith("I")
                    || businessEntity.Configuration.Name.StartsWith("O"))
                    actionName = "An ";

                actionName = actionName + businessEntity.Configuration.Name + " was created: " + businessEntity.EntityIdentifier;
                // The create is logged with action code C and the message built above.
                LogCrudAction(businessEntity, "C", actionName);

                // Only triggers configured for the C action run. For each one, emails are sent
                // first, then its extended methods.
                foreach (Silver.Configuration.BusinessEntityTrigger businessEntityTrigger in businessEntity.Configuration.Triggers)
                {
                    if (businessEntityTrigger.CrudAction == Silver.Configuration.BusinessEntityTriggerCrudAction.C)
                    {
                        foreach (Silver.Configuration.BusinessEntityTriggerEmailRecipient emailRecipient in businessEntityTrigger.EmailRecipients)
                        {
                            string recipient = "";
                            string[] recipients = { };

                            // A new evaluator for each recipient keeps one recipient's errors from
                            // affecting the next.
                            var valueEvaluator = new Silver.BusinessEntities.ValueEvaluator(valueEvaluatorContext);
                            // EmailAddressBasementCall is tried first, then EmailAddress as an
                            // expression. If neither evaluates, EmailAddress is used as literal
                            // text. Evaluation errors leave the recipient empty, so no mail is
                            // sent to it.
                            if (valueEvaluator.EvaluateBasementCall(emailRecipient.EmailAddressBasementCall, emailRecipient.Domain, emailRecipient.DomainIdentifier) ||
                                valueEvaluator.EvaluateBasementCall(emailRecipient.EmailAddress, emailRecipient.Domain, emailRecipient.DomainIdentifier))
                            {
                                if (valueEvaluator.Errors.Count == 0)
                                {
                                    recipient = valueEvaluator.ValueToString;
                                }
                                else
                                {
                                    errors.AddRange(valueEvaluator.Errors);
                                }
                            }
                            else
                            {
                                recipient = emailRecipient.EmailAddress;
                            }
                            if (recipient.Length > 0)
                            {// emailadressen zijn gescheiden door een puntkomma => scheid ze uit elkaaar voor versturen
                                if (recipient.Contains(";"))
                                {
                                    recipients = recipient.Split(';');
                                }
                                else
                                {
                                    // The empty array is grown to one slot, which then holds the
                                    // single address.
                                    Array.Resize(ref recipients, recipients.Length + 1);
                                    recipients.SetValue(recipient, 0);
                                }
                            }
                            if (recipients != null)
                            {
                                // With no addresses, no SMTP client is created for this recipient.
                                if (recipients.Length > 0)
                                {

                                    using SmtpClient smtpClient = new SmtpClient(this.SolutionConfiguration.SmtpServerAddress, this.SolutionConfiguration.SmtpServerPort);
                                    // Credentials are only set when both username and password are
                                    // configured. The user domain is added only when it too is
                                    // non-empty.
                                    if (this.SolutionConfiguration.SmtpServerUsername.Length > 0
                                        && this.SolutionConfiguration.SmtpServerPassword.Length > 0)
                                    {
                                        if (this.SolutionConfiguration.SmtpServerUserDomain.Length > 0)
                                        {
                                            smtpClient.Credentials = new NetworkCredential(this.SolutionConfiguration.SmtpServerUsername, this.SolutionConfiguration.SmtpServerPassword, this.SolutionConfiguration.SmtpServerUserDomain);
                                        }
                                        else
                                        {
                                            smtpClient.Credentials = new NetworkCredential(this.SolutionConfiguration.SmtpServerUsername, this.SolutionConfiguration.SmtpServerPassword);
                                        }
                                    }

                                    foreach (string address in recipients)
                                    {
                                        // An address needs only an @ and a dot somewhere in it.
                                        // Anything else is skipped, with an error message if
                                        // ShowUserErrors is set.
                                        if (address.Contains("@") && address.Contains("."))
                                        {
                                            // Each address is sent inside its own try block. A
                                            // failed send affects neither the other addresses nor
                                            // the result of the create.
                                            try
                                            {
                                                using MailMessage message = new MailMessage(
                                                    this.SolutionConfiguration.MailFromAddress,
                                                    address);
                                                // The link target is built from the theme's
                                                // DefaultUI. Its controller is the trigger's
                                                // BusinessController, or the entity's configuration
                                                // name when that is empty, and its base path is the
                                                // trigger's BasePath or else applicationPath.
                                                string targetAppLibrary = this.SolutionConfiguration.SilverTheme.DefaultUI;
                                                string targetBusinessController = businessEntityTrigger.BusinessController;
                                                string basePath = applicationPath;
                                                if (businessEntityTrigger.BasePath.Length > 0) basePath = businessEntityTrigger.BasePath;

                                                if (targetBusinessController.Length == 0)
                                                {
                                                    targetBusinessController = businessEntity.Configuration.Name;
                                                }

                                                // A custom subject is put in front of the standard
                                                // translated notification subject. It does not
                                                // replace it.
                                                if (emailRecipient.EmailSubject.Trim().Length == 0)
                                                {
                                                    message.Subject = GetTranslation("Notification") + " | " + this.SolutionConfiguration.Name + " | " + GetTranslation(businessEntity.Configuration.UiName) + " | " + GetTranslation("Created");
                                                }
                                                else
                                                {
                                                    message.Subject = emailRecipient.EmailSubject + ": " + GetTranslation("Notification") + " | " + this.SolutionConfiguration.Name + " | " + GetTranslation(businessEntity.Configuration.UiName) + " | " + GetTranslation("Created");
                                                }

                                                if (emailRecipient.EmailBody.Trim().Length > 0)
                                                {
                                                    // The configured body text is followed by a link to
                                                    // the solution page. The link carries the controller
                                                    // name and the new record's key in the query string.
                                                    message.Body = emailRecipient.EmailBody + ": " + basePath + "/" + targetAppLibrary + "/SilverSolutionPage.aspx?Controller=" + targetBusinessController + "&ID=" + businessEntity.KeyProperty.ValueToString;
                                                }
                                                else
                                                {
                                                    message.Body = "View data  @ " + basePath + "/" + targetAppLibrary + "/SilverSolutionPage.aspx?Controller=" + targetBusinessController + "&ID=" + businessEntity.KeyProperty.ValueToString;
                                                }

                                                // Whether the body is HTML comes from the recipient
                                                // configuration. The link is added as plain text in
                                                // either case.
                                                message.IsBodyHtml = emailRecipient.EmailBodyIsHtml;
                                                smtpClient.Send(message);

                                                // Success notices are recorded only when
                                                // ShowUserNotifications is set, using a custom
                                                // message if one is configured.
                                                if (emailRecipient.ShowUserNotifications == true)
                                                {
                                                    if (emailRecipient.SuccessMessage.Trim().Length == 0)
                                                    {
                                                        this.triggerNotifications.Add(new Error(GetTranslation("Notification sent")));
                                                    }
                                                    else
                                                    {
                                                        this.triggerNotifications.Add(new Error(emailRecipient.SuccessMessage));
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Send failures are recorded only when
                                                // ShowUserErrors is set. The default message
                                                // includes the exception text.
                                                if (emailRecipient.ShowUserErrors == true)
                                                {
                                                    if (emailRecipient.FailureMessage.Trim().Length == 0)
                                                    {
                                                        this.triggerErrors.Add(new Error(GetTranslation("Notification") + " " + GetTranslation("failed") + ": " + ex.Message));
                                                    }
                                                    else
                                                    {
                                                        this.triggerErrors.Add(new Error(emailRecipient.FailureMessage));
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (emailRecipient.ShowUserErrors == true)
                                            {
                                                this.triggerErrors.Add(new Error(GetTranslation("Invalid emailaddress")));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Extended methods are matched by name, ignoring case. An unknown name, a
                        // false return or an exception each add a trigger error. None of these
                        // stop the remaining methods.
                        foreach(var triggerMethod in businessEntityTrigger.ExtendedMethods)
                        {
                            try
                            {
                                if (this.ExtendedMethods.Find(p => p.Name.ToLower() == triggerMethod.MethodName.ToLower()) != null)
                                {
                                    if (ExecuteExtendedMethod(triggerMethod.MethodName, true, null))
                                    {
                                        this.triggerNotifications.Add(new Error(GetTranslation("Method") + " " + triggerMethod.MethodName + " " + GetTranslation("succeeded")));
                                    }
                                    else
                                    {
                                        this.triggerErrors.Add(new Error(GetTranslation("Method") + " " + triggerMethod.MethodName + " " + GetTranslation("failed")));
                                    }
                                }
                                else
                                {
                                    this.triggerErrors.Add(new Error(GetTranslation("Method") + " " + triggerMethod.MethodName + " " + GetTranslation("invalid")));
                                }
                            }
                            catch (Exception ex)
                            {
                                this.triggerErrors.Add(new Error(GetTranslation("Method") + " " + triggerMethod.MethodName + " " + GetTranslation("failed")+ ": " + ex.Message));
                            }
                        }
                    }
                }

                // Trigger errors and notifications gathered on the controller are added to the
                // entity so the caller can show them. They do not change success.
                businessEntity.TriggerErrors.AddRange(triggerErrors);
                businessEntity.TriggerNotifications.AddRange(triggerNotifications);

                BusinessEntities.SilverBusinessEntity accessController = null;
                if (accessControllerFacade != null)
                {
                    // An access controller is only looked up when a facade is available. It is
                    // found for this solution and this controller's configuration name.
                    accessController = accessControllerFacade.GetSilverAccessController(this.SolutionName, this.configuration.Name);
                }
                if (accessController != null)
                {
                    // Only access controllers of the internal-user or external-user type lead to
                    // creating a linked user.
                    string accessControllerType = accessController.Data.Properties.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_ACCESSCONTROLLER_ACCESSCONTROLLERTYPE).ValueToString;
                    if (accessControllerType == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_INTERNALUSER || accessControllerType == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_EXTERNALUSER)
                    {
                        // The user copy applies only when the created entity is the configuration
                        // of the main business entity.
                        if (this.MainBusinessEntity.Data.Configuration.Name == businessEntity.Configuration.Name)
                        {
                            SilverCopyAction? silverCopyAction = null;
                            // A single-source copy action aimed at the specific internal or
                            // external user target is preferred. The generic user target is used
                            // as a fallback.
                            if (accessControllerType == AccessControllerFacadeConstants.ACCESSCONTROLLERTYPE_INTERNALUSER)
                                silverCopyAction = this.MainBusinessEntity.Configuration.CopyActions.Find(c => c.Target == AccessControllerFacadeConstants.CONFIGURATIONNAME_INTERNALUSER && c.SourceType == "single");
                            else
                                silverCopyAction = this.MainBusinessEntity.Configuration.CopyActions.Find(c => c.Target == AccessControllerFacadeConstants.CONFIGURATIONNAME_EXTERNALUSER && c.SourceType == "single");

                            if (silverCopyAction == null)
                                silverCopyAction = this.MainBusinessEntity.Configuration.CopyActions.Find(c => c.Target == AccessControllerFacadeConstants.CONFIGURATIONNAME_USER && c.SourceType == "single");

                            if (silverCopyAction != null)
                            { // unsynced user 
                                var silverUserController = new Silver.BusinessControllers.SilverUserController(this.accessControllerFacade);
                                // A user is created only if no user is linked yet to this record's
                                // key for this access controller type.
                                var linkedUsers = silverUserController.SearchByUserControllerID(this.SolutionName, businessEntity.KeyProperty.ValueToString, accessControllerType);
                                if (linkedUsers.Count == 0)
                                {
                                    // A second ReadOnly refetch makes sure the copy reads the
                                    // stored values of the new record.
                                    businessEntity.EditMode = Silver.BusinessEntities.EditModes.ReadOnly;
                                    businessEntity.Fetch(businessEntity.KeyProperty.ValueToString, businessObjects);

                                    // The copy runs from this controller into the user controller,
                                    // using the session security and the central solution
                                    // configuration.
                                    var copyAction = new Silver.BusinessEntities.CopyAction(silverCopyAction);
                                    copyAction.SourceBusinessController = this;
                                    copyAction.TargetBusinessController = accessControllerFacade.GetSilverUserController();
                                    copyAction.TargetBusinessController.SessionSecurityProperties = this.sessionSecurityProperties;
                                    copyAction.TargetBusinessController.SolutionConfiguration = this.accessControllerFacade.SilverCentralSolutionConfiguration;
                                    copyAction.SourceEntity = businessEntity;
                                    copyAction.Translation = this.translation;

                                    SilverCopyActionTransformation? aclTransformation = null;
                                    // Extra transformations are added only for target properties
                                    // the configured copy action does not already set. Here the
                                    // user controller ID takes the new record's key, and
                                    // CheckValue is set.
                                    if (silverCopyAction.Transformations.Find(t => t.TargetProperty == AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID) == null)
                                    {
                                        aclTransformation = new SilverCopyActionTransformation();
                                        aclTransformation.TargetProperty = AccessControllerFacadeConstants.COLUMNNAME_USERS_USERCONTROLLERID;
                                        aclTransformation.PropertyValue = businessEntity.KeyProperty.ValueToString; // controller waaruit gecopieerd wordt!!!
                                        aclTransformation.CheckValue = true; // failure if users exists.
                                        copyAction.ExtraTransformations.Add(aclTransformation);
                                    }

                                    // The access controller ID is filled only for the generic user
                                    // target, using the access controller's own key.
                                    if (silverCopyAction.Target == AccessControllerFacadeConstants.CONFIGURATIONNAME_USER)
                                    {
                                        if (silverCopyAction.Transformations.Find(t => t.TargetProperty == AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERID) == null)
                                        {
                                            aclTransformation = new SilverCopyActionTransformation();
                                            aclTransformation.TargetProperty = AccessControllerFacadeConstants.COLUMNNAME_USERS_ACCESSCONTROLLERID;
                                            aclTransformation.PropertyValue = accessController.Data.KeyProperty.ValueToString; // controller waaruit gecopieerd wordt!!!
                                            copyAction.ExtraTransformations.Add(aclTransformation);
                                        }
                                    }

                                    if (silverCopyAction.Transformations.Find(t => t.TargetProperty == AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION) == null)
                                    {
                                        aclTransformation = new SilverCopyActionTransformation();
                                        aclTransformation.TargetProperty = AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION;
                                        // The solution value is taken from the session security
                                        // property of the same column name.
                                        aclTransformation.PropertyValue = this.sessionSecurityProperties.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_SOLUTION).ValueToString;
                                        copyAction.ExtraTransformations.Add(aclTransformation);
                                    }

                                    if (silverCopyAction.Transformations.Find(t => t.TargetProperty == AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORD) == null)
                                    {
                                        aclTransformation = new SilverCopyActionTransformation();
                                        aclTransformation.TargetProperty = AccessControllerFacadeConstants.COLUMNNAME_USERS_PASSWORD;
                                        // When no password transformation is configured, the new
                                        // user gets the hash of a generated password.
                                        aclTransformation.PropertyValue = Silver.Security.SecurityUtils.HashCode(Silver.Security.SecurityUtils.GeneratePassword());
                                        copyAction.ExtraTransformations.Add(aclTransformation);
                                    }


                                    // Bind, Validate and Execute are called in this order.
                                    // Execute's outcome does not affect the returned success.
                                    copyAction.Bind();
                                    copyAction.Validate();
                                    copyAction.Execute();

                                }
                            }
                        }
                    }
                }
            }

            // The returned value reflects validation, the rules and the write only.
            return success;
        }
    }
}
