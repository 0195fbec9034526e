/*
 * Builds runtime business entities from configuration and decides whether controller-level
 * extended methods may run. InstantiateBusinessEntity wraps each configured base entity and wires
 * its data-domain settings and lookups. It then copies the controller's shared services (caches,
 * security properties, token provider, session proxy) onto the entity, appends injection
 * properties, sorts properties by ordinal, and marks system and order-by properties. Extended
 * methods are checked in layers: EvaluateSecurity gates each method, PreValidateExtendedMethod(s)
 * harvest flags from referenced runtime methods and export constraints, and ValidateExtendedMethod
 * chains entity lookup, uniqueness, pre-validation, update permission and constraint checks,
 * stopping at the first failure. Exports are built on demand by InstantiateExportMethod, which
 * hands each ExportMethod this controller's settings and the target entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Xml.Serialization;
using System.Linq;

using HtmlAgilityPack;

using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Configuration.ESE;
using Silver.Core;
using Silver.Rules.Interfaces;
using Silver.Security;
using Silver.Security.Interfaces;


namespace Silver.BusinessControllers
{
    #region SilverBusinessController

    public partial class SilverBusinessController : IRuleBusinessController, IControllerMethods
    {
        #region Public methods

        /// <summary>
        /// Instantiate a BusinessEntity using a given BusinessEntityConfiguration
        /// </summary>
        /// <param name="businessEntityConfig">BusinessEntityConfiguration</param>
        /// <param name="addNew">Whether a new record will be added to this BusinessEntity.</param>
        /// <returns>IBusinessEntity</returns>
        public IBusinessEntity InstantiateBusinessEntity(BusinessEntityConfiguration businessEntityConfig, bool addNew)
        {
            
            // create a new business entity
            IBusinessEntity businessEntity = new BusinessEntity();
            // Declared outside the loop and reused: after the loop it holds the last base entity
            // added, and the system-property step further down reassigns it to the Main base
            // entity.
            IBaseEntity baseEntity = null;

            // set instance solution name, when relevant
            if (SolutionName.Length == 0)
            {
                // Only reached when the controller has no solution name yet. The entity
                // configuration's name wins over the solution configuration's, and when both are
                // empty InstanceSolutionName is left unchanged.
                if (businessEntityConfig.SolutionName.Length > 0)
                {
                    InstanceSolutionName = businessEntityConfig.SolutionName;
                }
                else if (SolutionConfiguration != null && SolutionConfiguration.Name.Length > 0)
                {
                    InstanceSolutionName = SolutionConfiguration.Name;
                }
            }

            // Assigned before the base entities are built and assigned again with the other shared
            // services after the loop; both assignments use the same facade.
            businessEntity.WebClientExceptionHandler = accessControllerFacade;

            // add base entities to business entity (in order of configuration appearance)
            foreach (BaseEntityConfigurationMapping baseEntityConfig in businessEntityConfig.BaseEntityMappings)
            {
                // instantiate a base entity
                baseEntity = new BaseEntity(baseEntityConfig);

                // create a link to the appropriate SilverBusinessObject to have access to its specific instance settings
                ISilverBusinessObject businessObject = GetBusinessObject(baseEntityConfig.BaseEntity.BusinessObjectName, baseEntityConfig.BaseEntity.Domain);

                // instantiate domain properties
                switch (baseEntityConfig.BaseEntity.Domain)
                {
                    // Plain OleDB keeps an existing domain object and only fills a missing one;
                    // unlike the repository cases below, no connection is created here.
                    case "OleDB":
                        if (baseEntity.Domains.OleDB == null)
                        {
                            baseEntity.Domains.OleDB = new BaseEntityDomainOleDB();
                        }
                        break;

                    case "OData":
                        if (baseEntity.Domains.OData == null)
                        {
                            baseEntity.Domains.OData = new BaseEntityDomainOData();
                        }
                        // Failures in this block, such as a business object that is not a
                        // SilverODataBusinessObject, are caught and recorded on the business
                        // entity's own Errors rather than the controller's, so instantiation goes
                        // on with the remaining base entities.
                        try
                        {
                            // The beta flag comes from the base entity's own configuration, while
                            // the URL and path come from the business object's. In beta mode every
                            // "v1/" in the root URL becomes "v1/Beta/", e.g. "root/v1/" turns into
                            // "root/v1/Beta/"; the resource path is copied unchanged in both
                            // modes.
                            if (baseEntity.Configuration.BaseEntity.Domains.OData.BetaMode)
                            {
                                baseEntity.Domains.OData.ServiceRootURL = ((SilverODataBusinessObject)businessObject).Configuration.Domains.OData.ServiceRootURL.Replace("v1/", "v1/Beta/");
                                baseEntity.Domains.OData.ResourcePath = ((SilverODataBusinessObject)businessObject).Configuration.Domains.OData.ResourcePath;
                            }
                            else
                            {
                                baseEntity.Domains.OData.ServiceRootURL = ((SilverODataBusinessObject)businessObject).Configuration.Domains.OData.ServiceRootURL;
                                baseEntity.Domains.OData.ResourcePath = ((SilverODataBusinessObject)businessObject).Configuration.Domains.OData.ResourcePath;
                            }
                        }
                        catch (Exception e)
                        {
                            businessEntity.Errors.Add(new Error("Error instantiating BusinessObject's OData properties: " + e.Message));
                        }
                        break;
                    case "ESERepository":
                        // Repository domains always get a fresh OleDB domain object, replacing any
                        // existing one. The business object's configured OleDB connection string
                        // is used twice: once for the new connection and once in a new OleDB
                        // configuration on the base entity, so both carry the same string.
                        baseEntity.Domains.OleDB = new BaseEntityDomainOleDB();
                        // instantiate an OleDBConnection for the ESERepository configured OleDBConnectionString
                        baseEntity.Domains.OleDB.Connection = new OleDbConnection(((SilverESERepositoryBusinessObject)GetBusinessObject(baseEntityConfig.BaseEntity.BusinessObjectName, baseEntityConfig.BaseEntity.Domain)).Configuration.Domains.ESERepository.OleDBConnectionString);
                        baseEntity.Configuration.BaseEntity.Domains.OleDB = new OleDBBaseEntityConfiguration();
                        baseEntity.Configuration.BaseEntity.Domains.OleDB.ConnectionString = GetBusinessObject(baseEntityConfig.BaseEntity.BusinessObjectName, baseEntityConfig.BaseEntity.Domain).Configuration.Domains.ESERepository.OleDBConnectionString;
                        break;
                    // Same wiring as ESERepository, reading the connection string from the
                    // ESCRepository section of the business object's configuration.
                    case "ESCRepository":
                        baseEntity.Domains.OleDB = new BaseEntityDomainOleDB();
                        // instantiate an OleDBConnection for the ESCRepository configured OleDBConnectionString
                        baseEntity.Domains.OleDB.Connection = new OleDbConnection(((SilverESCRepositoryBusinessObject)GetBusinessObject(baseEntityConfig.BaseEntity.BusinessObjectName, baseEntityConfig.BaseEntity.Domain)).Configuration.Domains.ESCRepository.OleDBConnectionString);
                        baseEntity.Configuration.BaseEntity.Domains.OleDB = new OleDBBaseEntityConfiguration();
                        baseEntity.Configuration.BaseEntity.Domains.OleDB.ConnectionString = GetBusinessObject(baseEntityConfig.BaseEntity.BusinessObjectName, baseEntityConfig.BaseEntity.Domain).Configuration.Domains.ESCRepository.OleDBConnectionString;
                        break;
                    // Any other domain name gets no domain-specific setup; the base entity still
                    // gets its lookups and is added.
                    default:
                        break;
                }

                // instantiate properties lookups
                foreach (BaseEntityProperty property in baseEntity.Properties)
                {
                    // Properties without a mapping get no lookups at all.
                    if (property.Mapping != null)
                    {
                        // input control lookup
                        if (property.Mapping.InputControl != null)
                        {
                            // Failures while reading the lookup configuration go to the
                            // controller's errors list, unlike the OData errors above, which go to
                            // the business entity.
                            try
                            {
                                if (property.Mapping.InputControl.LookUp != null)
                                {
                                    // A lookup object is created only for the OleDB, OData and ESE
                                    // domains, each holding the mapping's lookup configuration;
                                    // any other domain leaves InputLookUp as it was.
                                    switch (property.Mapping.InputControl.LookUp.Domain)
                                    {
                                        case "OleDB":
                                            property.InputLookUp = new BaseEntityPropertyLookUp();
                                            property.InputLookUp.Configuration = property.Mapping.InputControl.LookUp;
                                            break;
                                        case "OData":
                                            property.InputLookUp = new BaseEntityPropertyLookUp();
                                            property.InputLookUp.Configuration = property.Mapping.InputControl.LookUp;
                                            break;
                                        case "ESE":
                                            property.InputLookUp = new BaseEntityPropertyLookUp();
                                            property.InputLookUp.Configuration = property.Mapping.InputControl.LookUp;
                                            break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                errors.Add(new Error("Error property Input [" + property.Name + "]: " + e.Message));
                            }
                        }
                        // Label lookups follow the same domain rules as input lookups but are
                        // handled independently, so a property can end up with both.
                        if (property.Mapping.LabelControl != null)
                        {
                            try
                            {
                                if (property.Mapping.LabelControl.LookUp != null)
                                {
                                    switch (property.Mapping.LabelControl.LookUp.Domain)
                                    {
                                        case "OleDB":
                                            property.LabelLookUp = new BaseEntityPropertyLookUp();
                                            property.LabelLookUp.Configuration = property.Mapping.LabelControl.LookUp;
                                            break;
                                        case "OData":
                                            property.LabelLookUp = new BaseEntityPropertyLookUp();
                                            property.LabelLookUp.Configuration = property.Mapping.LabelControl.LookUp;
                                            break;
                                        case "ESE":
                                            property.LabelLookUp = new BaseEntityPropertyLookUp();
                                            property.LabelLookUp.Configuration = property.Mapping.LabelControl.LookUp;
                                            break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                errors.Add(new Error("Error property Label [" + property.Name + "]: " + e.Message));
                            }
                        }
                    }
                }
                // add to collection of base entities
                businessEntity.BaseEntities.Add(baseEntity);
            }

            // set configuration
            businessEntity.Configuration = businessEntityConfig;

            // set solution config
            businessEntity.SolutionConfiguration = solutionConfiguration;

            // set security properties
            businessEntity.SessionSecurityProperties = sessionSecurityProperties;

            // set settingsdocument
            businessEntity.SettingsDocument = settingsDocument;

            // set BasementCallCache
            businessEntity.GlobalBasementCallCache = basementCallCache;
            businessEntity.DataObjectCacheController = dataObjectCacheController;

            // UserAccessTokenProvider
            businessEntity.UserAccessTokenProvider = UserAccessTokenProvider;

            businessEntity.WebClientExceptionHandler = accessControllerFacade;

            businessEntity.UserSessionProxy = userSessionProxy;

            businessEntity.PrivilegedActions = privilegedActions;

            if (addNew == true)
            { // new record
                businessEntity.EditMode = EditModes.New;

                // NOTE: the SilverDataObjectCache (as passed via GetBusinessObject in the next line of code)
                //       may give issues when fetching new entities in different sessions (right after each other)
                businessEntity.Fetch(string.Empty, businessObjects, null, false, false);

                // issue when not happening: new guid in next statement, but no coupling to DataObject, so upon saving a
                // (new) business entity, its id will be determined to be another new guid, which may differ from the original
                // (new) guid that was set and passed... next property must be set after fetching, because fetching set
                // editmode to fetch, and upon really saving (i.e. insert) a business entity it checks to not be in fetched or
                // edit mode (anymore) to avoid deletion of an 'old' business objet (and subsequently inserting the 'new' one)
                businessEntity.EditMode = EditModes.New;
            }

            // injection properties
            List<BusinessEntityPropertyMapping> businessEntityMappings = businessEntityConfig.PropertyMappings.FindAll(delegate(BusinessEntityPropertyMapping p) { return p.Type == "Injection"; });
            // Mappings typed "Injection" each become a new property appended to Properties before
            // the sort below, so they are ordered like any other property.
            foreach (BusinessEntityPropertyMapping businessEntityInjectionConfig in businessEntityMappings)
            {
                BusinessEntityProperty businessEntityInjectionProperty = new BusinessEntityProperty(businessEntityInjectionConfig);
                businessEntity.Properties.Add(businessEntityInjectionProperty);
            }

            // order properties
            List<BusinessEntityProperty> unorderedProps = businessEntity.Properties.FindAll(delegate(BusinessEntityProperty p)
            {
                // OrdinalPosition 0 means unordered: such properties are placed after every
                // ordered one, keeping their original relative order.
                return p.Mapping.OrdinalPosition == 0;
            });
            List<BusinessEntityProperty> orderedProps = businessEntity.Properties.FindAll(delegate(BusinessEntityProperty p)
            {
                return p.Mapping.OrdinalPosition != 0;
            });
            BusinessEntityProperties sortedProps = new BusinessEntityProperties();

            if (orderedProps.Count > 0)
            {
                // Distinct ascending ordinals drive the sort, and each pass copies every property
                // with that ordinal in list order, so ties keep their existing order and negative
                // ordinals come first. Example: ordinals 3, 0, 1, 3 on A, B, C, D give passes for
                // 1 and 3, producing C, A, D, followed by the unordered B.
                IEnumerable<int> propOrder = (from p in orderedProps select p.Mapping.OrdinalPosition).OrderBy(p => p).Distinct();
                foreach (int ordinalPosition in propOrder)
                {
                    orderedProps.FindAll(delegate(BusinessEntityProperty p) { return p.Mapping.OrdinalPosition == ordinalPosition; }).ForEach(delegate(BusinessEntityProperty p) { sortedProps.Add(p); });
                }
            }

            foreach (var item in unorderedProps)
            {
                sortedProps.Add(item);
            }

            // The Properties collection is replaced by the new sorted one, not reordered in place.
            businessEntity.Properties = sortedProps;

            // system properties
            if (businessEntityConfig.BaseEntityMappings.Find(delegate(BaseEntityConfigurationMapping p) { return p.Behaviour == "Main"; }) != null)
            {
                // Only the system properties of the base entity whose behaviour is "Main" are
                // exposed. If the configuration names a Main mapping but no instantiated base
                // entity reports that behaviour, no system properties are added.
                baseEntity = businessEntity.BaseEntities.Find(delegate(IBaseEntity p) { return p.Behaviour == "Main"; });

                if (baseEntity != null)
                {
                    foreach (BaseEntityProperty baseEntityProperty in baseEntity.SystemProperties)
                    {
                        // Each system property gets a new wrapper whose mapping is built from the
                        // base property's mapping; these go to SystemProperties, not into the
                        // sorted Properties list.
                        BusinessEntityProperty businessEntityProperty = new BusinessEntityProperty();
                        businessEntityProperty.Base = baseEntityProperty;
                        businessEntityProperty.Mapping = new BusinessEntityPropertyMapping(baseEntityProperty.Mapping);

                        businessEntity.SystemProperties.Add(businessEntityProperty);
                    }
                }
            }

            // get orderby property (where mapping.order.orderfield = true)
            List<BusinessEntityProperty> orderBy = businessEntity.Properties.FindAll(delegate(BusinessEntityProperty p) { return p.Mapping.Order.OrderField == true; });
            // Among properties flagged as order fields, exactly one is activated: the first with a
            // direction other than None, else the first flagged. Example: X (None) and Y
            // (Descending) activate Y, while X and Y both None activate X.
            if (orderBy.Count > 0)
            {
                // look for descending, if not found, then pick first entity to be order field
                BusinessEntityProperty orderProperty = orderBy.Find(delegate(BusinessEntityProperty p) { return p.Mapping.Order.OrderDirection != OrderDirectionEnum.None; });
                if (orderProperty == null)
                {
                    orderProperty = orderBy[0];
                }
                orderProperty.RuntimeOrderFieldActive = true;
            }

            // enforcesettings
            businessEntity.EnforceSettings(true, false);

            // EnforceSettings runs last, after properties are sorted and marked. The entity is
            // returned even when errors were recorded on it or on the controller.
            return businessEntity;
        }

        /// <summary>
        /// Explicit implementation for the rules layer. The configuration is cast to
        /// BusinessEntityConfiguration, so any other implementation of the interface throws
        /// InvalidCastException.
        /// </summary>
        Rules.Interfaces.IRuleBusinessEntity IRuleBusinessController.InstantiateBusinessEntity(Rules.Interfaces.IRuleBusinessEntityConfiguration businessEntityConfig, bool addNew)
        {
            return this.InstantiateBusinessEntity((BusinessEntityConfiguration)businessEntityConfig, addNew);
        }

        /// <summary>
        /// Resolves a method reference to an export: the entity is matched by configuration name
        /// against the reference's Origin, the export by its name, and the pair goes to the
        /// overload below.
        /// </summary>
        public ExportMethod InstantiateExportMethod(BusinessControllerExtendedMethodReference reference)
        {
            SilverBusinessEntity silverBusinessEntity = businessEntities.Find(p => p.Configuration.Name == reference.Origin);
            SilverExport silverExportConfiguration = silverBusinessEntity.Configuration.Exports.Find(p => p.name == reference.Name);

            return this.InstantiateExportMethod(silverExportConfiguration, silverBusinessEntity);
        }

        /// <summary>
        /// Each call builds a fresh ExportMethod tied to this controller and the given entity,
        /// carrying the session security properties, settings document, solution name and
        /// application directory. The callers in this class then evaluate its constraints and
        /// visibility.
        /// </summary>
        public ExportMethod InstantiateExportMethod(SilverExport silverExportConfiguration, SilverBusinessEntity silverBusinessEntity)
        {
            ExportMethod exportMethod = new ExportMethod(silverExportConfiguration);

            exportMethod.SilverBusinessController = this;
            exportMethod.SilverBusinessEntity = silverBusinessEntity;

            exportMethod.ApplicationDirectory = solutionConfiguration.ApplicationDirectory;
            exportMethod.SessionSecurityProperties = this.sessionSecurityProperties;
            exportMethod.SettingsDocument = settingsDocument;
            exportMethod.SolutionName = solutionConfiguration.Name;

            return exportMethod;
        }

        /// <summary>
        /// pageSize is stored in retrievePer, so it stays on the controller after the call, and is
        /// passed to GetEntities together with 0.
        /// </summary>
        public SilverBusinessEntityList GetMainEntitiesList(SilverBusinessEntity searchEntity, int pageSize)
        {
            SilverBusinessEntityList result;

            retrievePer = pageSize;

            result = new SilverBusinessEntityList();
            result.Configuration = Configuration.MainListConfiguration;
            result.EntityConfiguration = searchEntity.Configuration;

            // The list's base takes its entity configuration and security properties from the
            // search entity but its list configuration from this controller's main list
            // configuration. It also gets the same shared caches and services that
            // InstantiateBusinessEntity gives each entity.
            result.Base = new BusinessEntityList(searchEntity.Configuration.Base);
            result.Base.SecurityProperties = searchEntity.Data.SessionSecurityProperties;
            result.Base.Configuration = searchEntity.Data.Configuration;

            result.Base.ListConfiguration = Configuration.MainListConfiguration.Base;

            // set BasementCallCache
            result.Base.BasementCallCache = basementCallCache;
            result.Base.DataObjectCacheController = dataObjectCacheController;

            // UserAccessTokenProvider
            result.Base.UserAccessTokenProvider = this.UserAccessTokenProvider;

            result.Base.WebClientExceptionHandler = accessControllerFacade;
            result.Base.UserSessionProxy = this.UserSessionProxy;
            result.Base.ControllerMethods = this;

            // Runs on the search entity before the fetch, so its changes are in place when
            // GetEntities reads the search entity.
            InjectFakeCondition(searchEntity);

            result.GetEntities(searchEntity, BusinessObjects, 0, retrievePer);

            // Errors raised by the list fetch are added to the controller's errors so callers see
            // them in one place; the list's own Errors are not cleared.
            foreach (var item in result.Base.Errors)
            {
                errors.Add(item);
            }

            // Runs after the fetch, on the already filled list.
            ExcelExportPermission(result);

            return result;
        }

        /// <summary>
        /// Returns the distinct Origin names of the references of the first extended method with
        /// this name, in first-seen order. An unknown name gives an empty list. Example: origins A,
        /// B, A give [A, B].
        /// </summary>
        public List<string> GetInvolvedBusinessEntityNames(string extendedMethodName)
        {
            List<string> result = new List<string>();

            foreach (Silver.Configuration.BusinessControllerExtendedMethod method in configuration.ExtendedMethods)
            {
                if (method.Name == extendedMethodName)
                {
                    foreach (BusinessControllerExtendedMethodReference methodReference in method.MethodReferences)
                    {
                        if (!result.Contains(methodReference.Origin))
                        {
                            result.Add(methodReference.Origin);
                        }
                    }

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The result for a matching method is true only when every one of its references names
        /// businessEntityName; the first foreign origin sets false and ends that method's loop. No
        /// method of that name, or one with no references, gives false. Example: origins A, A for
        /// entity A give true, and A, B give false. When several methods share the name, each later
        /// one with references overwrites the result.
        /// </summary>
        public bool ExtendedMethodIsUniqueToBusinessEntity(string extendedMethodName, string businessEntityName)
        {
            bool result = false;

            foreach (Silver.Configuration.BusinessControllerExtendedMethod method in Configuration.ExtendedMethods)
            {
                if (method.Name == extendedMethodName)
                {
                    foreach (BusinessControllerExtendedMethodReference methodReference in method.MethodReferences)
                    {
                        if (methodReference.Origin == businessEntityName)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Once any reference passes, the result stays true. Every "method" reference counts as
        /// passing; an "export" reference passes when its export exists on the entity and its
        /// constraints evaluate true. Type is compared in lower case, so "Export" also matches, and
        /// an export missing from the entity is skipped rather than failed.
        /// </summary>
        public bool ExtendedMethodEvaluateConstraints(string extendedMethodName, SilverBusinessEntity silverBusinessEntity)
        {
            bool result = false;

            foreach (Silver.Configuration.BusinessControllerExtendedMethod method in Configuration.ExtendedMethods.Where(e => e.Name == extendedMethodName))
            {
                foreach (BusinessControllerExtendedMethodReference reference in method.MethodReferences)
                {
                    if (reference.Type.ToLower() == "export")
                    {
                        SilverExport silverExport = silverBusinessEntity.Configuration.Exports.Find(e => e.name == reference.Name);

                        if (silverExport != null)
                        {
                            ExportMethod exportMethod = this.InstantiateExportMethod(silverExport, silverBusinessEntity);

                            if (exportMethod.EvaluateConstraints())
                            {
                                result = true;
                            }
                        }
                    }
                    else if (reference.Type.ToLower() == "method")
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Refreshes every runtime extended method: flags and errors are reset, security runs
        /// first, and only if it does not fail are the referenced runtime methods and exports
        /// harvested from whichever entity each reference names. ValidationResult true marks a
        /// failed check, and flags are only ever switched on, so one failing reference is enough to
        /// fail or hide the method.
        /// </summary>
        public void PreValidateExtendedMethods()
        {
            // Security expressions are always evaluated against the main entity's data, whichever
            // entities the method's references point to.
            ValueEvaluatorContext context = new ValueEvaluatorContext(MainBusinessEntity.Data);

            foreach (BusinessControllerExtendedMethod method in methods)
            {
                Silver.Configuration.BusinessControllerExtendedMethod configMethod = Configuration.ExtendedMethods.Find(p => p.Name == method.Name);

                method.ValidationResult = false;
                method.GuiButtonStateHide = false;
                method.GuiButtonStateDisabled = false;
                method.Errors.Clear();

                if (method.ValidationResult == false)
                {
                    // A failed security check fails, hides and disables the button at once, which
                    // also skips the reference checks below.
                    if (configMethod.Security != null)
                    {
                        if (EvaluateSecurity(context, configMethod.Security) == false)
                        {
                            method.ValidationResult = true;
                            method.GuiButtonStateHide = true;
                            method.GuiButtonStateDisabled = true;
                            method.Errors.Add(new Error(string.Format(GetTranslation("Secuity check failed for method {0}"), configMethod.Name)));
                        }
                    }
                }

                if (method.ValidationResult == false)
                {
                    foreach (BusinessControllerExtendedMethodReference reference in configMethod.MethodReferences)
                    {
                        // The runtime method is looked up on the entity whose Name equals the
                        // reference's Origin. Its errors and flags are merged into the extended
                        // method, not copied over, so earlier references' results survive.
                        if (reference.Type.ToLower() == "method")
                        {
                            // pre validate each method seperatly (harvest results)
                            BusinessEntityRuntimeMethod runtimeMethod = BusinessEntities.Find(p => p.Name == reference.Origin).Data.Methods.Find(o => o.Name == reference.Name);

                            // copy method errors
                            foreach (Error error in runtimeMethod.Errors)
                            {
                                method.Errors.Add(error);
                            }

                            // copy method values
                            if (runtimeMethod.PreValidationResult == true)
                                method.ValidationResult = true;

                            if (runtimeMethod.GuiButtonStateHide == true)
                                method.GuiButtonStateHide = true;

                            if (runtimeMethod.GuiButtonStateDisabled == true)
                                method.GuiButtonStateDisabled = true;
                        }

                        // Export references build a fresh ExportMethod on each pass. A failed
                        // constraint fails the method and a false visibility hides it, but neither
                        // disables it.
                        if (reference.Type.ToLower() == "export")
                        {
                            ExportMethod exportMethod = this.InstantiateExportMethod(reference);

                            bool isConstraintOk = exportMethod.EvaluateConstraints();
                            bool isButtonVisible = exportMethod.EvaluateVisible();

                            // copy method errors
                            foreach (Error error in exportMethod.Errors)
                            {
                                method.Errors.Add(error);
                            }

                            if (isConstraintOk == false)
                                method.ValidationResult = true;

                            if (isButtonVisible == false)
                                method.GuiButtonStateHide = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same checks as PreValidateExtendedMethods, but for one method and one entity, with a
        /// single verdict. The result is false when no runtime method has this name; otherwise it
        /// is true only when no check failed and the button is neither hidden nor disabled.
        /// </summary>
        public bool PreValidateExtendedMethod(SilverBusinessEntity silverBusinessEntity, string extendedMethod)
        {
            ValueEvaluatorContext context = new ValueEvaluatorContext(MainBusinessEntity.Data);

            bool preValidationIsSuccess = false;

            BusinessControllerExtendedMethod method = methods.Find(p => p.Name == extendedMethod);

            if (method != null)
            {
                Silver.Configuration.BusinessControllerExtendedMethod configMethod = Configuration.ExtendedMethods.Find(p => p.Name == method.Name);

                method.ValidationResult = false;
                method.GuiButtonStateHide = false;
                method.GuiButtonStateDisabled = false;
                method.Errors.Clear();

                if (method.ValidationResult == false)
                {
                    if (configMethod.Security != null)
                    {
                        if (EvaluateSecurity(context, configMethod.Security) == false)
                        {
                            method.ValidationResult = true;
                            method.GuiButtonStateHide = true;
                            method.GuiButtonStateDisabled = true;
                            method.Errors.Add(new Error(string.Format(GetTranslation("Secuity check failed for method {0}"), configMethod.Name)));
                        }
                    }
                }

                if (method.ValidationResult == false)
                {
                    foreach (BusinessControllerExtendedMethodReference reference in configMethod.MethodReferences)
                    {
                        if (reference.Type.ToLower() == "method")
                        {
                            // References to other entities do not fail validation here. They hide
                            // and disable the button, and that alone fails the final result below.
                            if (silverBusinessEntity.Name == reference.Origin)
                            {
                                // pre validate each method seperatly (harvest results)
                                BusinessEntityRuntimeMethod runtimeMethod = silverBusinessEntity.Data.Methods.Find(o => o.Name == reference.Name);

                                // copy method errors
                                foreach (Error error in runtimeMethod.Errors)
                                {
                                    method.Errors.Add(error);
                                }

                                // copy method values
                                if (runtimeMethod.PreValidationResult == true)
                                    method.ValidationResult = true;

                                if (runtimeMethod.GuiButtonStateHide == true)
                                    method.GuiButtonStateHide = true;

                                if (runtimeMethod.GuiButtonStateDisabled == true)
                                    method.GuiButtonStateDisabled = true;
                            }
                            else
                            {
                                method.ValidationResult = false;
                                method.GuiButtonStateHide = true;
                                method.GuiButtonStateDisabled = true;
                            }
                        }

                        if (reference.Type.ToLower() == "export")
                        {
                            // An export from another entity only hides the button without
                            // disabling it, which is already enough to fail the final result.
                            if (reference.Origin == silverBusinessEntity.Name)
                            {

                                SilverExport silverExport = silverBusinessEntity.Configuration.Exports.Find(p => p.name == reference.Name);

                                ExportMethod exportMethod = this.InstantiateExportMethod(silverExport, silverBusinessEntity);

                                bool isConstraintOk = exportMethod.EvaluateConstraints();
                                // Example: constraints pass but visibility is false, so
                                // ValidationResult stays false, GuiButtonStateHide becomes true,
                                // and the method fails pre-validation.
                                bool isButtonVisible = exportMethod.EvaluateVisible();

                                // copy method errors
                                foreach (Error error in exportMethod.Errors)
                                {
                                    method.Errors.Add(error);
                                }

                                if (isConstraintOk == false)
                                    method.ValidationResult = true;

                                if (isButtonVisible == false)
                                    method.GuiButtonStateHide = true;
                            }
                            else
                            {
                                method.ValidationResult = false;
                                method.GuiButtonStateHide = true;
                            }
                        }
                    }
                }

                // Success needs a passed validation (a failed export constraint sets
                // ValidationResult) and a button that is neither hidden nor disabled.
                preValidationIsSuccess = (method.ValidationResult == false && method.GuiButtonStateDisabled == false && method.GuiButtonStateHide == false);
            }

            return preValidationIsSuccess;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A null security section gives true; otherwise one of the two basement calls must be
        /// recognised. Method is tried first, and MethodBasementCall only if that returns false,
        /// both with the same Domain and Identifier. On a recognised call with no evaluator errors
        /// the result is the evaluator's value cast to bool; with errors, or with no recognised
        /// call, the result is false and the errors go to this controller's Errors.
        /// </summary>
        private bool EvaluateSecurity(ValueEvaluatorContext context, SecurityConfiguration security)
        {
            bool result = false;

            // evaluate security conditions: either security.Method or security.MethodBasementCall must be set
            if (security != null)
            {
                ValueEvaluator evaluator = new ValueEvaluator(context);
                if ((evaluator.EvaluateBasementCall(security.Method, security.Domain, security.Identifier)) || (evaluator.EvaluateBasementCall(security.MethodBasementCall, security.Domain, security.Identifier)))
                {
                    if (evaluator.Errors.Count == 0)
                        result = (bool)(evaluator.Value);
                    else
                        this.Errors.AddRange(evaluator.Errors);
                }
                else        // no basementcall
                {
                    this.Errors.Add(new Error("SilverBusinessController.EvaluateSecurity: Basementcall expected"));
                    // NOTE: a security check without a call to basement results in bool == false
                }
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Chains the checks an extended method must pass, each running only when all earlier ones
        /// passed, so the first failure decides. The checks are: exactly one involved entity, that
        /// entity loaded on this controller, all references belonging to it, successful
        /// pre-validation, update permission when the configuration requires it, and finally the
        /// constraints. Example: references on entities A and B stop at the first step with false.
        /// </summary>
        private bool ValidateExtendedMethod(string extendedMethodName)
        {
            bool methodIsValidated = true;
            SilverBusinessEntity silverBusinessEntity = null;

            List<string> silverBusinessEntityNames = this.GetInvolvedBusinessEntityNames(extendedMethodName);

            // Zero involved entities (an unknown method name) fails here just like two or more.
            methodIsValidated = silverBusinessEntityNames.Count == 1;

            if (methodIsValidated == true)
            {
                silverBusinessEntity = businessEntities.Find(p => p.Configuration.Name == silverBusinessEntityNames[0]);
                methodIsValidated = silverBusinessEntity != null;
            }

            if (methodIsValidated == true)
            {
                methodIsValidated = this.ExtendedMethodIsUniqueToBusinessEntity(extendedMethodName, silverBusinessEntity.Configuration.Name);
            }

            if (methodIsValidated == true)
            {
                methodIsValidated = this.PreValidateExtendedMethod(silverBusinessEntity, extendedMethodName);
            }

            if (methodIsValidated == true)
            {
                // The runtime extended method is found by its configuration name; update
                // permission is only consulted when that configuration requires it, otherwise this
                // step passes.
                if (this.ExtendedMethods.Find(p => p.Configuration.Name == extendedMethodName).Configuration.UpdatePermissionsRequired == true)
                {
                    methodIsValidated = silverBusinessEntity.Data.UpdatePermission();
                }
            }

            if (methodIsValidated == true)
            {
                methodIsValidated = this.ExtendedMethodEvaluateConstraints(extendedMethodName, silverBusinessEntity);
            }

            return methodIsValidated;
        }

        #endregion
    }

    #endregion
}
