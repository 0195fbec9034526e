/*
 * Runs a named extended method of the controller by working through its configured references in
 * order: a "method" reference runs a business entity method and saves that entity, and an "export"
 * reference builds an XML export and runs it when its constraints allow. Each outcome is added to
 * triggerNotifications or triggerErrors. An export pulls its data through
 * xmlExport_OnGetDataSource, which hands repeaters the controller's entity or one of its linked
 * lists. After a successful run, ConstructMethodNavigateUrls rebuilds the success and failure URLs
 * of the extended methods from entity property values, resolving parameter placeholders through
 * ParseValueFromParameters.
 */
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;
using Silver.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Silver.BusinessControllers
{
    public partial class SilverBusinessController : Rules.Interfaces.IRuleBusinessController, BusinessEntities.IControllerMethods
    {
        /// <summary>
        /// Executes a BusinessControllers's extended method [based on its name] while providing the input for Business Entity level parameters.
        /// </summary>
        /// <param name="extendedMethodName">The name of the extended method to execute.</param>
        /// <param name="sbe">The business entity that holds all the values required in the BusinessEntityMethodReferences.</param>
        /// <returns>Boolean</returns>
        public bool ExecuteExtendedMethod(string extendedMethodName, bool calledFromTrigger, SilverBusinessEntity sbe = null)
        {
            // retVal accumulates across every reference and every matching method, so one failure
            // makes the whole call return false.
            var retVal = true;
            // found only records whether any configured extended method carries the requested
            // name; it decides between rebuilding URLs and reporting "not found".
            var found = false;
            // Every configured method with a matching name is processed in turn, so duplicate
            // names run more than once until one of them fails.
            foreach (BusinessControllerExtendedMethod bceMethod in ExtendedMethods)
            {
                if (bceMethod.Name == extendedMethodName)
                {
                    found = true;

                    //First validate methods, before actually (conditionally) calling them/exporting.
                    if (ValidateExtendedMethod(extendedMethodName))
                    {
                        // References run in configuration order, and a failing reference does not
                        // stop the ones after it.
                        foreach (Silver.Configuration.BusinessControllerExtendedMethodReference reference in bceMethod.Configuration.MethodReferences)
                        {
                            //if reference is an Entity Method..
                            if (reference.Type.ToLower() == "method")
                            {
                                //Find the correct entity
                                Silver.BusinessEntities.IBusinessEntity businessEntity = null;
                                // Without a supplied entity, each reference's Origin selects the
                                // entity from the controller's list; with one supplied, Origin is
                                // ignored and every method reference runs on that entity.
                                if (sbe == null)
                                {
                                    businessEntity = BusinessEntities.Find(p => p.Configuration.Name == reference.Origin).Data;
                                }
                                else
                                {
                                    businessEntity = sbe.Data;
                                }
                                // The method is found by the reference's Name but executed by its
                                // configuration name.
                                var method = businessEntity.Methods.Find(o => o.Name == reference.Name);

                                businessEntity.ExecuteMethod(method.Configuration.Name);

                                // The entity is saved after each method, with the second argument
                                // set to the negation of calledFromTrigger, before the next
                                // reference runs.
                                if (Update(businessEntity, !calledFromTrigger, true))
                                {
                                    triggerNotifications.Add(new Silver.Core.Error(GetTranslation("Method") + " " + method.Name + " " + GetTranslation("succeeded")));
                                }
                                else
                                {
                                    // Only retVal is cleared, so the remaining references of this
                                    // extended method still run before the early return below.
                                    retVal = false;
                                    triggerErrors.Add(new Silver.Core.Error(GetTranslation("Method") + " " + method.Name + " " + GetTranslation("failed")));
                                }
                            }

                            //if the entity method reference is an export..
                            if (reference.Type.ToLower() == "export")
                            {
                                // Export references are handled separately from method references,
                                // and a reference of any other type is skipped without an error.
                                var exportMethod = InstantiateExportMethod(reference);

                                //Evaluate constraints (should we run?)
                                if (exportMethod.EvaluateConstraints())
                                {
                                    // The XML is built only when the constraints pass; when they
                                    // fail nothing is exported and retVal is left as it was.
                                    var xmlExport = PrepareXmlExport(exportMethod);

                                    if (!exportMethod.Export(xmlExport))
                                    {
                                        // Export errors are copied into this.Errors rather than
                                        // triggerErrors, which only gets the short "failed"
                                        // message below.
                                        foreach (Silver.Core.Error error in exportMethod.Errors) this.Errors.Add(error);
                                        retVal = false;
                                    }
                                }

                                // This tests the accumulated retVal, so once an earlier reference
                                // has failed, every later export is reported as failed, even one
                                // that succeeded or was skipped by its constraints.
                                if (retVal)
                                {
                                    triggerNotifications.Add(new Silver.Core.Error(GetTranslation("Export") + " " + exportMethod.Configuration.name + " " + GetTranslation("succeeded")));
                                }
                                else
                                {
                                    triggerErrors.Add(new Silver.Core.Error(GetTranslation("Export") + " " + exportMethod.Configuration.name + " " + GetTranslation("failed")));
                                }
                            }
                        }
                    }
                    else
                    {
                        // A name that matches but fails validation adds an error and ends the call
                        // before any URL is rebuilt.
                        errors.Add(new Silver.Core.Error("ExtendedMethod [" + extendedMethodName + "] can not be executed"));
                        retVal = false;
                    }
                    // Returning here skips both the URL rebuild and any later method with the same
                    // name.
                    if (!retVal)
                    {
                        return retVal;
                    }
                }
            }
            // The URLs are rebuilt for every configured extended method, not only the one just
            // executed, using the values of the supplied entity, or of the main one when none is.
            if (found)
            {
                ConstructMethodNavigateUrls((sbe ?? MainBusinessEntity).Data);
            }
            else
            {
                // Reached only when no extended method name matched, so nothing was executed.
                errors.Add(new Silver.Core.Error("ExtendedMethod [" + extendedMethodName + "] not found in BusinessController [" + Configuration.Name + "]"));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Uses the configuration name of the export's own entity as the initial data source, which
        /// xmlExport_OnGetDataSource later compares repeater names against.
        /// </summary>
        private Silver.BusinessEntities.XmlExport PrepareXmlExport(ExportMethod exportMethod)
        {
            return PrepareXmlExport(exportMethod.Configuration, exportMethod.SilverBusinessEntity.Configuration.Name);
        }
        private Silver.BusinessEntities.XmlExport PrepareXmlExport(Silver.Configuration.SilverExport silverExportConfig, string silverBusinessEntityName)
        {
            // A fresh XmlExport is built for each export, so the handler below is attached once
            // per instance.
            Silver.BusinessEntities.XmlExport xmlExport = new BusinessEntities.XmlExport(silverExportConfig);
            xmlExport.SettingsDocument = settingsDocument;
            xmlExport.SessionSecurityProperties = sessionSecurityProperties;
            xmlExport.InitialDataSourceType = "SilverBusinessEntity";
            xmlExport.InitialDataSourceName = silverBusinessEntityName;
            // The handler lets the export ask this controller for each repeater's data while it
            // builds the XML.
            xmlExport.OnGetDataSource += new SilverRepeaterEventHandler(xmlExport_OnGetDataSource);
            return xmlExport;
        }

        /// <summary>
        /// Handles the OnGetDataSource of an XmlExport.
        /// </summary>
        internal void xmlExport_OnGetDataSource(object sender, BusinessEntities.SilverRepeaterEventArgs e)
        {
            // The cast relies on the handler being attached only to XmlExport instances, as
            // PrepareXmlExport does.
            var xmlExport = (Silver.BusinessEntities.XmlExport)sender;

            switch (e.SilverRepeater.DataSourceType)
            {
                //This is only true when this repeater's DataSourceName matches the initialDataSourceName as defined in the XmlExport
                case "SilverBusinessEntity":
                    {
                        // Entity repeaters whose name differs from the initial data source get no
                        // data source from this handler.
                        if (e.SilverRepeater.DataSourceName == xmlExport.InitialDataSourceName)
                        {
                            // The data source is a one-element list wrapping the entity's data, so
                            // the repeater produces exactly one item.
                            SilverBusinessEntity businessEntity = businessEntities.Find(p => p.Configuration.Name == e.SilverRepeater.DataSourceName);
                            if (businessEntity != null)
                            {
                                List<IBusinessEntity> businessEntityList = new List<IBusinessEntity>();
                                businessEntityList.Add(businessEntity.Data);
                                e.SilverRepeater.DataSource = businessEntityList;
                            }
                            else
                            {
                                errors.Add(new Silver.Core.Error("xmlExport_OnGetDataSource: Initial DataSource mismatches the xmlExport origin"));
                            }
                        }
                    }
                    break;
                case "LinkedList":
                    // A linked list is resolved against the enclosing repeater on top of the
                    // stack; when the stack is empty or that repeater is not an entity, the data
                    // source is left unset without an error.
                    if ((xmlExport.SilverRepeaterStack.Count > 0) && (xmlExport.SilverRepeaterStack.Peek().DataSourceType == "SilverBusinessEntity"))
                    {
                        var sbe = businessEntities.Find(p => p.Configuration.Name == xmlExport.SilverRepeaterStack.Peek().DataSourceName);
                        if (sbe != null)
                        {
                            var linkedList = sbe.LinkedLists.Find(p => p.Configuration.Name == e.SilverRepeater.DataSourceName);
                            if (linkedList != null)
                            {
                                //make sure that the linked list is loaded
                                this.DataBindLinkedList(sbe.Data.KeyProperty.ValueToString, sbe.Configuration.Name, linkedList.Index, 1000);

                                // After binding, each linked entity's Data is copied into a new
                                // list for the repeater, keeping the linked list's order.
                                List<Silver.BusinessEntities.IBusinessEntity> newDataSource = new List<BusinessEntities.IBusinessEntity>();
                                foreach (SilverBusinessEntity entity in linkedList)
                                {
                                    newDataSource.Add(entity.Data);
                                }
                                e.SilverRepeater.DataSource = newDataSource;
                            }
                            else
                            {
                                errors.Add(new Silver.Core.Error(string.Format("xmlExport_OnGetDataSource: LinkedList '{0}' not found", e.SilverRepeater.DataSourceName)));
                            }
                        }
                    }
                    // Data source types other than these two are ignored here.
                    break;
            }
        }


        /// <summary>
        /// When extended methods have been executed they might require to navigate to an external URL. 
        /// The UrlConstruction configuration shows how this external URL is constructed, combining multiple entities and parameter.
        /// This method executes that construction.
        /// </summary>
        public void ConstructMethodNavigateUrls(Silver.BusinessEntities.IBusinessEntity businessEntity)
        {
            // Every extended method gets its URLs rebuilt from the same entity, whichever method
            // was just executed.
            foreach (BusinessControllerExtendedMethod bceMethod in ExtendedMethods)
            {
                // url is reset for each method; a method without a SuccessUrl configuration keeps
                // its previous SuccessUrl value.
                var url = "";
                if (bceMethod.Configuration.SuccessUrl != null)
                {
                    url = bceMethod.Configuration.SuccessUrl.BasePath;
                    {
                        foreach (Configuration.UrlConstructionParameter p in bceMethod.Configuration.SuccessUrl.Parameters)
                        {
                            // The first parameter gets "?" and later ones "&", detected by url
                            // still being equal to the base path. Example: base "/done" with
                            // id=BusinessEntity:Order.Id (value 42) and mode=edit gives
                            // "/done?id=42&mode=edit".
                            if (url == bceMethod.Configuration.SuccessUrl.BasePath)
                            {
                                url = url + "?" + p.Name + "=";
                            }
                            else
                            {
                                url = url + "&" + p.Name + "=";
                            }
                            // Success URL values go through the full parser, so "$" templates and
                            // nested references are resolved here.
                            url = url + ParseValueFromParameters(p.Value, businessEntity);
                        }
                    }
                    bceMethod.SuccessUrl = url;
                }
                if (bceMethod.Configuration.FailureUrl != null)
                {
                    // Failure URL values are resolved inline instead, supporting only a direct
                    // "BusinessEntity:" reference with no "$" templates, no recursion and no
                    // encoding.
                    url = bceMethod.Configuration.FailureUrl.BasePath;
                    foreach (Configuration.UrlConstructionParameter p in bceMethod.Configuration.FailureUrl.Parameters)
                    {
                        if (url == bceMethod.Configuration.FailureUrl.BasePath)
                        {
                            url = url + "?" + p.Name + "=";
                        }
                        else
                        {
                            url = url + "&" + p.Name + "=";
                        }
                        //evaluate value!
                        if (p.Value.StartsWith("BusinessEntity:"))
                        {
                            if (p.Value.Contains("."))
                            {
                                string value = p.Value.Replace("BusinessEntity:", "");
                                int index = value.IndexOf(".");
                                string baseEntityName = value.Substring(0, index);
                                string propertyName = value.Substring(index + 1, value.Length - index - 1);
                                // If the base entity or property is not found, nothing is appended
                                // and the parameter ends as "name=" with an empty value.
                                if (businessEntity.BaseEntities.Find(x => x.Configuration.Name == baseEntityName) != null)
                                {
                                    Silver.BusinessEntities.IBaseEntity baseEntity = businessEntity.BaseEntities.Find(x => x.Configuration.Name == baseEntityName);
                                    if (baseEntity.Properties.Find(q => q.Name == propertyName) != null)
                                    {
                                        url += baseEntity.Properties.Find(q => q.Name == propertyName).ValueToString;
                                    }
                                }
                            }
                            else
                            {
                                // A reference without a dot adds an error and leaves the parameter
                                // value empty.
                                errors.Add(new Silver.Core.Error("FullyQualified name expected: [" + p.Value + "] [BusinessEntity.ConstructMethodNavigateUrl]"));
                            }
                        }
                        else
                        {
                            // Any value that is not a reference is appended literally, without URL
                            // encoding.
                            url = url + p.Value;
                        }
                    }
                    bceMethod.FailureUrl = url;
                }
            }
        }

        /// <summary>
        /// Resolves one parameter value: a "$" template has each {…} part resolved recursively and
        /// URL-encoded, then loses its leading "$". Example: "$/orders/{BusinessEntity:Order.Id}"
        /// with Id "7 A" becomes "/orders/7+A".
        /// </summary>
        private string ParseValueFromParameters(string value, Silver.BusinessEntities.IBusinessEntity businessEntity)
        {
            if (value.StartsWith("$"))
            {
                // Each match covers the braces and everything up to the first closing brace, so
                // braces cannot nest.
                MatchCollection matches = Regex.Matches(value, "{[^}]+}");

                foreach (Match match in matches)
                {
                    string matchValue = match.Value;
                    if (matchValue.StartsWith("{"))
                    {
                        matchValue = matchValue.Replace("{", "");
                        matchValue = matchValue.Replace("}", "");
                    }
                    // Replace swaps every occurrence of the placeholder text, so a placeholder
                    // repeated in the template is filled in everywhere.
                    value = value.Replace(match.Value, System.Net.WebUtility.UrlEncode(ParseValueFromParameters(matchValue, businessEntity)));
                }
                // The template result is checked below for a reference prefix, so a resolved
                // template that starts with "BusinessEntity:" is resolved again.
                value = value.Remove(0, 1);
            }
            // A value without this prefix is returned as it stands and treated as a literal.
            if (value.StartsWith("BusinessEntity:"))
            {
                if (value.Contains("."))
                {
                    string temp = value.Replace("BusinessEntity:", "");
                    // The split is at the first dot: "BusinessEntity:Order.Address.City" gives
                    // base entity "Order" and property "Address.City".
                    int index = temp.IndexOf(".");
                    string baseEntityName = temp.Substring(0, index);
                    string propertyName = temp.Substring(index + 1, temp.Length - index - 1);
                    // When the base entity or property is missing, the reference text itself is
                    // returned unchanged.
                    if (businessEntity.BaseEntities.Find(x => x.Configuration.Name == baseEntityName) != null)
                    {
                        Silver.BusinessEntities.IBaseEntity baseEntity = businessEntity.BaseEntities.Find(x => x.Configuration.Name == baseEntityName);
                        if (baseEntity.Properties.Find(q => q.Name == propertyName) != null)
                        {
                            var newValue = baseEntity.Properties.Find(q => q.Name == propertyName).ValueToString;
                            // The property's value is parsed again, so it may itself hold a
                            // template or another reference.
                            value = this.ParseValueFromParameters(newValue, businessEntity);
                        }
                    }
                }
                else
                {
                    // A reference without a dot adds an error and is returned unchanged.
                    errors.Add(new Silver.Core.Error("FullyQualified name expected: [" + value + "] [BusinessEntity.ConstructMethodNavigateUrl]"));
                }
            }
            return value;
        }
    }
}
