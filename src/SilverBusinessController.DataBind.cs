/*
 * Binds a controller's business entities to data for one primary key value. DataBindKeys walks the
 * entity collection and branches on each entity's InstanceBehavior string. A "Main" entity is
 * fetched by the key. An "ExtendedListSearch" entity gets a search template filled from configured
 * where-appends, and its first linked list is searched with it. The keys found are returned to the
 * caller. DataBind instead hands each entity to its own data-bind strategy together with the
 * controller's shared state, then runs pre-validation per entity and one final extended
 * pre-validation. Both methods report failures by adding to the shared errors list rather than
 * throwing.
 */
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Rules.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.BusinessControllers
{
    public partial class SilverBusinessController : IRuleBusinessController, IControllerMethods
    {
        // this version of Databind is used from Controller for DataGrids
        // in this method we don`t create new BusinessEntitiesCollecton in SilverBusinessController
        public List<string> DataBindKeys(string primaryKeyValue)
        {
            // since SilverBusinessEntity could be a calculated entity on main table, but linked table
            // tne keys must be returned, so this method tries to return keys
            List<string> keyValues = new List<string>();

            // Entities are processed in collection order, and keyValues gets at most one entry per
            // entity, in that same order. An entity that yields no key adds nothing, so a position
            // in the result does not identify a fixed entity. Errors from every branch go into the
            // controller's shared errors list, and the loop carries on past a failing entity.
            foreach (SilverBusinessEntity businessEntity in BusinessEntities)
            {
                // The behavior is matched as an exact, case-sensitive string. Any value other than
                // "Main" or "ExtendedListSearch" reaches the default case, which records an error
                // and adds no key.
                switch (businessEntity.InstanceBehavior)
                {
                    // BusinessEntity, markes as the "Main" is fetched by the primary key value
                    case "Main":
                        // Fetch receives the raw primaryKeyValue. Its problems come back through
                        // the entity's own Errors, which are then added one by one to the
                        // controller list without being cleared from the entity.
                        businessEntity.Fetch(primaryKeyValue);
                        foreach (Core.Error e in businessEntity.Errors)
                            errors.Add(e);

                        // A null key value skips both the key and the signature check. With a
                        // fetched key of 42, for example, "42" is added via ToString and then
                        // every property is examined.
                        if (businessEntity.Data.KeyProperty.Value != null)
                        {
                            keyValues.Add(businessEntity.Data.KeyProperty.Value.ToString());
                            // Only properties whose mapping has a source marked IsSignature take
                            // part. For each of them, the value calculated from the source must
                            // match the property's current string value.
                            foreach (BusinessEntityProperty property in businessEntity.Data.Properties)
                            {
                                if (property.Mapping.Source != null)
                                {
                                    if (property.Mapping.Source.IsSignature)
                                    {
                                        // The static object.Equals is used, so two nulls count as
                                        // equal and values of different runtime types never match.
                                        // For example, a calculated "A1" against a stored "A2" is
                                        // a collision. Each mismatching property adds its own
                                        // error, so several collisions produce several identical
                                        // messages.
                                        if (!Equals(property.SourceCalculatedValue, property.ValueToString))
                                        {
                                            // This method only ever sets the flag to true and
                                            // never clears it, so one collision found here stays
                                            // visible on the controller after the loop.
                                            signatureCollision = true;
                                            errors.Add(new Core.Error("SilverBusinessController.DataBindKeys(): SignatureCollision occured"));
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    // This case builds a fresh linked entity as a search template from the first
                    // linked list's configuration, runs that list's search, and contributes a key
                    // only when exactly one entity is found. It relies on businessEntity having at
                    // least one linked list, since only index 0 is used throughout.
                    case "ExtendedListSearch":
                        // when IMPORT is triggered, main businessEntity.Data.KeyProperty is null, no SearchExtensions could be performed
                        if (MainBusinessEntity.Data.KeyProperty.Value == null)
                            break;

                        // for linked object type we need to create instance of that class to get
                        // the proper table name and QueryExtensions.
                        SilverBusinessEntity linked = InstantiateSilverBusinessEntity(businessEntity.Configuration);
                        // linked is a new instance built from businessEntity's configuration; each
                        // append below writes a value and a search operator onto one of its
                        // properties. The four domains (repository, OleDB, OData, ESE) are checked
                        // in that order, and each one present is applied. If two domains append to
                        // the same property name, the later one overwrites the earlier value and
                        // operator.
                        if (businessEntity.LinkedLists[0].Configuration.Domains.ESERepository != null)
                        {
                            if (businessEntity.LinkedLists[0].Configuration.Domains.ESERepository.QueryExtensions != null)
                            {
                                // Each append names a target property on linked (PropertyName) and
                                // a source (PropertyValue). The source form is chosen by prefix:
                                // "BusinessEntityProperty:" copies a value from the main entity,
                                // "SilverSession." copies a session security property, and
                                // anything else is used as a literal value.
                                foreach (Silver.Configuration.ESERepository.BusinessEntityListQueryExtensionsWhereAppend append in businessEntity.LinkedLists[0].Configuration.Domains.ESERepository.QueryExtensions.Where.Appends)
                                {
                                    if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                    {
                                        // Replace removes every occurrence of the prefix, not only
                                        // the leading one. For "BusinessEntityProperty:Code", the
                                        // name looked up on the main entity is "Code".
                                        string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            // The source entity is the one whose BehaviourIsMain
                                            // is true, looked up again for each append. Any
                                            // exception from either lookup is caught below, its
                                            // message is recorded, and the loop moves on to the
                                            // next append.
                                            var sourceProperty = BusinessEntities.Find(p => p.BehaviourIsMain).Data.FindBusinessEntityProperty(propertyName);
                                            if ((needed != null) && (sourceProperty != null))
                                            {
                                                // This runs only when both lookups succeeded. If
                                                // either property is missing, nothing is written to
                                                // linked and a "Property not found" error is added,
                                                // so that criterion is simply absent from the
                                                // search.
                                                needed.Value = sourceProperty.Value;
                                                needed.SearchOperator = append.Operator;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: Property not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                    else if (append.PropertyValue.StartsWith("SilverSession."))
                                    {
                                        string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            // The session source is matched on its mapping's
                                            // PropertyName, so "SilverSession.UserId" looks for
                                            // the session property mapped as "UserId". If no
                                            // session property matches, "SessionProperty not
                                            // found" is recorded and the target stays unset.
                                            var sourceProperty = this.sessionSecurityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                            if ((needed != null) && (sourceProperty != null))
                                            {
                                                needed.Value = sourceProperty.Value;
                                                needed.SearchOperator = append.Operator;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: SessionProperty not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            if (needed != null)
                                            {
                                                // A literal append stores the configured text itself
                                                // as the search value, together with its operator.
                                                // Unlike the OleDB and ESE domains, only Value and
                                                // SearchOperator are set here.
                                                needed.Value = append.PropertyValue;
                                                needed.SearchOperator = append.Operator;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: Property not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                }
                            }
                        }

                        // copy code from Databind
                        if (businessEntity.LinkedLists[0].Configuration.Domains.OleDB != null)
                        {
                            if (businessEntity.LinkedLists[0].Configuration.Domains.OleDB.QueryExtensions != null)
                            {
                                // OleDB appends use the same three source forms and the same
                                // lookups as the repository domain, read through the OleDB
                                // configuration's append type.
                                foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend append in businessEntity.LinkedLists[0].Configuration.Domains.OleDB.QueryExtensions.Where.Appends)
                                {
                                    if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                    {
                                        string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            var sourceProperty = BusinessEntities.Find(p => p.BehaviourIsMain).Data.FindBusinessEntityProperty(propertyName);
                                            if ((needed != null) && (sourceProperty != null))
                                            {
                                                needed.Value = sourceProperty.Value;
                                                needed.SearchOperator = append.Operator;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: Property not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                    else if (append.PropertyValue.StartsWith("SilverSession."))
                                    {
                                        string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            // As in the repository domain above, a
                                            // "SilverSession." value is read from
                                            // sessionSecurityProperties.
                                            var sourceProperty = this.sessionSecurityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                            if ((needed != null) && (sourceProperty != null))
                                            {
                                                needed.Value = sourceProperty.Value;
                                                needed.SearchOperator = append.Operator;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: SessionProperty not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            if (needed != null)
                                            {
                                                needed.Value = append.PropertyValue;
                                                needed.SearchOperator = append.Operator;
                                                // Only literal appends in this domain carry InValues
                                                // and InLookUp onto the property. Property- and
                                                // session-sourced appends set just the value and the
                                                // operator.
                                                needed.SearchOperatorInValues = append.InValues;
                                                needed.SearchOperatorInLookUp = append.InLookUp;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: Property not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                }
                            }
                        }

                        // OData appends are resolved the same way. As in the repository domain,
                        // its literal case sets only the value and the operator.
                        if (businessEntity.LinkedLists[0].Configuration.Domains.OData != null)
                        {
                            if (businessEntity.LinkedLists[0].Configuration.Domains.OData.QueryExtensions != null)
                            {
                                foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsWhereAppend append in businessEntity.LinkedLists[0].Configuration.Domains.OData.QueryExtensions.Where.Appends)
                                {
                                    if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                    {
                                        string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            var sourceProperty = BusinessEntities.Find(p => p.BehaviourIsMain).Data.FindBusinessEntityProperty(propertyName);
                                            if ((needed != null) && (sourceProperty != null))
                                            {
                                                needed.Value = sourceProperty.Value;
                                                needed.SearchOperator = append.Operator;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: Property not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                    else if (append.PropertyValue.StartsWith("SilverSession."))
                                    {
                                        string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            // As in the OleDB domain, the "SilverSession." name is
                                            // resolved against the session properties.
                                            var sourceProperty = this.sessionSecurityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                            if ((needed != null) && (sourceProperty != null))
                                            {
                                                needed.Value = sourceProperty.Value;
                                                needed.SearchOperator = append.Operator;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: SessionProperty not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            if (needed != null)
                                            {
                                                needed.Value = append.PropertyValue;
                                                needed.SearchOperator = append.Operator;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: Property not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                }
                            }
                        }

                        // ESE is the last domain applied, so its appends replace the value and
                        // operator written by any earlier domain that targeted the same property.
                        if (businessEntity.LinkedLists[0].Configuration.Domains.ESE != null)
                        {
                            if (businessEntity.LinkedLists[0].Configuration.Domains.ESE.QueryExtensions != null)
                            {
                                foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend append in businessEntity.LinkedLists[0].Configuration.Domains.ESE.QueryExtensions.Where.Appends)
                                {
                                    if (append.PropertyValue.StartsWith("BusinessEntityProperty:"))
                                    {
                                        string propertyName = append.PropertyValue.Replace("BusinessEntityProperty:", "");
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            var sourceProperty = BusinessEntities.Find(p => p.BehaviourIsMain).Data.FindBusinessEntityProperty(propertyName);
                                            if ((needed != null) && (sourceProperty != null))
                                            {
                                                needed.Value = sourceProperty.Value;
                                                needed.SearchOperator = append.Operator;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: Property not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                    else if (append.PropertyValue.StartsWith("SilverSession."))
                                    {
                                        string propertyName = append.PropertyValue.Replace("SilverSession.", "");
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            var sourceProperty = this.sessionSecurityProperties.Find(p => p.Mapping.PropertyName == propertyName);
                                            if ((needed != null) && (sourceProperty != null))
                                            {
                                                needed.Value = sourceProperty.Value;
                                                needed.SearchOperator = append.Operator;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: SessionProperty not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            var needed = linked.Data.FindBusinessEntityProperty(append.PropertyName);
                                            if (needed != null)
                                            {
                                                needed.Value = append.PropertyValue;
                                                needed.SearchOperator = append.Operator;
                                                needed.SearchOperatorInValues = append.InValues;
                                                needed.SearchOperatorInLookUp = append.InLookUp;
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("SilverBusinessController.DataBindKeys: Property not found"));
                                            }
                                        }
                                        catch (Exception ex) { errors.Add(new Core.Error(ex.Message)); }
                                    }
                                }
                            }
                        }

                        // plain data bind, so no init / YN was performed
                        businessEntity.LinkedLists[0].GetEntities(linked, BusinessObjects, 0, retrievePer);
                        // Errors recorded by the list search are copied whatever the result count,
                        // so a failed search still appears in the controller's errors while
                        // contributing no key.
                        foreach (Core.Error e in businessEntity.LinkedLists[0].Base.Errors)
                            errors.Add(e);

                        // if found only one entity (during search no rules was NOT aplicable because no data bind
                        // was performed in that object!)
                        if (businessEntity.LinkedLists[0].Count == 1)
                        {
                            // linkedLists[0] contain the required object to be databound with UI data
                            SilverBusinessEntity linkedEntity = businessEntity.LinkedLists[0][0];

                            // The key is the ValueToString of the single found entity; for
                            // example, a linked entity with key 7 adds "7". Zero or several
                            // matches add nothing for this entity, so the keys from other entities
                            // stand alone in the result.
                            keyValues.Add(linkedEntity.Data.KeyProperty.ValueToString);
                        }
                        else
                        {
                            // if found more or no entities then no need for it, main BE is enough
                            linked.LinkedLists.Remove(linked.LinkedLists[0]);
                        }

                        break;

                    default:
                        // The message names both the unrecognised behavior and the entity's
                        // configuration name, so the misconfigured entity can be traced. The loop
                        // then continues with the next entity.
                        errors.Add(new Core.Error("Unsupported behaviour [" + businessEntity.InstanceBehavior + "] specified for SilverBusinessEntity [" + businessEntity.Configuration.Name + "]"));
                        break;
                } // switch


            } // foreach business entity
            // The collected keys are returned even when errors were recorded. An empty list only
            // means that no entity produced a key, and the errors list has to be checked to learn
            // why.
            return keyValues;
        }

        /// <summary>
        /// Binds every entity for primaryKeyValue through the strategy each entity supplies, then
        /// prepares validation. Unlike DataBindKeys it returns nothing; results stay in the
        /// entities, the shared errors list and the signatureCollision flag.
        /// </summary>
        public void DataBind(string primaryKeyValue)
        {
            // this is the place, where we could establish the Main BE name
            if (selectedBusinessEntity == "")
                selectedBusinessEntity = BusinessEntities.Find(p => p.BehaviourIsMain).Configuration.Name;

            // Each strategy receives the controller's shared state: the main entity, the whole
            // collection, BusinessObjects, the selected entity name, session properties, the
            // errors list, the configuration store and retrievePer. signatureCollision is passed
            // by reference, so a strategy can change the controller's flag directly.
            // InstantiateSilverBusinessEntity and AddDebugMessage are passed as callbacks, so
            // strategies create entities and log through this controller. The selected name is
            // resolved before the loop, and only an empty string is replaced by the main entity's
            // configuration name; a null value is passed through unchanged.
            foreach (SilverBusinessEntity businessEntity in BusinessEntities)
            {
                // doesn`t matter what BE we use, but we DO need to perform Databinding, because
                // in the case of Linked BE we need all non-foreign key data to perform
                // search in linked tables.
                // it is assumed, that all hierachy objects have the same structure / amount of properties
                // because they are the mapping of the same class.
                // Therefore Strategy for strategies:
                // if BE has not the same structure as Main BE - we could just replace all properties
                // by their names!
                businessEntity.GetDataBindStrategy().Bind(businessEntity, MainBusinessEntity, BusinessEntities, BusinessObjects, primaryKeyValue,
                    selectedBusinessEntity, sessionSecurityProperties, errors, configurationStore, retrievePer, ref this.signatureCollision,
                    this.InstantiateSilverBusinessEntity, this.AddDebugMessage);

                // Pre-validation runs right after each entity's own bind and before the next
                // entity is bound, and only when that bind left a non-null key. An entity without
                // a key is bound but not pre-validated.
                if (businessEntity.Data.KeyProperty.Value != null)
                    businessEntity.Data.PreValidateMethods(); // when we call ValidateBusinessEntity, we need this for predecessors calculation / YN!
            }

            // Extended pre-validation runs once, after every entity has been bound, and it runs
            // even when no entity ended up with a key.
            PreValidateExtendedMethods();
        }
    }
}
