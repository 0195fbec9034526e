/*
 * Copies values from a source business entity into a newly created entity of a target business
 * controller, driven by a configuration whose transformations each name a target property and take
 * its value either from a source property or from an evaluated expression. Callers set
 * SourceEntity, SourceBusinessController and TargetBusinessController, and may add
 * ExtraTransformations. They then call Bind to build TargetEntity and CopyActionProperties, and
 * finally Execute to create the target and write results back to the source. The Validate methods
 * test security, visibility, enablement, target-property existence and duplicate targets. Every
 * step reports problems by adding to the shared Errors list rather than throwing.
 */
using Silver.BusinessControllers;
using Silver.Configuration;
using Silver.Core;
using Silver.Core.BusinessEntities;
using Silver.Core.Interfaces;
using System;
using System.Linq;

namespace Silver.BusinessEntities
{
    public class CopyAction
    {
        /// <summary>
        /// Supplies transformations, constraints, security, pre- and post-methods and URL
        /// construction; most methods read it without a null check, so it must be set before they
        /// are called.
        /// </summary>
        private SilverCopyAction configuration = null;
        /// <summary>
        /// Caller-supplied transformations that Transformations appends after the configured ones,
        /// so extra entries are always processed last.
        /// </summary>
        private SilverCopyActionTransformations extraTransformations = new SilverCopyActionTransformations();

        private SilverBusinessController sourceBusinessController = null;
        private SilverBusinessController targetBusinessController = null;

        private IBusinessEntity sourceEntity = null;
        private IBusinessEntity targetEntity = null;

        private ITranslation translation = null;

        private NavigateURL navigateURL = null;

        /// <summary>
        /// Filled by Bind: the target's CreateNewProperties first, then each transformed target
        /// property not already present, matched on mapped property name plus base entity name.
        /// </summary>
        private BusinessEntityProperties copyActionProperties = null;

        /// <summary>
        /// Collects messages from every step; Bind and Execute carry on after adding errors, so
        /// callers must inspect this list rather than rely on return values alone.
        /// </summary>
        private Errors errors = new Errors();

        public CopyAction(SilverCopyAction configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Returns true when no security is configured; otherwise the security call is evaluated
        /// against the source entity, so SourceEntity should be set first.
        /// </summary>
        public bool ValidateSecurity()
        {
            bool ret = true;

            if (configuration.Security != null)
            {
                ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this.sourceEntity);

                ret = EvaluateSecurity(valueEvaluatorContext, configuration.Security);
            }

            return ret;
        }

        /// <summary>
        /// If building the evaluator from the visibility constraints yields errors, those errors
        /// are copied to Errors and the result is false; otherwise the constraints are evaluated
        /// against the source entity.
        /// </summary>
        public bool ValidateVisibility()
        {
            bool ret = false;

            ConstraintEvaluator visibilityConstraintEvaluator = new ConstraintEvaluator(configuration.VisibilityConstraints);

            if (visibilityConstraintEvaluator.Errors.Count == 0)
            {
                ret = visibilityConstraintEvaluator.Evaluate(sourceEntity);
            }
            else
            {
                errors.AddRange(visibilityConstraintEvaluator.Errors);
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as ValidateVisibility but over the enable constraints: evaluator
        /// construction errors give false plus copied errors.
        /// </summary>
        public bool ValidateEnable()
        {
            bool ret = false;

            ConstraintEvaluator enableConstraintEvaluator = new ConstraintEvaluator(configuration.EnableConstraints);

            if (enableConstraintEvaluator.Errors.Count == 0)
            {
                ret = enableConstraintEvaluator.Evaluate(sourceEntity);
            }
            else
            {
                errors.AddRange(enableConstraintEvaluator.Errors);
            }

            return ret;
        }

        /// <summary>
        /// Tries security.Method as a basement call first and falls back to MethodBasementCall;
        /// when neither is accepted the result is false with an error. An accepted call whose
        /// evaluation produced errors also yields false. Otherwise its value is cast to bool, so
        /// the call must produce a boolean.
        /// </summary>
        private bool EvaluateSecurity(ValueEvaluatorContext context, SecurityConfiguration security)
        {
            bool ret = false;
            // A null security configuration means no restriction, so the result is true.
            if (security != null)
            {
                ValueEvaluator valueEvaluator = new ValueEvaluator(context);

                if (valueEvaluator.EvaluateBasementCall(security.Method, security.Domain, security.Identifier)
                    || valueEvaluator.EvaluateBasementCall(security.MethodBasementCall, security.Domain, security.Identifier))
                {

                    if (valueEvaluator.Errors.Count == 0)
                        ret = (bool)valueEvaluator.Value;
                    else
                        this.Errors.AddRange(valueEvaluator.Errors);
                }
                else
                {
                    Errors.Add(new Error("CopyAction.EvaluateSecurity: Basementcall expected"));
                }
            }
            else
                ret = true;

            return ret;
        }

        /// <summary>
        /// Builds a search entity on the target's main entity from the CheckValue transformations
        /// and reports a duplicate when the search finds any row. A blank PropertyName searches for
        /// the literal PropertyValue; otherwise the source property's value is used. Example:
        /// PropertyName 'Code' and TargetProperty 'Code' with the source holding 'A1' searches the
        /// target for Code 'A1'; one hit adds the 'already created' error and returns false.
        /// </summary>
        public bool ValidateCheckValue()
        {
            bool ret = true;
            // Without any CheckValue transformation no search is made and the result is true.
            if (Transformations.Any(p => p.CheckValue))
            {
                SilverBusinessEntity searchEntity = targetBusinessController.MainBusinessEntity.MakeSearchEntity();
                // If no search entity can be made, the check is skipped and the result stays true.
                if (searchEntity != null)
                {
                    foreach (SilverCopyActionTransformation transformation in Transformations.FindAll(p => p.CheckValue))
                    {
                        if (transformation.PropertyName.Trim().Length > 0)
                        {
                            BusinessEntityProperty sourceProperty = sourceEntity.FindBusinessEntityProperty(transformation.PropertyName);
                            if (sourceProperty != null)
                            {
                                searchEntity.Data.FindBusinessEntityProperty(transformation.TargetProperty).Value = sourceProperty.Value;
                            }
                            else
                            {
                                Errors.Add(new Error("SourceProperty [" + transformation.PropertyName + "] not found for CopyAction [" + configuration.Name + "]"));
                                // The loop continues after a missing source property, so every
                                // missing name is reported, and the search still runs with the
                                // remaining criteria.
                                ret = false;
                            }
                        }
                        else
                        {
                            searchEntity.Data.FindBusinessEntityProperty(transformation.TargetProperty).Value = transformation.PropertyValue;
                        }
                    }
                    SilverBusinessEntityList existingEntities = targetBusinessController.InstantiateSilverBusinessEntityList(targetBusinessController.MainList.Configuration);
                    // The search asks for at most 2 rows starting at 0, enough to tell a match
                    // apart from none. One match or more is reported as a duplicate.
                    existingEntities.GetEntities(searchEntity, targetBusinessController.BusinessObjects, 0, 2);
                    if (existingEntities.Count > 0)
                    {
                        // The message is translated before formatting, so a translated string must
                        // keep the {0} placeholder for the entity's UI name.
                        Errors.Add(new Error(string.Format(GetTranslation("Entity '{0}' is already created."), targetBusinessController.MainBusinessEntity.Configuration.UiName)));
                        ret = false;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns false on the first missing reference among source entity and the two
        /// controllers. Otherwise it repeats the duplicate search, creates the target entity,
        /// applies every transformation and collects the properties to show. From then on it
        /// returns true even when errors were added, so success must be judged from Errors.
        /// </summary>
        public bool Bind()
        {
            if (sourceEntity == null)
            {
                errors.Add(new Error("CopyAction: Source entity not set"));
                return false;
            }
            if (sourceBusinessController == null)
            {
                errors.Add(new Error("CopyAction: Source businesscontroller not set"));
                return false;
            }
            if (targetBusinessController == null)
            {
                errors.Add(new Error("CopyAction: Target businesscontroller not set"));
                return false;
            }

            // Same duplicate search as ValidateCheckValue; here its errors only accumulate, and
            // any of them suppresses the permission check below.
            if (Transformations.Any(p => p.CheckValue))
            {
                SilverBusinessEntity searchEntity = targetBusinessController.MainBusinessEntity.MakeSearchEntity();
                if (searchEntity != null)
                {
                    foreach (SilverCopyActionTransformation transformation in Transformations.FindAll(p => p.CheckValue))
                    {
                        if (transformation.PropertyName.Trim().Length > 0)
                        {
                            BusinessEntityProperty sourceProperty = sourceEntity.FindBusinessEntityProperty(transformation.PropertyName);
                            if (sourceProperty != null)
                            {
                                searchEntity.Data.FindBusinessEntityProperty(transformation.TargetProperty).Value = sourceProperty.Value;
                            }
                            else
                            {
                                Errors.Add(new Error("SourceProperty [" + transformation.PropertyName + "] not found for CopyAction [" + configuration.Name + "]"));
                            }
                        }
                        else
                        {
                            searchEntity.Data.FindBusinessEntityProperty(transformation.TargetProperty).Value = transformation.PropertyValue;
                        }
                    }
                    SilverBusinessEntityList existingEntities = targetBusinessController.InstantiateSilverBusinessEntityList(targetBusinessController.MainList.Configuration);
                    existingEntities.GetEntities(searchEntity, targetBusinessController.BusinessObjects, 0, 2);
                    if (existingEntities.Count > 0)
                    {
                        Errors.Add(new Error(string.Format(GetTranslation("Entity '{0}' is already created."), targetBusinessController.MainBusinessEntity.Configuration.UiName)));
                    }
                }
            }

            // A new target entity is created on every call, so binding again discards values
            // previously set on TargetEntity.
            this.targetEntity = targetBusinessController.InstantiateBusinessEntity(targetBusinessController.MainBusinessEntity.Configuration.Base, true);

            // Create permission is checked only when no errors have been collected so far; a
            // denial is recorded on the target entity and copied over in the next step.
            if (Errors.Count == 0)
            {
                if (!targetEntity.CreatePermission())
                    targetEntity.Errors.Add(new Error(GetTranslation("Insufficient Rights.")));
            }

            if (targetEntity.Errors.Count > 0)
            {
                foreach (Error e in targetEntity.Errors)
                    Errors.Add(e);
            }

            // Each Bind starts a fresh list seeded with the target's create-new properties, which
            // the transformation loop then extends.
            copyActionProperties = new BusinessEntityProperties();
            foreach (BusinessEntityProperty bep in targetEntity.CreateNewProperties)
            {
                copyActionProperties.Add(bep);
            }

            // Expressions for value transformations are evaluated in the context of the new target
            // entity, not the source.
            ValueEvaluatorContext valueContext = new ValueEvaluatorContext(targetEntity);

            foreach (SilverCopyActionTransformation transformation in this.Transformations)
            {
                // A non-blank PropertyName copies the named source property's value; a blank one
                // evaluates PropertyValue instead.
                if (transformation.PropertyName.Trim().Length > 0)
                {
                    BusinessEntityProperty targetBep = targetEntity.FindBusinessEntityProperty(transformation.TargetProperty);
                    if (targetBep != null)
                    {
                        BusinessEntityProperty sourceProperty = sourceEntity.FindBusinessEntityProperty(transformation.PropertyName);
                        if (sourceProperty != null)
                        {
                            targetBep.Value = sourceProperty.Value;
                        }
                        else
                        {
                            Errors.Add(new Error(string.Format("SilverCopyAction: SourceProperty {0} not found", transformation.PropertyName)));
                        }

                        // UserInput maps to UI flags: optional shows the field, required shows it
                        // and marks it mandatory, suppress hides it, prohibited makes it
                        // read-only. Any other value, null included, only adds an error and leaves
                        // the flags unchanged.
                        switch (transformation.UserInput)
                        {
                            case "optional": targetBep.HideFromUI = false;
                                break;
                            case "required": targetBep.Required = true;
                                             targetBep.HideFromUI = false;
                                break;
                            case "suppress": targetBep.HideFromUI = true;
                                break;
                            case "prohibited": targetBep.ReadOnly = true;
                                break;
                            default: Errors.Add(new Error("Not supported UserInput attribute"));
                                break;
                        }
                        // A property already in the list, identified by mapped property name and
                        // base entity name, is not added twice, for example when it was already
                        // among the create-new properties.
                        if (copyActionProperties.Find(p => (p.Mapping.PropertyName == targetBep.Mapping.PropertyName) && (p.Mapping.Base.BaseEntityName == targetBep.Mapping.Base.BaseEntityName)) == null)
                        {
                            copyActionProperties.Add(targetBep);
                        }
                    }
                    else
                    {
                        Errors.Add(new Error(string.Format("SilverCopyAction: TargetProperty {0} not found", transformation.TargetProperty)));
                    }
                }
                else
                {
                    BusinessEntityProperty targetBep = targetEntity.FindBusinessEntityProperty(transformation.TargetProperty);
                    if (targetBep != null)
                    {
                        ValueEvaluator valueEvaluator = new ValueEvaluator(valueContext);
                        object val = null;
                        // Candidates are tried in order: PropertyValueBasementCall as a basement
                        // call, PropertyValue as a basement call, PropertyValue as a security
                        // property, then as a constant; the first accepted one supplies the value.
                        // If none applies, PropertyValue itself is used as a literal.
                        if (valueEvaluator.EvaluateBasementCall(transformation.PropertyValueBasementCall, transformation.Domain, transformation.Identifier)
                            || valueEvaluator.EvaluateBasementCall(transformation.PropertyValue, transformation.Domain, transformation.Identifier)
                            || valueEvaluator.EvaluateSecurityProperty(transformation.PropertyValue, false)
                            || valueEvaluator.EvaluateConstant(transformation.PropertyValue)
                            )
                        {
                            val = valueEvaluator.Value;
                        }
                        else
                            val = transformation.PropertyValue;

                        // The value is assigned only when evaluation produced no errors; otherwise
                        // the target property keeps its current value and the evaluator's errors
                        // are collected.
                        if (valueEvaluator.Errors.Count == 0)
                        {
                            targetBep.Value = val;
                        }
                        else
                        {
                            errors.AddRange(valueEvaluator.Errors);
                        }

                        switch (transformation.UserInput)
                        {
                            case "optional": targetBep.HideFromUI = false;
                                break;
                            case "required": targetBep.Required = true;
                                             targetBep.HideFromUI = false;
                                break;
                            case "suppress": targetBep.HideFromUI = true;
                                break;
                            case "prohibited": targetBep.ReadOnly = true;
                                break;
                            default: Errors.Add(new Error("Not supported UserInput attribute"));
                                break;
                        }
                        if (copyActionProperties.Find(p => (p.Mapping.PropertyName == targetBep.Mapping.PropertyName) && (p.Mapping.Base.BaseEntityName == targetBep.Mapping.Base.BaseEntityName)) == null)
                        {
                            copyActionProperties.Add(targetBep);
                        }
                    }
                    else
                    {
                        Errors.Add(new Error(string.Format("SilverCopyAction: TargetProperty {0} not found", transformation.TargetProperty)));
                    }
                }
            }

            // Runs only after all transformed values are in place on the target entity.
            targetEntity.PrepareLookUps();

            return true;
        }

        /// <summary>
        /// Checks every configured and extra transformation without stopping at the first failure,
        /// so all missing target properties are reported in one pass; TargetBusinessController must
        /// be set.
        /// </summary>
        public bool Validate()
        {
            bool success = true;
            foreach (SilverCopyActionTransformation transformation in this.configuration.Transformations)
            {
                if (!ValidateTransformation(transformation))
                {
                    success = false;
                }
            }

            foreach (SilverCopyActionTransformation transformation in this.extraTransformations)
            {
                if (!ValidateTransformation(transformation))
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Only checks that TargetProperty names a mapping on the base of the target's main entity;
        /// source properties are not checked here.
        /// </summary>
        private bool ValidateTransformation(SilverCopyActionTransformation transformation)
        {
            {
                BusinessEntityPropertyMapping targetMapping = targetBusinessController.MainBusinessEntity.Configuration.Base.PropertyMappings.Find(p => p.PropertyName == transformation.TargetProperty);
                if (targetMapping == null)
                {
                    errors.Add(new Error(string.Format("CopyAction: TargetProperty {0} not found", transformation.TargetProperty)));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs in a fixed order: build the navigate URL from the source, run pre-methods and save
        /// the source, create the target, then apply the target to the URL, run post-methods and
        /// save, and finally copy return properties back and save again. If the create fails, none
        /// of the later steps run. Bind must have run first so that TargetEntity exists.
        /// </summary>
        public void Execute()
        {
            navigateURL = ConstructCopyActionNavigateUrl(this.configuration, this.sourceEntity);
            if ((navigateURL != null) && (navigateURL.Errors.Count > 0))
            {
                foreach (Error error in navigateURL.Errors)
                    this.Errors.Add(error);
                // Clearing after copying keeps these errors from being copied a second time when
                // the target entity is applied to the URL later.
                navigateURL.Errors.Clear();
            }


            bool bPreMethodExecuted = false;
            foreach (SilverCopyActionPreMethod method in this.configuration.PreMethods)
            {
                if (!sourceEntity.ExecuteMethod(method.Name))
                {
                    foreach (Error error in sourceEntity.Errors)
                        this.Errors.Add(error);
                    sourceEntity.Errors.Clear();
                }
                // Set even when a method failed, so the source is still saved after any attempted
                // pre-method. Example: a single configured pre-method that fails still triggers
                // the Update below.
                bPreMethodExecuted = true;
            }

            if (bPreMethodExecuted)
            {
                // On failure the controller's errors move to the source entity, not to this
                // action's Errors, which receives only a summary message.
                if (!sourceBusinessController.Update(this.sourceEntity, true, true))
                {
                    foreach (Error error in sourceBusinessController.Errors)
                    {
                        this.sourceEntity.Errors.Add(error);
                    }
                    sourceBusinessController.Errors.Clear();
                    this.Errors.Add(new Error("Update failed (PreMethods)"));
                }
            }


            if (this.targetBusinessController.Create(this.targetEntity))
            {
                if (navigateURL != null)
                {
                    navigateURL.ApplyTargetEntity(this.targetEntity);
                    foreach (Error error in navigateURL.Errors)
                        this.Errors.Add(error);
                    navigateURL.Errors.Clear();
                }

                foreach (SilverCopyActionPostMethod method in this.configuration.PostMethods)
                {
                    if (!sourceEntity.ExecuteMethod(method.Name))
                    {
                        foreach (Error error in sourceEntity.Errors)
                            this.Errors.Add(error);
                        sourceEntity.Errors.Clear();
                    }
                }

                // The source is saved once after all post-methods, and only when at least one is
                // configured; unlike the pre-method save, the controller's errors are not copied
                // here.
                if (this.configuration.PostMethods.Count > 0)
                {
                    if (!sourceBusinessController.Update(this.sourceEntity, true, true))
                    {
                        this.Errors.Add(new Error("CopyAction.Postmethods: Update failed"));
                    }
                }

                // Return properties carry values read from the target after creation back into the
                // source. Example: ReturnProperty 'NewId' with TargetProperty 'Id' copies the
                // created target's Id into the source's NewId, then a single Update saves it.
                bool returnValueSet = false;
                foreach (SilverCopyActionTransformation transformation in this.Transformations)
                {
                    if (transformation.ReturnProperty.Trim().Length > 0)
                    {
                        sourceEntity.FindBusinessEntityProperty(transformation.ReturnProperty).Value = targetEntity.FindBusinessEntityProperty(transformation.TargetProperty).Value;
                        returnValueSet = true;
                    }
                }

                // The source is saved only when at least one return property was copied; on
                // failure the controller's errors are added to the source entity.
                if (returnValueSet)
                {
                    if (!sourceBusinessController.Update(sourceEntity, true, true))
                    {
                        foreach (Error error in sourceBusinessController.Errors)
                        {
                            this.sourceEntity.Errors.Add(error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no URL construction is configured, which Execute and readers of
        /// NavigateURL must allow for.
        /// </summary>
        private NavigateURL ConstructCopyActionNavigateUrl(SilverCopyAction silverCopyAction, IBusinessEntity businessEntity)
        {
            NavigateURL navigateURL = null;
            if (silverCopyAction.UrlConstruction != null)
            {
                navigateURL = new NavigateURL(silverCopyAction.UrlConstruction);
                navigateURL.ApplyBusinessEntity(businessEntity);
            }
            return navigateURL;
        }



        /// <summary>
        /// Prefers the explicitly set translation, then the target controller's, and falls back to
        /// the untranslated English term.
        /// </summary>
        private string GetTranslation(string englishTerm)
        {
            if (translation != null)
                return translation.GetTranslation(englishTerm, false, false);

            if (targetBusinessController != null)
                return targetBusinessController.GetTranslation(englishTerm);

            return englishTerm;
        }

        public SilverCopyAction Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                configuration = value;
            }
        }

        /// <summary>
        /// Exposes the stored list itself, so callers can add transformations before calling Bind
        /// and Execute.
        /// </summary>
        public SilverCopyActionTransformations ExtraTransformations
        {
            get
            {
                return extraTransformations;
            }
        }

        /// <summary>
        /// Builds a new combined list on each access, configured transformations first, then extra
        /// ones; adding to the returned list changes nothing stored.
        /// </summary>
        public SilverCopyActionTransformations Transformations
        {
            get
            {
                SilverCopyActionTransformations total = new SilverCopyActionTransformations();
                total.AddRange(configuration.Transformations);
                total.AddRange(extraTransformations);
                return total;
            }
        }

        public SilverBusinessController SourceBusinessController
        {
            get
            {
                return sourceBusinessController;
            }
            set
            {
                sourceBusinessController = value;
            }
        }

        public SilverBusinessController TargetBusinessController
        {
            get
            {
                return targetBusinessController;
            }
            set
            {
                targetBusinessController = value;
            }
        }

        public IBusinessEntity SourceEntity
        {
            get
            {
                return sourceEntity;
            }
            set
            {
                sourceEntity = value;
            }
        }

        /// <summary>
        /// Normally produced by Bind; a value set here is replaced the next time Bind runs.
        /// </summary>
        public IBusinessEntity TargetEntity
        {
            get
            {
                return targetEntity;
            }
            set
            {
                targetEntity = value;
            }
        }

        public BusinessEntityProperties CopyActionProperties
        {
            get
            {
                return copyActionProperties;
            }
            set
            {
                copyActionProperties = value;
            }
        }

        public ITranslation Translation
        {
            get
            {
                return translation;
            }
            set
            {
                translation = value;
            }
        }

        /// <summary>
        /// Null until Execute runs, and stays null when no URL construction is configured.
        /// </summary>
        public NavigateURL NavigateURL
        {
            get
            {
                return navigateURL;
            }
        }

        public Errors Errors
        {
            get
            {
                return this.errors;
            }
        }
    }
}
