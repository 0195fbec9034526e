/*
 * Binds a controller's business entities to data on demand. DataBindSelective walks the
 * controller's entity collection in order. It fetches the main entity by primary key, and it
 * resolves one requested "ExtendedListSearch" entity by filling a search template and running it
 * through that entity's first linked list. Errors from fetches, list queries and failed lookups go
 * into the controller's shared error list instead of being thrown, and each entity's Databound
 * flag keeps it from being bound twice. SetLinkedListsVisibility numbers linked lists, and the
 * index-based DataBindLinkedList overload searches on that number, so lists must be numbered
 * before they are bound by index.
 */
namespace Silver.BusinessControllers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Silver.Core;
using Silver.Rules;
using Silver.Models;
using Silver.Configuration;
using Silver.BusinessEntities;
using Silver.BusinessControllers;
using Silver.Security;

public partial class SilverBusinessController : Silver.Rules.Interfaces.IRuleBusinessController, IControllerMethods
{
    /// <summary>
    /// Binds unbound entities in collection order until the entity named silverBusinessEntityName
    /// has been handled; primaryKeyValue is used only by the Main fetch. Example: entities [Main,
    /// Lines, Notes] with name "Lines" bind Main and then Lines, and Notes is left for a later
    /// call. A name that matches no entity lets the loop run to the end, binding every unbound Main
    /// entity while no ExtendedListSearch entity is resolved.
    /// </summary>
    public void DataBindSelective(String primaryKeyValue, String silverBusinessEntityName)
    {
        foreach (SilverBusinessEntity sbe in this.BusinessEntities)
        {
            // Entities already bound are skipped completely, including the name check at the end
            // of the loop body. So if the requested entity was bound earlier, the walk does not
            // stop at it and carries on to the entities after it.
            if (sbe.Databound == false)
            {
                // Only "Main" and "ExtendedListSearch" are handled. An entity with any other
                // behaviour string gets no binding, its Databound flag stays false, and only the
                // name check below applies to it.
                switch (sbe.InstanceBehavior)
                {
                    case "Main":
                        // Fetch loads the record for the given key. Its errors are copied into the
                        // controller's list and the method carries on, so a failed fetch does not
                        // stop the other entities from being bound.
                        sbe.Fetch(primaryKeyValue);
                        foreach (Error e in sbe.Errors) this.errors.Add(e);

                        // A null key value is treated as no record: the trigger, signature, URL
                        // and visibility steps are all skipped, yet the entity is still marked
                        // bound further down.
                        if (sbe.Data.KeyProperty.Value != null)
                        {
                            // When an Update trigger with at least one extended method is
                            // configured, the fetched data goes straight to Update. The following
                            // break leaves the switch, so the signature check, URL rewriting,
                            // visibility pass, debug message and Databound assignment are all
                            // skipped, and the entity stays unbound.
                            if (sbe.Data.Configuration.Triggers.Find(p => p.CrudAction == BusinessEntityTriggerCrudAction.Update && p.ExtendedMethods.Count > 0) != null)
                            {
                                this.Update(sbe.Data, false, false);
                                break;
                            }

                            // Compares each signature-mapped property's calculated source value
                            // with its stored value. Every mismatch sets the shared
                            // signatureCollision flag and adds one error, so two mismatching
                            // properties add two errors, and binding still goes on.
                            foreach (BusinessEntityProperty bep in sbe.Data.Properties)
                            {
                                if (bep.Mapping.Source != null)
                                {
                                    if (bep.Mapping.Source.IsSignature == true)
                                    {
                                        if (bep.SourceCalculatedValue != bep.Value)
                                        {
                                            this.signatureCollision = true;
                                            this.errors.Add(new Error("SilverBusinessController.DataBindSelective(): SignatureCollision occured"));
                                        }
                                    }
                                }
                            }

                            // In session configuration mode each non-empty link gets a marker for
                            // the store; for example "Edit.aspx?Id=7" becomes
                            // "Edit.aspx?Id=7&ConfigStore=Session". Empty links are left alone.
                            foreach (BusinessEntityProperty bep in sbe.Data.Properties)
                            {
                                if (bep.NavigateUrl.Length > 0)
                                {
                                    if (this.configurationStore == ConfigurationStore.Session)
                                        bep.NavigateUrl += "&ConfigStore=Session";
                                }
                            }

                            // Numbers the main entity's linked lists and settles their visibility,
                            // so later index-based DataBindLinkedList calls can find them.
                            this.SetLinkedListsVisibility(sbe);
                        }

                        AddDebugMessage("Main SilverBusinessEntity bound", "DataBindSelective");
                        // Set last, so only a Main entity that went through the whole case, with
                        // or without a key value, counts as bound.
                        sbe.Databound = true;
                        break;

                    case "ExtendedListSearch":
                        {
                            // Resolution needs a main record with a key value. Without one this
                            // entity is neither searched nor marked bound, so a later call can try
                            // again once the main record exists.
                            if (MainBusinessEntity.Data.KeyProperty.Value != null)
                            {
                                // Only the entity explicitly requested by name is resolved; other
                                // entities with this behaviour stay unbound in this call.
                                bool callDataBind = sbe.Configuration.Name == silverBusinessEntityName;

                                if (callDataBind == true)
                                {
                                    // The first linked list serves as the search list. An entity
                                    // with no linked lists skips the search and the list swap and
                                    // is only marked bound.
                                    if (sbe.LinkedLists.Count > 0)
                                    {
                                        // A fresh instance whose Data properties hold the search
                                        // criteria, so sbe's own data is untouched while the
                                        // filter is built. Its linked lists are also the ones the
                                        // entity receives after the search.
                                        SilverBusinessEntity sbeTemplate = this.InstantiateSilverBusinessEntity(sbe.Configuration);

                                        // Becomes true once any append leaves a non-empty value or
                                        // a non-empty operator on a template property; while it
                                        // stays false no query runs.
                                        bool filterAppend = false;

                                        // The append handling is repeated for the ESERepository,
                                        // OleDB, OData and ESE domains, and every configured
                                        // domain writes into the same template in that order. A
                                        // later append that names the same property therefore
                                        // overwrites the earlier value and operator.
                                        if (sbe.LinkedLists[0].Configuration.Domains.ESERepository != null)
                                        {
                                            if (sbe.LinkedLists[0].Configuration.Domains.ESERepository.QueryExtensions != null)
                                            {
                                                foreach (Silver.Configuration.ESERepository.BusinessEntityListQueryExtensionsWhereAppend append in sbe.LinkedLists[0].Configuration.Domains.ESERepository.QueryExtensions.Where.Appends)
                                                {
                                                    // "BusinessEntityProperty:" appends copy a value
                                                    // from the main entity. For example
                                                    // "BusinessEntityProperty:OrderId" looks up
                                                    // "OrderId". Replace removes every occurrence of the
                                                    // prefix, not only the leading one.
                                                    if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                                    {
                                                        String propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                                        // For a faked entity the "ReferenceToMain" entry of
                                                        // FakeTable can rename the property looked up on the
                                                        // main entity. The cast needs that entry to be a
                                                        // Dictionary<String, String>, and it sits outside
                                                        // the try, so a mismatched entry throws out of the
                                                        // method.
                                                        if (sbe.IsFaked == true && sbe.FakeTable.ContainsKey("ReferenceToMain") == true && ((Dictionary<String, String>)sbe.FakeTable["ReferenceToMain"]).ContainsKey(propertyName) == true)
                                                        {
                                                            propertyName = ((Dictionary<String, String>)sbe.FakeTable["ReferenceToMain"])[propertyName].ToString();
                                                        }
                                                        try
                                                        {
                                                            BusinessEntityProperty searchProperty = sbeTemplate.Data.FindBusinessEntityProperty(append.PropertyName);
                                                            // The source is the first entity with
                                                            // BehaviourIsMain set. If none matches, Find yields
                                                            // null, the Data access throws, and the catch below
                                                            // records the exception message as an error.
                                                            BusinessEntityProperty sourceProperty = this.BusinessEntities.Find(p => p.BehaviourIsMain == true).Data.FindBusinessEntityProperty(propertyName);
                                                            if (searchProperty != null && sourceProperty != null)
                                                            {
                                                                searchProperty.Value = sourceProperty.Value;
                                                                searchProperty.SearchOperator = append.Operator;
                                                                // Even an empty copied value counts as a filter when
                                                                // the append carries an operator.
                                                                if (searchProperty.ValueToString.Length > 0 || searchProperty.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                // A missing search or source property only adds an
                                                                // error; the remaining appends are still applied.
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: Property not found"));
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error(ex.Message));
                                                        }
                                                    }
                                                    else if (append.PropertyValue.StartsWith("SilverSession."))
                                                    {
                                                        String propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                                        try
                                                        {
                                                            // The ESERepository and OleDB session branches look
                                                            // the search property up with Property rather than
                                                            // FindBusinessEntityProperty.
                                                            BusinessEntityProperty searchProperty = sbeTemplate.Data.Property(append.PropertyName);
                                                            BusinessEntityProperty sourceProperty = sessionSecurityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                                            if (searchProperty != null && sourceProperty != null)
                                                            {
                                                                searchProperty.Value = sourceProperty.Value;
                                                                searchProperty.SearchOperator = append.Operator;
                                                                if (searchProperty.ValueToString.Length > 0 || searchProperty.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: Property not found"));
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error(ex.Message));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // In the ESERepository domain an append with no
                                                        // recognised prefix copies the main entity's
                                                        // property that has the append's own property name,
                                                        // rather than using PropertyValue as a literal.
                                                        try
                                                        {
                                                            BusinessEntityProperty searchProperty = sbeTemplate.Data.FindBusinessEntityProperty(append.PropertyName);
                                                            BusinessEntityProperty sourceProperty = this.BusinessEntities.Find(p => p.BehaviourIsMain == true).Data.FindBusinessEntityProperty(append.PropertyName);
                                                            if (searchProperty != null && sourceProperty != null)
                                                            {
                                                                searchProperty.Value = sourceProperty.Value;
                                                                searchProperty.SearchOperator = append.Operator;
                                                                if (searchProperty.ValueToString.Length > 0 || searchProperty.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: Property not found"));
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error(ex.Message));
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // OleDB appends use the same three-way split on the
                                        // PropertyValue prefix.
                                        if (sbe.LinkedLists[0].Configuration.Domains.OleDB != null)
                                        {
                                            if (sbe.LinkedLists[0].Configuration.Domains.OleDB.QueryExtensions != null)
                                            {
                                                foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend append in sbe.LinkedLists[0].Configuration.Domains.OleDB.QueryExtensions.Where.Appends)
                                                {
                                                    if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                                    {
                                                        String propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                                        // Same optional renaming through FakeTable as above,
                                                        // also outside the try.
                                                        if (sbe.IsFaked == true && sbe.FakeTable.ContainsKey("ReferenceToMain") == true && ((Dictionary<String, String>)sbe.FakeTable["ReferenceToMain"]).ContainsKey(propertyName) == true)
                                                        {
                                                            propertyName = ((Dictionary<String, String>)sbe.FakeTable["ReferenceToMain"])[propertyName].ToString();
                                                        }
                                                        try
                                                        {
                                                            BusinessEntityProperty searchProperty = sbeTemplate.Data.FindBusinessEntityProperty(append.PropertyName);
                                                            BusinessEntityProperty sourceProperty = this.BusinessEntities.Find(p => p.BehaviourIsMain == true).Data.FindBusinessEntityProperty(propertyName);
                                                            if (searchProperty != null && sourceProperty != null)
                                                            {
                                                                searchProperty.Value = sourceProperty.Value;
                                                                searchProperty.SearchOperator = append.Operator;
                                                                if (searchProperty.ValueToString.Length > 0 || searchProperty.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: Property not found"));
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error(ex.Message));
                                                        }
                                                    }
                                                    else if (append.PropertyValue.StartsWith("SilverSession."))
                                                    {
                                                        String propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                                        try
                                                        {
                                                            BusinessEntityProperty searchProperty = sbeTemplate.Data.Property(append.PropertyName);
                                                            BusinessEntityProperty sourceProperty = sessionSecurityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                                            if (searchProperty != null && sourceProperty != null)
                                                            {
                                                                searchProperty.Value = sourceProperty.Value;
                                                                searchProperty.SearchOperator = append.Operator;
                                                                if (searchProperty.ValueToString.Length > 0 || searchProperty.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                // Unlike the ESERepository branch, a missing session
                                                                // source here is reported as "SessionProperty not
                                                                // found".
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: SessionProperty not found"));
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error(ex.Message));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A plain OleDB append uses PropertyValue as a
                                                        // literal value and also passes the IN-list values
                                                        // and the look-up setting to the search property.
                                                        try
                                                        {
                                                            BusinessEntityProperty searchProperty = sbeTemplate.Data.FindBusinessEntityProperty(append.PropertyName);
                                                            if (searchProperty != null)
                                                            {
                                                                searchProperty.Value = append.PropertyValue;
                                                                searchProperty.SearchOperator = append.Operator;
                                                                searchProperty.SearchOperatorInValues = append.InValues;
                                                                searchProperty.SearchOperatorInLookUp = append.InLookUp;
                                                                if (searchProperty.ValueToString.Length > 0 || searchProperty.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: Property not found"));
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error("SilverBusinessController.DataBind.OleDBQueryExtensions: " + ex.Message));
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // OData appends follow the same split, with
                                        // FindBusinessEntityProperty used in the session branch as
                                        // well.
                                        if (sbe.LinkedLists[0].Configuration.Domains.OData != null)
                                        {
                                            if (sbe.LinkedLists[0].Configuration.Domains.OData.QueryExtensions != null)
                                            {
                                                foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsWhereAppend append in sbe.LinkedLists[0].Configuration.Domains.OData.QueryExtensions.Where.Appends)
                                                {
                                                    if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                                    {
                                                        String propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                                        if (sbe.IsFaked == true && sbe.FakeTable.ContainsKey("ReferenceToMain") == true && ((Dictionary<String, String>)sbe.FakeTable["ReferenceToMain"]).ContainsKey(propertyName) == true)
                                                        {
                                                            propertyName = ((Dictionary<String, String>)sbe.FakeTable["ReferenceToMain"])[propertyName].ToString();
                                                        }
                                                        try
                                                        {
                                                            BusinessEntityProperty searchProperty = sbeTemplate.Data.FindBusinessEntityProperty(append.PropertyName);
                                                            BusinessEntityProperty sourceProperty = this.BusinessEntities.Find(p => p.BehaviourIsMain == true).Data.FindBusinessEntityProperty(propertyName);
                                                            if (searchProperty != null && sourceProperty != null)
                                                            {
                                                                searchProperty.Value = sourceProperty.Value;
                                                                searchProperty.SearchOperator = append.Operator;
                                                                if (searchProperty.ValueToString.Length > 0 || searchProperty.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: Property not found"));
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error(ex.Message));
                                                        }
                                                    }
                                                    else if (append.PropertyValue.StartsWith("SilverSession."))
                                                    {
                                                        String propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                                        try
                                                        {
                                                            BusinessEntityProperty searchProperty = sbeTemplate.Data.FindBusinessEntityProperty(append.PropertyName);
                                                            BusinessEntityProperty sourceProperty = sessionSecurityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                                            if (searchProperty != null && sourceProperty != null)
                                                            {
                                                                searchProperty.Value = sourceProperty.Value;
                                                                searchProperty.SearchOperator = append.Operator;
                                                                if (searchProperty.ValueToString.Length > 0 || searchProperty.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: SessionProperty not found"));
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error(ex.Message));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A plain OData append sets only the literal value
                                                        // and the operator; InValues and InLookUp are not
                                                        // applied here.
                                                        try
                                                        {
                                                            BusinessEntityProperty prop = sbeTemplate.Data.FindBusinessEntityProperty(append.PropertyName);
                                                            if (prop != null)
                                                            {
                                                                prop.Value = append.PropertyValue;
                                                                prop.SearchOperator = append.Operator;
                                                                if (prop.ValueToString.Length > 0 || prop.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: Property not found"));
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error("SilverBusinessController.DataBind.ODataQueryExtensions: " + ex.Message));
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // ESE appends repeat the OData handling, except that plain
                                        // appends also carry the IN-list values and the look-up
                                        // setting.
                                        if (sbe.LinkedLists[0].Configuration.Domains.ESE != null)
                                        {
                                            if (sbe.LinkedLists[0].Configuration.Domains.ESE.QueryExtensions != null)
                                            {
                                                foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend append in sbe.LinkedLists[0].Configuration.Domains.ESE.QueryExtensions.Where.Appends)
                                                {
                                                    if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                                    {
                                                        String propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                                        if (sbe.IsFaked == true && sbe.FakeTable.ContainsKey("ReferenceToMain") == true && ((Dictionary<String, String>)sbe.FakeTable["ReferenceToMain"]).ContainsKey(propertyName) == true)
                                                        {
                                                            propertyName = ((Dictionary<String, String>)sbe.FakeTable["ReferenceToMain"])[propertyName].ToString();
                                                        }
                                                        try
                                                        {
                                                            BusinessEntityProperty searchProperty = sbeTemplate.Data.FindBusinessEntityProperty(append.PropertyName);
                                                            BusinessEntityProperty sourceProperty = this.BusinessEntities.Find(p => p.BehaviourIsMain == true).Data.FindBusinessEntityProperty(propertyName);
                                                            if (searchProperty != null && sourceProperty != null)
                                                            {
                                                                searchProperty.Value = sourceProperty.Value;
                                                                searchProperty.SearchOperator = append.Operator;
                                                                if (searchProperty.ValueToString.Length > 0 || searchProperty.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: Property not found"));
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error(ex.Message));
                                                        }
                                                    }
                                                    else if (append.PropertyValue.StartsWith("SilverSession."))
                                                    {
                                                        String propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                                        try
                                                        {
                                                            BusinessEntityProperty searchProperty = sbeTemplate.Data.FindBusinessEntityProperty(append.PropertyName);
                                                            BusinessEntityProperty sourceProperty = sessionSecurityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                                            if (searchProperty != null && sourceProperty != null)
                                                            {
                                                                searchProperty.Value = sourceProperty.Value;
                                                                searchProperty.SearchOperator = append.Operator;
                                                                if (searchProperty.ValueToString.Length > 0 || searchProperty.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: SessionProperty not found"));
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error(ex.Message));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Like OleDB, a plain ESE append sets the literal
                                                        // value, the operator, the IN values and the look-up
                                                        // setting.
                                                        try
                                                        {
                                                            BusinessEntityProperty prop = sbeTemplate.Data.FindBusinessEntityProperty(append.PropertyName);
                                                            if (prop != null)
                                                            {
                                                                prop.Value = append.PropertyValue;
                                                                prop.SearchOperator = append.Operator;
                                                                prop.SearchOperatorInValues = append.InValues;
                                                                prop.SearchOperatorInLookUp = append.InLookUp;
                                                                if (prop.ValueToString.Length > 0 || prop.SearchOperator.Length > 0) filterAppend = true;
                                                            }
                                                            else
                                                            {
                                                                this.errors.Add(new Error("SilverBusinessController.DataBindSelective: Property not found"));
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            this.errors.Add(new Error("SilverBusinessController.DataBind.ODataQueryExtensions: " + ex.Message));
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // With no criterion set, no query runs and the entity's
                                        // data stays as it was. The list swap after this block
                                        // still happens.
                                        if (filterAppend == true)
                                        {
                                            if (sbe.IsFaked == true)
                                            {
                                                // For faked entities the list's exclude-property set
                                                // is replaced with a new instance before the fetch.
                                                sbe.LinkedLists[0].InstanceExcludeProperties = new SilverBusinessEntityListExcludeProperties();
                                            }
                                            // Runs the search with the template as filter. The
                                            // results, the SQL text and the errors are then read
                                            // from the list itself.
                                            sbe.LinkedLists[0].GetEntities(sbeTemplate, this.BusinessObjects, BusinessObjectFetchMode.Automatic, SilverBusinessEntityListFetchResultReturnType.Entities);

                                            AddDebugMessage(sbe.LinkedLists[0].Base.SqlStatement, "ExtendedListSearch");

                                            // List errors are copied into the controller's list,
                                            // so a failed query shows up there; with no rows it
                                            // ends in the zero-hit path.
                                            foreach (Error e in sbe.LinkedLists[0].Base.Errors) this.errors.Add(e);

                                            // Exactly one hit binds the record. Zero hits leave
                                            // the entity unchanged and add no error, and two or
                                            // more hits add "Record could not be uniquely
                                            // identified".
                                            if (sbe.LinkedLists[0].Count == 1)
                                            {
                                                SilverBusinessEntity foundEntity = sbe.LinkedLists[0][0];

                                                // Links on the found record are built first and then
                                                // given the session marker, as in the Main case.
                                                foundEntity.Data.ConstructNavigateUrls();
                                                foreach (BusinessEntityProperty bep in foundEntity.Data.Properties)
                                                {
                                                    if (bep.NavigateUrl.Length > 0)
                                                    {
                                                        if (this.configurationStore == ConfigurationStore.Session)
                                                            bep.NavigateUrl += "&ConfigStore=Session";
                                                    }
                                                }

                                                // The first entity with this configuration name
                                                // takes the found record's data and configuration.
                                                SilverBusinessEntity boundEntity = this.BusinessEntities.Find(p => p.Configuration.Name == sbe.Configuration.Name);
                                                boundEntity.Data = foundEntity.Data;
                                                boundEntity.Configuration = foundEntity.Configuration;
                                                // Same Update-trigger check as for Main, but here
                                                // the Update runs without leaving the switch, so the
                                                // entity is still marked bound.
                                                if (boundEntity.Data.Configuration.Triggers.Find(p => p.CrudAction == BusinessEntityTriggerCrudAction.Update && p.ExtendedMethods.Count > 0) != null)
                                                {
                                                    this.Update(boundEntity.Data, false, false);
                                                }

                                            }
                                            else
                                            {
                                                if (sbe.LinkedLists[0].Count == 0)
                                                {
                                                }
                                                else
                                                {
                                                    this.errors.Add(new Error("Record could not be uniquely identified"));
                                                }
                                            }
                                        }
                                        // Drops the search list from the template and hands the
                                        // entity the template's remaining linked lists. For
                                        // example, template lists [Search, Orders, Notes] leave
                                        // [Orders, Notes], which the visibility pass then numbers
                                        // 0 and 1.
                                        sbeTemplate.LinkedLists.Remove(sbeTemplate.LinkedLists[0]);
                                        this.BusinessEntities.Find(p => p.Configuration.Name == sbe.Configuration.Name).LinkedLists = sbeTemplate.LinkedLists;
                                        // Numbers and settles visibility on the template's
                                        // remaining lists, the ones just handed to the entity.
                                        this.SetLinkedListsVisibility(sbeTemplate);
                                    }
                                    // Reached whenever the requested entity passes the name check,
                                    // whether or not there was a linked list, a query or a unique
                                    // hit.
                                    AddDebugMessage("Synched SilverBusinessEntity [" + sbe.Configuration.Name + "] bound", "DataBindSelective");
                                    sbe.Databound = true;
                                }
                            }
                        }
                        break;
                }

                // Stops the walk right after the requested entity if it was unbound at the start
                // of this pass, whatever its behaviour. Entities after it in the collection are
                // left for another call.
                if (silverBusinessEntityName == sbe.Configuration.Name)
                {
                    AddDebugMessage("Break after specific SilverBusinessEntity bound [" + silverBusinessEntityName + "]", "DataBindSelective");
                    break;
                }
            }
        }
    }    

    /// <summary>
    /// Numbers the entity's linked lists 0, 1, 2 and onward in collection order, and settles
    /// visibility only for lists configured as not visible. Lists configured as visible get an
    /// index, but their Visible value is not set here.
    /// </summary>
    public void SetLinkedListsVisibility(SilverBusinessEntity silverBusinessEntity)
    {
        ValueEvaluatorContext valueEvaluatorContext = null; // create only once, incase of linkedlists

        int i = 0;
        foreach (SilverBusinessEntityList sbel in silverBusinessEntity.LinkedLists)
        {
            // The index is assigned before the visibility test, so every list gets one, visible or
            // not.
            sbel.Index = i;
            i++;
            if (sbel.Configuration.Visible == false)
            {
                
                if (valueEvaluatorContext == null)
                {
                    // Built from the entity's data the first time a hidden list needs it; every
                    // later evaluator reuses this one context.
                    valueEvaluatorContext = new ValueEvaluatorContext(silverBusinessEntity.Data);
                }

                // A new evaluator for each list keeps each list's errors and result separate. The
                // prefix string is passed to it along with the context.
                ValueEvaluator evaluator = new ValueEvaluator(valueEvaluatorContext, "SilverBusinessController.DataBindSelective: ");

                // The basement call is tried first. Because || short-circuits, the visible
                // function is evaluated only when the basement call returns false.
                if (evaluator.EvaluateBasementCall(sbel.Configuration.VisibleBasementCall, sbel.Configuration.Domain, sbel.Configuration.Identifier) || evaluator.EvaluateBasementCall(sbel.Configuration.VisibleFunction, sbel.Configuration.Domain, sbel.Configuration.Identifier))
                {
                    if (evaluator.Errors.Count == 0)
                    {
                        // The evaluated value must be a boxed bool. Unboxing any other type throws
                        // an InvalidCastException, and a null value throws a
                        // NullReferenceException.
                        sbel.Visible = (bool)evaluator.Value;
                    }
                    else
                    {
                        // Evaluation errors are kept on the list itself rather than on the
                        // controller, and the list is hidden.
                        sbel.Errors.AddRange(evaluator.Errors);
                        sbel.Visible = false;
                    }
                }
                else
                {
                    // Neither expression applied, so the configured value is used, which is always
                    // false in this branch.
                    sbel.Visible = sbel.Configuration.Visible;
                }
            }
        }        
    }

    /// <summary>
    /// Looks the list up by name among the main entity's linked lists, not the named entity's, and
    /// binds it with the controller's retrievePer page size. Either lookup can come back null, and
    /// both are passed on without a check.
    /// </summary>
    public void DataBindLinkedList(String silverBusinessEntityName, String linkedListName)
    {
        SilverBusinessEntityList linkedList = this.MainBusinessEntity.LinkedLists.FirstOrDefault(x => x.Configuration.Name == linkedListName);
        SilverBusinessEntity silverBusinessEntity = this.BusinessEntities.Find(p => p.Configuration.Name == silverBusinessEntityName);
        this.DataBindLinkedList(silverBusinessEntity, linkedList, this.retrievePer);
    }

    /// <summary>
    /// Forwards to the paged overload, using retrievePer as the page size.
    /// </summary>
    public void DataBindLinkedList(String primaryKeyValue, String silverBusinessEntityName, int linkedListIndex)
    {
        this.DataBindLinkedList(primaryKeyValue, silverBusinessEntityName, linkedListIndex, this.retrievePer);
    }

    /// <summary>
    /// Finds the named entity and its linked list with the matching Index. Index values come from
    /// SetLinkedListsVisibility, so the list must have been numbered first. If either lookup fails,
    /// nothing happens and no error is recorded.
    /// </summary>
    public void DataBindLinkedList(String primaryKeyValue, String silverBusinessEntityName, int linkedListIndex, int pageSize)
    {
        SilverBusinessEntity mainSilverBusinessEntity = this.BusinessEntities.Find(p => p.Configuration.Name == silverBusinessEntityName);

        SilverBusinessEntityList linkedList = null;
        if (mainSilverBusinessEntity != null)
        {
            if (mainSilverBusinessEntity.LinkedLists.Count > 0)
            {
                // Returns the first list with that Index, or null when none has it.
                linkedList = mainSilverBusinessEntity.LinkedLists.Find(p => p.Index == linkedListIndex);
            }
        }

        if (linkedList != null)
        {
            this.DataBindLinkedList(mainSilverBusinessEntity, linkedList, pageSize);
        }
    }
}
