/*
 * Builds the filters for a linked list from its configured where appends and loads the list's
 * first page. It also sets which of the controller's business entities are active at run time, and
 * gives a shortcut for creating an entity. DataBindLinkedList makes a search entity and walks the
 * where appends of the list's base domains, then those of its own domains. Most appends go through
 * a ValueEvaluator bound to the parent entity's data before reaching
 * AssignLinkedListSearchProperty, which normalises the operator. ESERepository appends skip both
 * of these and write the property directly. PrepareRuntimeValues evaluates against the entity
 * flagged BehaviourIsMain and only acts when the main entity has a key value.
 */
using Silver.Core;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Cache;
using System.Net.Mail;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Silver.WebServices;
using Silver.Models;
using System.Data.OleDb;
using HtmlAgilityPack;

namespace Silver.BusinessControllers
{
    public partial class SilverBusinessController
    {
        /// <summary>
        /// Fills a new search entity with the linked list's filter values and then fetches the
        /// list. Each append names a property of the search entity and gives a value that is either
        /// an expression resolved against parentEntity.Data or a literal. Problems are added to
        /// searchEntity.Errors instead of being thrown, so a missing property or a failed
        /// evaluation drops only that one filter. pageSize goes straight to GetEntities as the row
        /// limit.
        /// </summary>
        private void DataBindLinkedList(SilverBusinessEntity parentEntity, SilverBusinessEntityList linkedList, int pageSize)
        {
            SilverBusinessEntity searchEntity = InstantiateSilverBusinessEntity(linkedList.EntityConfiguration);
            searchEntity.LinkedLists = parentEntity.LinkedLists;

            searchEntity.MakeSearchEntity(linkedList.Configuration);

            // One context over the parent's data is shared by every evaluator below, but each
            // append builds its own ValueEvaluator, so each append's Value and Errors come from a
            // new evaluator.
            ValueEvaluatorContext evaluatorContext = new ValueEvaluatorContext(parentEntity.Data);

            // Appends from the base configuration are applied first and those from the list's own
            // Domains after them. Both write Value and SearchOperator on the same search entity,
            // so when both name one property the later append wins. For example, a base append
            // Status EQ 1 followed by an own append Status NE 2 leaves Status NE 2.
            if (linkedList.Configuration.Base.Domains != null)
            {
                // Within a block the domains run in the order OleDB, OData, ESE, ESERepository,
                // and a later append for the same property overwrites an earlier one.
                if (linkedList.Configuration.Base.Domains.OleDB.QueryExtensions.Where != null)
                {
                    foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Base.Domains.OleDB.QueryExtensions.Where.Appends)
                    {
                        BusinessEntityProperty searchProperty = searchEntity.Data.FindBusinessEntityProperty(append.PropertyName);
                        if (searchProperty != null)
                        {
                            ValueEvaluator evaluator = new ValueEvaluator(evaluatorContext, "SilverBusinessController.DataBindLinkedList: ");
                            // The value counts as an expression if either evaluator recognises it.
                            // The || stops at the first call that returns true, so a value taken
                            // as a business entity property is not also tried as a security
                            // property.
                            if (evaluator.EvaluateBusinessEntityProperty(append.PropertyValue) || evaluator.EvaluateSecurityProperty(append.PropertyValue))
                            {
                                // An evaluated value is assigned only when evaluation reported no
                                // errors. Otherwise the filter stays unset and the evaluator's
                                // errors move to the search entity.
                                if (evaluator.Errors.Count == 0)
                                {
                                    // The three-argument overload passes empty strings for the IN
                                    // values and lookup, so an evaluated IN or NOTIN filter gets
                                    // them empty rather than taking append.InValues and
                                    // append.InLookUp.
                                    AssignLinkedListSearchProperty(searchProperty, evaluator.Value, append.Operator);
                                }
                                else
                                {
                                    searchEntity.Errors.AddRange(evaluator.Errors);
                                }
                            }
                            else
                            {
                                // A value neither evaluator recognises is used as written, and
                                // only this literal path forwards the append's InValues and
                                // InLookUp.
                                AssignLinkedListSearchProperty(searchProperty, append.PropertyValue, append.Operator, append.InValues, append.InLookUp);
                            }
                        }
                        else
                        {
                            // A property name the search entity lacks is recorded as an error, and
                            // the loop goes on to the next append.
                            searchEntity.Errors.Add(new Error("SilverBusinessController.DataBindLinkedList: Property [" + append.PropertyName + "] not found"));
                        }
                    }
                }

                // OData appends are evaluated the same way, but their literal path uses the
                // three-argument overload, so IN and NOTIN filters from OData always get empty
                // InValues and InLookUp.
                if (linkedList.Configuration.Base.Domains.OData.QueryExtensions.Where != null)
                {
                    foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Base.Domains.OData.QueryExtensions.Where.Appends)
                    {
                        BusinessEntityProperty searchProperty = searchEntity.Data.FindBusinessEntityProperty(append.PropertyName);
                        if (searchProperty != null)
                        {
                            ValueEvaluator evaluator = new ValueEvaluator(evaluatorContext, "SilverBusinessController.DataBindLinkedList: ");
                            if (evaluator.EvaluateBusinessEntityProperty(append.PropertyValue) || evaluator.EvaluateSecurityProperty(append.PropertyValue))
                            {
                                if (evaluator.Errors.Count == 0)
                                {
                                    AssignLinkedListSearchProperty(searchProperty, evaluator.Value, append.Operator);
                                }
                                else
                                {
                                    searchEntity.Errors.AddRange(evaluator.Errors);
                                }
                            }
                            else
                            {
                                AssignLinkedListSearchProperty(searchProperty, append.PropertyValue, append.Operator);
                            }
                        }
                        else
                        {
                            searchEntity.Errors.Add(new Error("SilverBusinessController.DataBindLinkedList: Property [" + append.PropertyName + "] not found"));
                        }
                    }
                }

                // ESE appends are handled just like the OleDB ones, including forwarding InValues
                // and InLookUp on the literal path.
                if (linkedList.Configuration.Base.Domains.ESE.QueryExtensions.Where != null)
                {
                    foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Base.Domains.ESE.QueryExtensions.Where.Appends)
                    {
                        BusinessEntityProperty searchProperty = searchEntity.Data.FindBusinessEntityProperty(append.PropertyName);
                        if (searchProperty != null)
                        {
                            ValueEvaluator evaluator = new ValueEvaluator(evaluatorContext, "SilverBusinessController.DataBindLinkedList: ");
                            if (evaluator.EvaluateBusinessEntityProperty(append.PropertyValue) || evaluator.EvaluateSecurityProperty(append.PropertyValue))
                            {
                                if (evaluator.Errors.Count == 0)
                                {
                                    AssignLinkedListSearchProperty(searchProperty, evaluator.Value, append.Operator);
                                }
                                else
                                {
                                    searchEntity.Errors.AddRange(evaluator.Errors);
                                }
                            }
                            else
                            {
                                AssignLinkedListSearchProperty(searchProperty, append.PropertyValue, append.Operator, append.InValues, append.InLookUp);
                            }
                        }
                        else
                        {
                            searchEntity.Errors.Add(new Error("SilverBusinessController.DataBindLinkedList: Property [" + append.PropertyName + "] not found"));
                        }
                    }
                }


                // ESERepository appends bypass ValueEvaluator and AssignLinkedListSearchProperty.
                // The operator is stored exactly as configured, with no upper-casing and no EQ or
                // NE null conversion.
                if (linkedList.Configuration.Base.Domains.ESERepository.QueryExtensions.Where != null)
                {
                    foreach (Silver.Configuration.ESERepository.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Base.Domains.ESERepository.QueryExtensions.Where.Appends)
                    {
                        // A value prefixed with BusinessEntityProperty: refers to a property of
                        // the main entity, and anything else is stored as a literal string.
                        if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                        {
                            // For example, BusinessEntityProperty:CustomerId gives
                            // mainPropertyName CustomerId.
                            string mainPropertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                            // This reads from the entity flagged BehaviourIsMain in the
                            // controller's collection, not from parentEntity. Only this domain
                            // works that way; the evaluator-based domains use parentEntity.Data.
                            searchEntity.Data.Properties.Find(p => p.Name == append.PropertyName).Value = BusinessEntities.Find(p => p.BehaviourIsMain).Data.Properties.Find(p => p.Name == mainPropertyName).Value;
                            searchEntity.Data.Properties.Find(p => p.Name == append.PropertyName).SearchOperator = append.Operator;
                        }
                        else
                        {
                            // The literal is stored as the configuration string, whatever type the
                            // property has.
                            searchEntity.Data.Properties.Find(p => p.Name == append.PropertyName).Value = append.PropertyValue;
                            searchEntity.Data.Properties.Find(p => p.Name == append.PropertyName).SearchOperator = append.Operator;
                        }
                    }
                }
            }

            // The list's own Domains block repeats the per-domain handling above. Its OleDB, OData
            // and ESE branches test QueryExtensions rather than QueryExtensions.Where before
            // walking Where.Appends.
            if (linkedList.Configuration.Domains != null)
            {
                if (linkedList.Configuration.Domains.OleDB.QueryExtensions != null)
                {
                    foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Domains.OleDB.QueryExtensions.Where.Appends)
                    {
                        BusinessEntityProperty searchProperty = searchEntity.Data.FindBusinessEntityProperty(append.PropertyName);
                        if (searchProperty != null)
                        {
                            ValueEvaluator evaluator = new ValueEvaluator(evaluatorContext, "SilverBusinessController.DataBindLinkedList: ");
                            if (evaluator.EvaluateBusinessEntityProperty(append.PropertyValue) || evaluator.EvaluateSecurityProperty(append.PropertyValue))
                            {
                                if (evaluator.Errors.Count == 0)
                                {
                                    AssignLinkedListSearchProperty(searchProperty, evaluator.Value, append.Operator);
                                }
                                else
                                {
                                    searchEntity.Errors.AddRange(evaluator.Errors);
                                }
                            }
                            else
                            {
                                AssignLinkedListSearchProperty(searchProperty, append.PropertyValue, append.Operator, append.InValues, append.InLookUp);
                            }
                        }
                        else
                        {
                            searchEntity.Errors.Add(new Error("SilverBusinessController.DataBindLinkedList: Property [" + append.PropertyName + "] not found"));
                        }
                    }
                }

                // As in the base block, OData literals reach the helper without IN values or a
                // lookup.
                if (linkedList.Configuration.Domains.OData.QueryExtensions != null)
                {
                    foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Domains.OData.QueryExtensions.Where.Appends)
                    {
                        BusinessEntityProperty searchProperty = searchEntity.Data.FindBusinessEntityProperty(append.PropertyName);
                        if (searchProperty != null)
                        {
                            ValueEvaluator evaluator = new ValueEvaluator(evaluatorContext, "SilverBusinessController.DataBindLinkedList: ");
                            if (evaluator.EvaluateBusinessEntityProperty(append.PropertyValue) || evaluator.EvaluateSecurityProperty(append.PropertyValue))
                            {
                                if (evaluator.Errors.Count == 0)
                                {
                                    AssignLinkedListSearchProperty(searchProperty, evaluator.Value, append.Operator);
                                }
                                else
                                {
                                    searchEntity.Errors.AddRange(evaluator.Errors);
                                }
                            }
                            else
                            {
                                AssignLinkedListSearchProperty(searchProperty, append.PropertyValue, append.Operator);
                            }
                        }
                        else
                        {
                            searchEntity.Errors.Add(new Error("SilverBusinessController.DataBindLinkedList: Property [" + append.PropertyName + "] not found"));
                        }
                    }
                }

                if (linkedList.Configuration.Domains.ESE.QueryExtensions != null)
                {
                    foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Domains.ESE.QueryExtensions.Where.Appends)
                    {
                        BusinessEntityProperty searchProperty = searchEntity.Data.FindBusinessEntityProperty(append.PropertyName);
                        if (searchProperty != null)
                        {
                            ValueEvaluator evaluator = new ValueEvaluator(evaluatorContext, "SilverBusinessController.DataBindLinkedList: ");
                            if (evaluator.EvaluateBusinessEntityProperty(append.PropertyValue) || evaluator.EvaluateSecurityProperty(append.PropertyValue))
                            {
                                if (evaluator.Errors.Count == 0)
                                {
                                    AssignLinkedListSearchProperty(searchProperty, evaluator.Value, append.Operator);
                                }
                                else
                                {
                                    searchEntity.Errors.AddRange(evaluator.Errors);
                                }
                            }
                            else
                            {
                                AssignLinkedListSearchProperty(searchProperty, append.PropertyValue, append.Operator, append.InValues, append.InLookUp);
                            }
                        }
                        else
                        {
                            searchEntity.Errors.Add(new Error("SilverBusinessController.DataBindLinkedList: Property [" + append.PropertyName + "] not found"));
                        }
                    }
                }
                
                // Only in this block is the ESERepository domain itself checked for null before
                // its QueryExtensions are read.
                if (linkedList.Configuration.Domains.ESERepository != null)
                {
                    if (linkedList.Configuration.Domains.ESERepository.QueryExtensions != null)
                    {
                        foreach (Silver.Configuration.ESERepository.BusinessEntityListQueryExtensionsWhereAppend append in linkedList.Configuration.Domains.ESERepository.QueryExtensions.Where.Appends)
                        {
                            // This branch mirrors the base ESERepository branch, so the two must
                            // change together for base and own appends to behave alike.
                            if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                            {
                                string mainPropertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                searchEntity.Data.Properties.Find(p => p.Name == append.PropertyName).Value = BusinessEntities.Find(p => p.BehaviourIsMain).Data.Properties.Find(p => p.Name == mainPropertyName).Value;
                                searchEntity.Data.Properties.Find(p => p.Name == append.PropertyName).SearchOperator = append.Operator;
                            }
                            else
                            {
                                searchEntity.Data.Properties.Find(p => p.Name == append.PropertyName).Value = append.PropertyValue;
                                searchEntity.Data.Properties.Find(p => p.Name == append.PropertyName).SearchOperator = append.Operator;
                            }
                        }
                    }
                }
            }

            // Only the first page is loaded, starting at index 0 and holding at most pageSize
            // rows. Errors collected on searchEntity do not stop the fetch.
            linkedList.GetEntities(searchEntity, this.BusinessObjects, 0, pageSize);
            // The SQL text is read from linkedList.Base after GetEntities has run, and it is
            // labelled GetEntities in the debug output.
            AddDebugMessage(linkedList.Base.SqlStatement, "GetEntities");
        }

        /// <summary>
        /// Used for assignments that carry no IN data; it passes empty strings for both the IN
        /// values and the lookup.
        /// </summary>
        private void AssignLinkedListSearchProperty(Silver.BusinessEntities.BusinessEntityProperty searchProperty, object value, string searchOperator)
        {
            AssignLinkedListSearchProperty(searchProperty, value, searchOperator, "", "");
        }

        /// <summary>
        /// Stores a value and an operator on a search property, adjusting the operator first. IN
        /// and NOTIN take their value list and lookup from the last two arguments. For every other
        /// operator those arguments are ignored, and the property's existing InValues and InLookUp
        /// stay as they were.
        /// </summary>
        private void AssignLinkedListSearchProperty(Silver.BusinessEntities.BusinessEntityProperty searchProperty, object value, string searchOperator, string searchOperatorInValues, string searchOperatorInLookUp)
        {
            // Upper-casing makes the checks below case-insensitive, and the stored operator always
            // ends up upper case; for example, eq becomes EQ.
            searchOperator = searchOperator.ToUpper();

            // For IN and NOTIN a null value is kept with the operator unchanged; the null
            // conversion applies only in the else branch.
            if (searchOperator == "IN" || searchOperator == "NOTIN")
            {
                searchProperty.SearchOperatorInValues = searchOperatorInValues;
                searchProperty.SearchOperatorInLookUp = searchOperatorInLookUp;
            }
            else
            {
                // Only a null value is converted: EQ with null is stored as ISNULL and NE with
                // null as ISNOTNULL, and any non-null value keeps EQ or NE.
                if (searchOperator == "EQ" && value == null)
                {
                    searchOperator = "ISNULL";
                }
                else if (searchOperator == "NE" && value == null)
                {
                    searchOperator = "ISNOTNULL";
                }
            }
            // The value is stored unchanged in every case, so an ISNULL filter still carries a
            // null Value.
            searchProperty.Value = value;
            searchProperty.SearchOperator = searchOperator;
        }

        /// <summary>
        /// Sets the Active flag of business entities from their configuration. When the main
        /// entity's key has no value, nothing changes and each entity keeps its current flag.
        /// Entities whose InstanceBehavior is neither Main nor ExtendedListSearch are never
        /// touched.
        /// </summary>
        public void PrepareRuntimeValues()
        {
            // Expressions are evaluated against the data of the first entity flagged
            // BehaviourIsMain, since List.Find returns the first match in list order. This context
            // is built before the key check.
            ValueEvaluatorContext valueEvaluatorContext = new ValueEvaluatorContext(this.BusinessEntities.Find(p => p.BehaviourIsMain).Data);

            // Cannot use params key for keyless search
            if (MainBusinessEntity.Data.KeyProperty.Value != null)
            {
                foreach (SilverBusinessEntity sbe in BusinessEntities)
                {
                    string basementDomain;
                    string basementDomainIdentifier;

                    // Behaviour names are matched exactly, including case.
                    switch (sbe.InstanceBehavior)
                    {
                        case "Main":
                            sbe.Active = true;
                            break;

                        case "ExtendedListSearch":
                            basementDomain = sbe.ConfigurationMapping.BasementDomain;
                            basementDomainIdentifier = sbe.ConfigurationMapping.BasementDomainIdentifier;
                            // The base configuration's Main mapping is used only when both values
                            // are empty. If just one is empty, the pair from the entity's mapping
                            // is used as it stands; for example, a domain that is set with an
                            // empty identifier keeps the empty identifier.
                            if ((basementDomain.Length == 0) && (basementDomainIdentifier.Length == 0))
                            {
                                basementDomain = sbe.Configuration.Base.BaseEntityMappings.Find(p => p.Behaviour == "Main").BaseEntity.Domain;
                                basementDomainIdentifier = sbe.Configuration.Base.BaseEntityMappings.Find(p => p.Behaviour == "Main").BaseEntity.DomainIdentifier;
                            }
                            // The mapping's Active flag is the default. It is kept when neither
                            // call is recognised or when evaluation reports errors.
                            sbe.Active = sbe.ConfigurationMapping.Active;
                            ValueEvaluator valueEvaluator = new ValueEvaluator(valueEvaluatorContext);
                            // ActiveFunction is evaluated only when ActiveBasementCall returns
                            // false, and both use the same domain and identifier.
                            if (valueEvaluator.EvaluateBasementCall(sbe.ConfigurationMapping.ActiveBasementCall, basementDomain, basementDomainIdentifier) || valueEvaluator.EvaluateBasementCall(sbe.ConfigurationMapping.ActiveFunction, basementDomain, basementDomainIdentifier))
                            {
                                if (valueEvaluator.Errors.Count == 0)
                                {
                                    // The cast needs the evaluated Value to be a boxed bool; any
                                    // other type throws InvalidCastException.
                                    sbe.Active = (bool)valueEvaluator.Value;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the entity through the three-argument overload, passing false and null for its
        /// other two parameters.
        /// </summary>
        public bool Create(Silver.BusinessEntities.IBusinessEntity businessEntity)
        {
            return Create(businessEntity, false, null);
        }
    }
}
