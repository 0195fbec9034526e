/*
 * Counts the records behind an entity's main base entity, checks unique-key fields before a create
 * or update, and wraps an operation in the rules manager's plan, execute and unlock sequence. It
 * also runs server-side validation functions through the basement call cache and turns the
 * controller state into XML documents. Validation failures go into the entity's Errors, while rule
 * failures go into the controller's errors. SerializeMainList writes those controller errors into
 * the response, and Serialize leaves its Errors element empty. Each serializer starts from a fixed
 * XML template and fills it from configuration and loaded data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using HtmlAgilityPack;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Silver.Configuration.ESE;
using Silver.Configuration.OleDB;
using Silver.Core;
using Silver.Models;
using Silver.Rules;
using Silver.Rules.Interfaces;
using Silver.Security;
using Silver.WebServices.Interfaces;

namespace Silver.BusinessControllers
{
    public partial class SilverBusinessController : IRuleBusinessController, IControllerMethods
    {
        #region Public Methods
        /// <summary>
        /// Class Method
        /// </summary>
        bool IRuleBusinessController.Delete(IRuleBusinessEntity businessEntity, bool calledFromRule, string parentRuleLockID)
        {
            // The explicit interface member casts the rule-side entity to IBusinessEntity and
            // forwards the same flags. A rule-triggered delete therefore follows the same path as
            // a direct one.
            return Delete((IBusinessEntity)businessEntity, calledFromRule, parentRuleLockID);
        }

        /// <summary>
        /// Class Method
        /// </summary>
        public Int32 Count(IBusinessEntity businessEntity = null)
        {
            // With no argument, the count is taken for the controller's main business entity.
            if (businessEntity == null)
                businessEntity = this.MainBusinessEntity.Data;

            // The behaviour is lowercased before comparing, so "Main" and "MAIN" also match. Find
            // returns null when no base entity has that behaviour.
            IBaseEntity mainBaseEntity = businessEntity.BaseEntities.Find(x => x.Behaviour.ToLower() == "main");
            
            // The business object is found in two steps: first every object whose configured name
            // matches, then the first of those in the base entity's domain. For example, objects
            // named X exist in domains A and B and the base entity's domain is B: the one in B is
            // chosen.
            var businessObject = businessObjects.FindAll(p => p.Configuration.Name == mainBaseEntity.Configuration.BaseEntity.BusinessObjectName).Find(p => p.Configuration.Domain == mainBaseEntity.Configuration.BaseEntity.Domain);

            // The business object does the counting, given the main base entity as its criteria
            // source.
            return businessObject.Count(mainBaseEntity);
        }

        /// <summary>
        /// Class Method
        /// </summary>
        public Int32 Count(IRuleBusinessEntity businessEntity)
        {
            // Same lookup as the other overload. The rule-side entity must be a concrete
            // BusinessEntity, or the cast throws InvalidCastException.
            IBaseEntity mainBaseEntity = ((BusinessEntities.BusinessEntity)businessEntity).BaseEntities.Find(x => x.Behaviour.ToLower() == "main");

            var businessObject = businessObjects.FindAll(p => p.Configuration.Name == mainBaseEntity.Configuration.BaseEntity.BusinessObjectName).Find(p => p.Configuration.Domain == mainBaseEntity.Configuration.BaseEntity.Domain);

            return businessObject.Count(mainBaseEntity);
        }

        /// <summary>
        /// Class Method
        /// </summary>
        public bool ValidateCreate(IBusinessEntity businessEntity)
        {
            // Create and update pass the same add-new mode and differ only in the method name that
            // reaches the business object's Validate.
            return ValidateEntity(businessEntity, AddNewModes.AddNewBusinessEntityWhenNotExist, "create");
        }

        /// <summary>
        /// Class Method
        /// </summary>
        public bool ValidateUpdate(IBusinessEntity businessEntity)
        {
            // The "update" string is the only difference from ValidateCreate. Base entity
            // selection is identical.
            return ValidateEntity(businessEntity, AddNewModes.AddNewBusinessEntityWhenNotExist, "update");
        }

        /// <summary>
        /// Class Method
        /// </summary>
        private bool ValidateEntity(IBusinessEntity businessEntity, AddNewModes addNewMode, string crudMethod)
        {
            // Starts true and only ever turns false, so one failing base entity fails the whole
            // entity. The loop keeps running to collect every error.
            Boolean valid = true;

            foreach (IBaseEntity be in businessEntity.BaseEntities)
            {
                ISilverBusinessObject sbo;
                BaseEntityProperties beps;

                // A base entity is checked when its mode equals the requested one or is
                // UpdateNoInsert. An UpdateNoInsert base entity is therefore checked for both
                // create and update.
                if (be.Configuration.AddNewMode == addNewMode || be.Configuration.AddNewMode == AddNewModes.UpdateNoInsert)
                {
                   // Base entities without any KeepUnique property are skipped without loading a
                   // business object.
                   if (be.Properties.Exists(p => p.Mapping.KeepUnique))
                    {

                        sbo = this.GetBusinessObject(be.Configuration.BaseEntity.BusinessObjectName, be.Configuration.BaseEntity.Domain);
                        sbo.SecurityProperties = this.sessionSecurityProperties;

                        // A fresh collection holds only the KeepUnique properties, so Validate
                        // receives just the fields that must stay unique.
                        beps = new BaseEntityProperties();
                        foreach (var bep in be.Properties.FindAll(p => p.Mapping.KeepUnique))
                        {
                            beps.Add(bep);
                        }
                        // Validate returns one boolean for the whole set. On false, every
                        // KeepUnique property of this base entity is flagged, not only the one
                        // that clashes.
                        if (!sbo.Validate(be, beps, crudMethod))
                        {
                            foreach (var bep in beps)
                            {
                                // The property is located through the business entity by base
                                // entity name and property name. The message is then set on the
                                // entity-level property the UI reads.
                                BusinessEntityProperty entityProperty = businessEntity.FindBusinessEntityProperty(be.Configuration.BaseEntity.Name, bep.Mapping.BaseEntityPropertyName);
                                entityProperty.ValidationErrorMessage = GetTranslation("Data already exists");
                                // The error text joins the translated message and the property
                                // label, e.g. "Data already exists: Code". This line reads
                                // Label.LabelText, so such properties are expected to carry a
                                // label.
                                businessEntity.Errors.Add(new Error(GetTranslation("Data already exists") + ": " + entityProperty.Mapping.Label.LabelText));
                            }
                            // The method does not return early, so later base entities still get
                            // checked and report their own errors.
                            valid = false;
                        }
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Class Method
        /// </summary>
        protected bool ExecuteRules(IBusinessEntity businessEntity, RuleExecutionContext context, bool calledFromRule, string parentRuleLockID, Func<bool> func)
        {
            String lockId = null;

            // A nested call reuses the parent rule's lock id so it shares the parent's lock. A
            // top-level call asks the rules manager for a new one.
            if (calledFromRule)
                lockId = parentRuleLockID;
            else
                lockId = SilverBusinessRulesManager.Instance.GetLockID();

            try
            {
                RulesExecutionResult result;

                if (calledFromRule)
                {
                    // Inside a rule, the operation runs directly: no planning, no rule execution
                    // and, in the finally block, no unlocking. The parent owns the lock.
                    return func.Invoke();
                }
                else
                {
                    // Planning happens before the operation. A failed plan adds its message to the
                    // controller's errors and returns false without invoking func. The finally
                    // block still releases the locks.
                    RulesExecutionResult resultPlan = SilverBusinessRulesManager.Instance.Plan((BusinessEntities.BusinessEntity)businessEntity, this, lockId, context);
                    if (!resultPlan.IsSuccess)
                    {
                        errors.Add(new Error(resultPlan.Message));
                        return false;
                    }

                    // The rules manager receives func and decides when to invoke it around rule
                    // execution. Only its overall success is reported back.
                    result = SilverBusinessRulesManager.Instance.Execute((BusinessEntities.BusinessEntity)businessEntity, this, func, lockId, context);

                    if (result.IsSuccess)
                        return true;

                    // A failed execution is reported through the controller's error list, not the
                    // business entity's.
                    errors.Add(new Error(result.Message));
                    return false;
                }
            }
            finally
            {
                // Running in finally releases both the base-entity and the business-entity locks
                // for this lock id even when Plan or Execute throws. Only the top-level call
                // releases them.
                if (!calledFromRule)
                {
                    SilverBusinessRulesManager.Instance.UnlockBaseEntity(lockId);
                    SilverBusinessRulesManager.Instance.UnlockBusinessEntity(lockId);
                }
            }
        }

    
        public bool ServerValidateBasementCall(IBusinessEntity businessEntity, string serverValidationFunction, string serverValidationDomain, string serverValidationDomainIdentifier, out Boolean showErrorMessage)
        {
            Boolean valid = true;
            showErrorMessage = false;

            // GetValue receives the function name, settings, session security, entity, domain,
            // identifier and solution name. Its return value is read together with the cache entry
            // whose Query equals the function name.
            var result = this.basementCallCache.GetValue(serverValidationFunction, settingsDocument, this.sessionSecurityProperties, businessEntity, serverValidationDomain, serverValidationDomainIdentifier, businessEntity.Configuration.SolutionName);

            var cacheItem = basementCallCache.Find(p => p.Query == serverValidationFunction);

            // There are three outcomes. If the entry is missing or invalid, the result is false
            // with no message flag. If there are no errors, the boolean result decides, and false
            // sets showErrorMessage. If errors are present, they are copied to the entity and the
            // result is false with no message flag.
            if (cacheItem != null && cacheItem.Valid)
            {
                if (cacheItem.Errors.Count == 0)
                {
                    // The cached value is unboxed as Boolean, so the function must yield a bool
                    // whenever its entry has no errors.
                    if (!(Boolean)result)
                    {
                        valid = false;
                        showErrorMessage = true;
                    }
                }
                else
                {
                    valid = false;
                    foreach (var e in cacheItem.Errors)
                    {
                        // Errors from the cached call are added to the entity. showErrorMessage
                        // stays false because these errors carry their own messages.
                        businessEntity.Errors.Add(e);
                    }
                }
            }
            else
                valid = false;
            return valid;
        }
        bool IRuleBusinessController.ServerValidateBasementCall(IRuleBusinessEntity businessEntity, string serverValidationFunction, string serverValidationDomain, string serverValidationDomainIdentifier, out bool showErrorMessage)
        {
            // Forwards the rule-side call after casting to the concrete BusinessEntity type.
            return ServerValidateBasementCall((BusinessEntity)businessEntity, serverValidationFunction, serverValidationDomain, serverValidationDomainIdentifier, out showErrorMessage);
        }

        /// <summary>
        /// Serializes controller as a generic XML Document.
        /// </summary>
        /// <returns>Xml document.</returns>
        public XmlDocument Serialize()
        {
            XmlDocument xmlDocument = new XmlDocument();
            // The template fixes the skeleton: the root, a Response with a QueryString holding
            // Controller, and an Errors element. This method never adds anything to Errors.
            String templateXml = "<?xml version='1.0' encoding='UTF-8' ?><SilverBusinessController xsi:noNamespaceSchemaLocation='SilverBusinessController.xsd' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><Response><QueryString><Controller /></QueryString><Errors/></Response></SilverBusinessController>";
            xmlDocument.LoadXml(templateXml);

            XmlAttribute xmlAttribute;
            XmlNode nodeController = xmlDocument.DocumentElement.SelectSingleNode("Response/QueryString/Controller");
            
            xmlAttribute = xmlDocument.CreateAttribute("timeStamp");
            // The timestamp is local time to the second with no offset, written on the Response
            // element.
            xmlAttribute.Value = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            xmlDocument.DocumentElement.SelectSingleNode("Response").Attributes.Append(xmlAttribute);


            xmlAttribute = xmlDocument.CreateAttribute("name");
            xmlAttribute.Value = this.Name;
            nodeController.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("uiName");
            xmlAttribute.Value = this.Configuration.UiName;
            nodeController.Attributes.Append(xmlAttribute);

            XmlNode nodeBusinessEntities = xmlDocument.CreateElement("BusinessEntities");
            nodeController.AppendChild(nodeBusinessEntities);

            xmlAttribute = xmlDocument.CreateAttribute("count");
            // The count is taken from the configured entities, while the loop below walks the
            // loaded BusinessEntities.
            xmlAttribute.Value = this.Configuration.Entities.Count.ToString();
            nodeBusinessEntities.Attributes.Append(xmlAttribute);


            foreach (SilverBusinessEntity silverBusinessEntity in this.BusinessEntities)
            {
                XmlNode nodeBusinessEntity = xmlDocument.CreateElement("BusinessEntity");

                xmlAttribute = xmlDocument.CreateAttribute("name");
                xmlAttribute.Value = silverBusinessEntity.Name;
                nodeBusinessEntity.Attributes.Append(xmlAttribute);

                xmlAttribute = xmlDocument.CreateAttribute("uiName");
                xmlAttribute.Value = silverBusinessEntity.Configuration.UiName;
                nodeBusinessEntity.Attributes.Append(xmlAttribute);

                xmlAttribute = xmlDocument.CreateAttribute("id");
                // The key property's string value serves as the entity id.
                xmlAttribute.Value = silverBusinessEntity.Data.KeyProperty.ValueToString;
                nodeBusinessEntity.Attributes.Append(xmlAttribute);

                xmlAttribute = xmlDocument.CreateAttribute("entityIdentifier");
                xmlAttribute.Value = silverBusinessEntity.Data.EntityIdentifier;
                nodeBusinessEntity.Attributes.Append(xmlAttribute);

                xmlAttribute = xmlDocument.CreateAttribute("version");
                xmlAttribute.Value = silverBusinessEntity.Data.Configuration.Version;
                nodeBusinessEntity.Attributes.Append(xmlAttribute);

                XmlNode nodeBusinessEntityProperties = xmlDocument.CreateElement("Properties");
                nodeBusinessEntity.AppendChild(nodeBusinessEntityProperties);

                xmlAttribute = xmlDocument.CreateAttribute("count");
                // The count matches the number of Property children below, since every UI property
                // is written.
                xmlAttribute.Value = silverBusinessEntity.Data.UiProperties.Count.ToString();
                nodeBusinessEntityProperties.Attributes.Append(xmlAttribute);


                foreach (BusinessEntityProperty businessEntityProperty in silverBusinessEntity.Data.UiProperties)
                {
                    XmlNode nodeBusinessEntityProperty = xmlDocument.CreateElement("Property");

                    xmlAttribute = xmlDocument.CreateAttribute("name");
                    xmlAttribute.Value = businessEntityProperty.Name;
                    nodeBusinessEntityProperty.Attributes.Append(xmlAttribute);

                    xmlAttribute = xmlDocument.CreateAttribute("value");
                    // Values are encoded according to the mapping's data type, whereas linked-list
                    // item values below use the plain ValueToString.
                    xmlAttribute.Value = Silver.Core.Utils.XmlEncode(businessEntityProperty.Value, businessEntityProperty.Mapping.DataType);
                    nodeBusinessEntityProperty.Attributes.Append(xmlAttribute);

                    // The labelText attribute is left out when the mapping has no label, but is
                    // written even if the label's text is empty.
                    if (businessEntityProperty.Mapping.Label != null)
                    {
                        xmlAttribute = xmlDocument.CreateAttribute("labelText");
                        xmlAttribute.Value = businessEntityProperty.Mapping.Label.LabelText;
                        nodeBusinessEntityProperty.Attributes.Append(xmlAttribute);
                    }

                    if (businessEntityProperty.LookUpValue != null)
                    {
                        // lookUpValue is written only when its string form is non-empty.
                        if (businessEntityProperty.LookUpValue.ToString().Length > 0)
                        {
                            xmlAttribute = xmlDocument.CreateAttribute("lookUpValue");
                            xmlAttribute.Value = businessEntityProperty.LookUpValue.ToString();
                            nodeBusinessEntityProperty.Attributes.Append(xmlAttribute);
                        }
                    }
                    nodeBusinessEntityProperties.AppendChild(nodeBusinessEntityProperty);
                }

                XmlNode nodeLinkedLists = xmlDocument.CreateElement("LinkedLists");
                nodeBusinessEntity.AppendChild(nodeLinkedLists);

                foreach (SilverBusinessEntityList silverBusinessEntityList in silverBusinessEntity.LinkedLists)
                {
                    XmlNode nodeLinkedList = xmlDocument.CreateElement("List");

                    xmlAttribute = xmlDocument.CreateAttribute("name");
                    xmlAttribute.Value = silverBusinessEntityList.Configuration.Name;
                    nodeLinkedList.Attributes.Append(xmlAttribute);

                    // uiName is written only when the list has a non-empty UI name.
                    if (silverBusinessEntityList.Configuration.UiName.Length > 0)
                    {

                        xmlAttribute = xmlDocument.CreateAttribute("uiName");
                        xmlAttribute.Value = silverBusinessEntityList.Configuration.UiName;
                        nodeLinkedList.Attributes.Append(xmlAttribute);
                    }

                    xmlAttribute = xmlDocument.CreateAttribute("itemCount");
                    xmlAttribute.Value = silverBusinessEntityList.Count.ToString();
                    nodeLinkedList.Attributes.Append(xmlAttribute);

                    xmlAttribute = xmlDocument.CreateAttribute("pageSize");
                    // Page size comes from the controller's retrievePer value. The next three
                    // attributes are fixed literals, so every linked list reports page 1 with zero
                    // page and select counts.
                    xmlAttribute.Value = this.retrievePer.ToString();
                    nodeLinkedList.Attributes.Append(xmlAttribute);

                    xmlAttribute = xmlDocument.CreateAttribute("pageIndex");
                    xmlAttribute.Value = "1";
                    nodeLinkedList.Attributes.Append(xmlAttribute);

                    xmlAttribute = xmlDocument.CreateAttribute("pageCount");
                    xmlAttribute.Value = "0";
                    nodeLinkedList.Attributes.Append(xmlAttribute);

                    xmlAttribute = xmlDocument.CreateAttribute("selectCount");
                    xmlAttribute.Value = "0";
                    nodeLinkedList.Attributes.Append(xmlAttribute);

                    // An empty list gets no Columns or Items element, only its attributes.
                    if (silverBusinessEntityList.Count > 0)
                    {

                        // This mapping set decides which list properties are exposed, both for
                        // columns and for item values.
                        BusinessEntityPropertyMappings serviceProperties = ShowInServicePropertyMappings(silverBusinessEntityList);

                        XmlNode nodeColumns = xmlDocument.CreateElement("Columns");

                        // Columns come from the first row only, so every row is expected to share
                        // that row's property layout.
                        foreach (BusinessEntityProperty businessEntityProperty in silverBusinessEntityList.BusinessEntityPropertiesList[0])
                        {
                            BusinessEntityPropertyMapping businessEntityPropertyMapping = businessEntityProperty.Mapping;

                            if (businessEntityPropertyMapping.List != null)
                            {
                                // Both the property name and the base entity name must match. The
                                // same property name under two base entities counts as two
                                // separate properties.
                                if (serviceProperties.Find(p => p.PropertyName == businessEntityPropertyMapping.PropertyName && p.Base.BaseEntityName == businessEntityPropertyMapping.Base.BaseEntityName) != null)
                                {
                                    XmlNode nodeColumn = xmlDocument.CreateElement("Column");
                                    nodeColumns.AppendChild(nodeColumn);

                                    xmlAttribute = xmlDocument.CreateAttribute("name");
                                    xmlAttribute.Value = businessEntityPropertyMapping.PropertyName;
                                    nodeColumn.Attributes.Append(xmlAttribute);

                                    if (businessEntityPropertyMapping.Label != null)
                                    {
                                        if (businessEntityPropertyMapping.Label.LabelText.Length > 0)
                                        {
                                            xmlAttribute = xmlDocument.CreateAttribute("labelText");
                                            xmlAttribute.Value = businessEntityPropertyMapping.Label.LabelText;
                                            nodeColumn.Attributes.Append(xmlAttribute);
                                        }
                                    }
                                }
                            }
                        }
                        nodeLinkedList.AppendChild(nodeColumns);

                        XmlNode nodeItems = xmlDocument.CreateElement("Items");

                        // The item names come from the list's own entity configuration. When that
                        // is null, they come from the base's entity configuration.
                        if (silverBusinessEntityList.Configuration.EntityConfiguration != null)
                        {
                            xmlAttribute = xmlDocument.CreateAttribute("itemName");
                            xmlAttribute.Value = silverBusinessEntityList.Configuration.EntityConfiguration.Name;
                            nodeItems.Attributes.Append(xmlAttribute);

                            xmlAttribute = xmlDocument.CreateAttribute("itemUiName");
                            xmlAttribute.Value = silverBusinessEntityList.Configuration.EntityConfiguration.UiName;
                            nodeItems.Attributes.Append(xmlAttribute);
                        }
                        else
                        {
                            xmlAttribute = xmlDocument.CreateAttribute("itemName");
                            xmlAttribute.Value =
                                silverBusinessEntityList.Configuration.Base.EntityConfiguration.Name;
                            nodeItems.Attributes.Append(xmlAttribute);

                            xmlAttribute = xmlDocument.CreateAttribute("itemUiName");
                            xmlAttribute.Value =
                                silverBusinessEntityList.Configuration.Base.EntityConfiguration.UiName;
                            nodeItems.Attributes.Append(xmlAttribute);
                        }

                        nodeLinkedList.AppendChild(nodeItems);
                        // When there are no rows, the Items element stays empty but is still
                        // present.
                        if (silverBusinessEntityList.BusinessEntityPropertiesList != null)
                        {

                            foreach (BusinessEntityProperties businessEntityPropertyCollection in silverBusinessEntityList.BusinessEntityPropertiesList)
                            {
                                XmlNode nodeItem = xmlDocument.CreateElement("Item");
                                nodeItems.AppendChild(nodeItem);

                                xmlAttribute = xmlDocument.CreateAttribute("id");
                                // Each row's key value becomes the item id, mirroring the id
                                // attribute on the entity above.
                                xmlAttribute.Value = businessEntityPropertyCollection.KeyProperty.ValueToString;
                                nodeItem.Attributes.Append(xmlAttribute);

                                xmlAttribute = xmlDocument.CreateAttribute("entityIdentifier");
                                xmlAttribute.Value = businessEntityPropertyCollection.EntityIdentifier;
                                nodeItem.Attributes.Append(xmlAttribute);

                                XmlNode nodeProperties = xmlDocument.CreateElement("Properties");
                                nodeItem.AppendChild(nodeProperties);

                                // Item properties carry no name. They are matched to columns by
                                // position, filtered as the columns are.
                                foreach (BusinessEntityProperty businessEntityProperty in businessEntityPropertyCollection)
                                {
                                    // This is the same two-step filter as the columns: a List
                                    // mapping and a match in serviceProperties. It keeps each
                                    // value in the same position as its column.
                                    if (businessEntityProperty.Mapping.List != null)
                                    {
                                        if (serviceProperties.Find(p => p.PropertyName == businessEntityProperty.Mapping.PropertyName && p.Base.BaseEntityName == businessEntityProperty.Mapping.Base.BaseEntityName) != null)
                                        {
                                            XmlNode nodeProperty = xmlDocument.CreateElement("Property");

                                            xmlAttribute = xmlDocument.CreateAttribute("value");
                                            xmlAttribute.Value = businessEntityProperty.ValueToString;
                                            nodeProperty.Attributes.Append(xmlAttribute);

                                            nodeProperties.AppendChild(nodeProperty);

                                            if (businessEntityProperty.LookUpValue != null)
                                            {
                                                if (businessEntityProperty.LookUpValue.ToString().Length > 0)
                                                {
                                                    xmlAttribute = xmlDocument.CreateAttribute("lookUpValue");
                                                    xmlAttribute.Value = businessEntityProperty.LookUpValue.ToString();
                                                    nodeProperty.Attributes.Append(xmlAttribute);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    nodeLinkedLists.AppendChild(nodeLinkedList);
                }
                nodeBusinessEntities.AppendChild(nodeBusinessEntity);
            }

            return xmlDocument;
        }

        /// <summary>
        /// Serializes controller as a generic XML Document.
        /// </summary>
        /// <returns>Xml document.</returns>
        public XmlDocument SerializeMainList()
        {
            // The defaults are the exposed properties only and plain string values.
            return SerializeMainList(false, false);
        }

        /// <summary>
        /// Serializes controller as a generic XML Document.
        /// </summary>
        /// <returns>Xml document.</returns>
        public XmlDocument SerializeMainList(Boolean allProperties, Boolean useXmlEncoding)
        {
            XmlDocument xmlDocument = new XmlDocument();
            String templateXml = "<?xml version='1.0' encoding='UTF-8' ?><SilverBusinessController xsi:noNamespaceSchemaLocation='SilverBusinessController.xsd' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><Response><QueryString><Controller /></QueryString><Errors/></Response></SilverBusinessController>";
            xmlDocument.LoadXml(templateXml);

            XmlNode nodeController = null;

            XmlAttribute xmlAttribute = null;

            xmlAttribute = xmlDocument.CreateAttribute("timeStamp");
            xmlAttribute.Value = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            xmlDocument.DocumentElement.SelectSingleNode("Response").Attributes.Append(xmlAttribute);

            // The Errors node is captured now and filled with the controller's errors at the end.
            XmlNode nodeErrors = xmlDocument.DocumentElement.SelectSingleNode("Response/Errors");

            xmlAttribute = xmlDocument.CreateAttribute("name");
            xmlAttribute.Value = this.Name;
            nodeController = xmlDocument.DocumentElement.SelectSingleNode("Response/QueryString/Controller");
            nodeController.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("uiName");
            xmlAttribute.Value = this.Configuration.UiName;
            nodeController.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("description");
            xmlAttribute.Value = this.Configuration.Description;
            nodeController.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("isPublic");
            xmlAttribute.Value = this.Configuration.IsPublic ? "true" : "false";
            nodeController.Attributes.Append(xmlAttribute);

            XmlNode nodeMainList = xmlDocument.CreateElement("MainList");
            nodeController.AppendChild(nodeMainList);

            xmlAttribute = xmlDocument.CreateAttribute("name");
            xmlAttribute.Value = this.Configuration.MainListConfiguration.Name;
            nodeMainList.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("uiName");
            xmlAttribute.Value = this.Configuration.MainListConfiguration.UiName;
            nodeMainList.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("itemCount");
            // The item count comes from the MainList property, while the paging attributes below
            // come from the mainList field's Base.
            xmlAttribute.Value = this.MainList.Count.ToString();
            nodeMainList.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("pageSize");
            // Unlike linked lists in Serialize, the main list reports its real page size, index,
            // page count and select count.
            xmlAttribute.Value = mainList.Base.PageSize.ToString();
            nodeMainList.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("pageIndex");
            xmlAttribute.Value = mainList.Base.PageIndex.ToString();
            nodeMainList.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("pageCount");
            xmlAttribute.Value = mainList.Base.PageCount.ToString();
            nodeMainList.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("selectCount");
            xmlAttribute.Value = mainList.Base.SelectCount.ToString();
            nodeMainList.Attributes.Append(xmlAttribute);

            XmlNode nodeColumns = xmlDocument.CreateElement("Columns");
            nodeMainList.AppendChild(nodeColumns);

            List<BusinessEntityProperty> bepList;

            // With allProperties, every property of the main entity becomes a column. Otherwise
            // only the exposed properties do. The item loop below applies the same choice, so
            // values line up with columns.
            if (allProperties)
                bepList = this.MainBusinessEntity.Data.Properties;
            else
                bepList = ShowInServiceProperties(this.MainBusinessEntity);

            foreach (BusinessEntityProperty bep in bepList)
            {
                XmlNode nodeColumn = xmlDocument.CreateElement("Column");

                xmlAttribute = xmlDocument.CreateAttribute("name");
                xmlAttribute.Value = bep.Name;
                nodeColumn.Attributes.Append(xmlAttribute);

                if (bep.Mapping.Label != null)
                {
                    xmlAttribute = xmlDocument.CreateAttribute("labelText");
                    xmlAttribute.Value = bep.Mapping.Label.LabelText;
                    nodeColumn.Attributes.Append(xmlAttribute);
                }
                nodeColumns.AppendChild(nodeColumn);
            }

            XmlNode nodeItems = xmlDocument.CreateElement("Items");
            xmlAttribute = xmlDocument.CreateAttribute("itemName");
            // The item names come from the main list's entity configuration, with no fallback as
            // in Serialize.
            xmlAttribute.Value = this.mainList.Configuration.EntityConfiguration.Name;
            nodeItems.Attributes.Append(xmlAttribute);

            xmlAttribute = xmlDocument.CreateAttribute("itemUiName");
            xmlAttribute.Value = this.mainList.Configuration.EntityConfiguration.UiName;
            nodeItems.Attributes.Append(xmlAttribute);

            // When the property list is null, no Items element is appended at all, so the main
            // list then has only Columns.
            if (this.mainList.BusinessEntityPropertiesList != null)
            {
                foreach (SilverBusinessEntity businessEntity in this.mainList)
                {
                    XmlNode nodeItem = xmlDocument.CreateElement("Item");
                    nodeItems.AppendChild(nodeItem);

                    xmlAttribute = xmlDocument.CreateAttribute("id");
                    xmlAttribute.Value = businessEntity.Data.KeyProperty.ValueToString;
                    nodeItem.Attributes.Append(xmlAttribute);

                    xmlAttribute = xmlDocument.CreateAttribute("entityIdentifier");
                    xmlAttribute.Value = businessEntity.Data.EntityIdentifier;
                    nodeItem.Attributes.Append(xmlAttribute);

                    XmlNode nodeProperties = xmlDocument.CreateElement("Properties");
                    nodeItem.AppendChild(nodeProperties);

                    // The choice is made again for each item, using that item's own properties.
                    if (allProperties)
                        bepList = businessEntity.Data.Properties;
                    else
                        bepList = ShowInServiceProperties(businessEntity);

                    foreach (BusinessEntityProperty businessEntityProperty in bepList)
                    {

                        XmlNode nodeProperty = xmlDocument.CreateElement("Property");

                        xmlAttribute = xmlDocument.CreateAttribute("value");
                        // With useXmlEncoding, the value is encoded by data type as in Serialize.
                        // Otherwise the plain string form is written.
                        if (useXmlEncoding)
                        {
                            xmlAttribute.Value = Silver.Core.Utils.XmlEncode(businessEntityProperty.Value, businessEntityProperty.Mapping.DataType);
                        }
                        else
                        {
                            xmlAttribute.Value = businessEntityProperty.ValueToString;
                        }
                        nodeProperty.Attributes.Append(xmlAttribute);

                        // Here lookUpValue is written whenever it is non-null, even when its
                        // string is empty, unlike in Serialize.
                        if (businessEntityProperty.LookUpValue != null)
                        {
                            xmlAttribute = xmlDocument.CreateAttribute("lookUpValue");
                            xmlAttribute.Value = businessEntityProperty.LookUpValue.ToString();
                            nodeProperty.Attributes.Append(xmlAttribute);
                        }
                        nodeProperties.AppendChild(nodeProperty);
                    }
                }
                nodeMainList.AppendChild(nodeItems);
            }

            // Each controller error becomes an Error element whose text is the error message.
            foreach (var error in Errors)
            {
                var nodeError = xmlDocument.CreateElement("Error");
                nodeError.InnerText = error.Message;
                nodeErrors.AppendChild(nodeError);
            }

            return xmlDocument;

        }

        /// <summary>
        /// Serializes controller as a generic XML Document for dataSourceUsage in JavaScript.
        /// </summary>
        /// <returns>Xml document.</returns>
        public XmlDocument SerializeDataSource()
        {
            XmlDocument xmlDocument = new XmlDocument();
            String templateXml = "<?xml version='1.0' encoding='UTF-8' ?><SilverBusinessController />";
            xmlDocument.LoadXml(templateXml);

            // The whole controller is written beneath the bare root under the name "Config".
            SerializeToXmlNode(this, "Config", xmlDocument.DocumentElement);

            return xmlDocument;
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets a signature collision value.
        /// </summary>
        [XmlAttribute(AttributeName = "signatureCollision")]
        public bool SignatureCollision
        {
            get
            {
                // The value is a constant, so the serialized signatureCollision attribute always
                // reads false.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        [XmlAttribute(AttributeName = "name", DataType = "string")]
        public String Name
        {
            get
            {
                // Backed by the name field, which the XmlAttribute mapping exposes as the "name"
                // attribute when serialized.
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
        #endregion
    }
}
