/*
 * Carries out one Create, Retrieve, Update, Delete or Search element on a controller's main entity
 * and writes the result into a SilverResponse. Answer sends Search down its own path, which writes
 * a paged MainList under QueryString; the other operations end in one Operation element carrying
 * the result and errors. The central flag chooses, at every step, between facade calls and calls
 * on the controller itself, and AddErrors pulls errors from the matching side. Values move between
 * XML strings and property values through Decode and Encode, by each property's mapping data type.
 * Errors gather in one list for the instance's whole life, so each operation uses its own
 * instance.
 */
using System.Xml;
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Core;

namespace Silver.Service
{
    /// <summary>
    /// One entity operation of a request (Request/BusinessEntity[@id]/{Create|Retrieve|Update|
    /// Delete|Search}/Properties/Property[@propertyName, @propertyValue]) on the controller's main
    /// entity. A central controller runs it through the facade, which grants the central store's
    /// privileged action; a solution controller runs it itself, under the session's rights.
    /// </summary>
    public class SilverEntityOperation
    {
        private readonly AccessControllerNewFacade facade;
        private readonly SilverBusinessController controller;
        private readonly bool central;
        /// <summary>
        /// Holds every error raised while one operation is answered: property, key and controller
        /// errors alike, in the order they were found.
        /// </summary>
        private readonly Errors errors = new Errors();

        public SilverEntityOperation(AccessControllerNewFacade facade, SilverBusinessController controller, bool central)
        {
            this.facade = facade;
            this.controller = controller;
            this.central = central;
        }

        /// <summary>
        /// Reads MainBusinessEntity.Data on every use, so after Create swaps in a new entity this
        /// returns that new entity.
        /// </summary>
        private IBusinessEntity Entity
        {
            get { return controller.MainBusinessEntity.Data; }
        }

        public void Answer(SilverResponse response, XmlNode xnOperation)
        {
            string operation = xnOperation.Name;
            // The key comes from the parent BusinessEntity's id attribute, and is "" when the
            // attribute is absent.
            string id = SilverRequestHandler.Text(xnOperation, "../@id");
            if (operation == "Search")
            {
                Search(response, xnOperation);
                return;
            }

            bool result;
            if (operation == "Create")
            {
                // A fresh entity is made from the main entity's base configuration and installed
                // as the main data before values are set, so both the facade path and Entity see
                // it.
                IBusinessEntity entity = controller.InstantiateBusinessEntity(controller.MainBusinessEntity.Configuration.Base, true);
                controller.MainBusinessEntity.Data = entity;
                // A key sent in the request is decoded by the key property's data type; without
                // one, the key stays as instantiation left it.
                if (id.Length > 0) entity.KeyProperty.Value = Decode(entity.KeyProperty, id);
                SetValues(entity, xnOperation, false);
                result = central ? facade.CreateEntity(controller, entity) : controller.Create(entity);
            }
            else
            {
                // Retrieve reads in EditModes.None; Update and Delete first read the record in
                // EditModes.Update and then act on it.
                result = Retrieve(id, operation == "Retrieve" ? EditModes.None : EditModes.Update);
                if (result && operation == "Update")
                {
                    // An unknown property name adds an error but does not stop the update of the
                    // properties that were found.
                    SetValues(Entity, xnOperation, false);
                    result = central ? facade.UpdateEntity(controller, false, false) : controller.Update(Entity, true, false);
                }
                else if (result && operation == "Delete")
                {
                    result = central ? facade.DeleteEntity(controller) : controller.Delete(Entity);
                }
            }
            // Collected after the operation so the Operation element carries facade, controller
            // and entity errors together.
            AddErrors();

            XmlElement xeOperation = response.Operation(Entity.Configuration.Name, operation, result, errors);
            // lastID returns the stored key, which for a create without @id is whatever key the
            // create left on the entity.
            if (result && operation == "Create") xeOperation.SetAttribute("lastID", Encode(Entity.KeyProperty));
            if (result && operation == "Retrieve")
            {
                XmlElement xeProperties = SilverResponse.Element(xeOperation, "Properties");
                // A retrieve answers every property of the entity, each named by its mapping's
                // property name.
                foreach (BusinessEntityProperty property in Entity.Properties) AddProperty(xeProperties, property, "name");
            }
        }

        /// <summary>
        /// Reads the record of that key into the main entity; a key that is not found leaves it
        /// empty and is no success, as in a central retrieve.
        /// </summary>
        private bool Retrieve(string id, EditModes editMode)
        {
            if (id.Length == 0)
            {
                errors.Add(new Error("No key (Request/BusinessEntity/@id) to find the record by."));
                return false;
            }
            // The central path decodes the key by its data type and lets the facade fetch the
            // record into the controller.
            if (central) return facade.RetrieveEntity(controller, Decode(Entity.KeyProperty, id), editMode);

            // The solution path fetches by the raw key text and then sets the edit mode by hand.
            Entity.Fetch(id, controller.BusinessObjects, null, false, true);
            Entity.EditMode = editMode;
            // Success needs no entity errors and a key that is filled after the fetch.
            return Entity.Errors.Count == 0 && Entity.KeyProperty.Value != null;
        }

        /// <summary>
        /// QueryString/Controller/MainList: the page of records that match, every property of the
        /// entity a column.
        /// </summary>
        private void Search(SilverResponse response, XmlNode xnSearch)
        {
            SilverBusinessEntity searchEntity = controller.MainBusinessEntity.MakeSearchEntity();
            SetValues(searchEntity.Data, xnSearch, true);
            // Without attributes, the first row is 0 and the page size is the facade's maximum
            // record count.
            int startRowIndex = Number(xnSearch, "@startRowIndex", 0);
            int pageSize = Number(xnSearch, "@pageSize", AccessControllerFacadeConstants.MAXIMUM_NUMBER_OF_RECORDS);

            SilverBusinessEntityList list;
            if (central)
            {
                list = facade.SearchEntities(controller, startRowIndex, pageSize);
            }
            else
            {
                list = controller.InstantiateSilverBusinessEntityList(controller.MainList.Configuration);
                list.GetEntities(controller.MainBusinessEntity, controller.BusinessObjects, startRowIndex, pageSize);
            }
            AddErrors();
            errors.AddRange(list.Errors);
            // A search writes no Operation element, so its errors go straight onto the response,
            // and any error, an unknown criterion included, stops before the list is written.
            response.AddErrors(errors);
            if (errors.Count > 0) return;

            XmlElement xeController = SilverResponse.Element(response.QueryString, "Controller", ("name", controller.Name));
            // Paging figures come from the list's Base after the fetch, so they describe the page
            // actually returned.
            XmlElement xeList = SilverResponse.Element(xeController, "MainList", ("name", list.Configuration.Name),
                ("pageSize", Utils.XmlEncode(list.Base.PageSize, "int")), ("pageIndex", Utils.XmlEncode(list.Base.PageIndex, "int")),
                ("pageCount", Utils.XmlEncode(list.Base.PageCount, "int")), ("selectCount", Utils.XmlEncode(list.Base.SelectCount, "int")));
            XmlElement xeColumns = SilverResponse.Element(xeList, "Columns");
            // Columns follow the search entity's property order, and each item below follows the
            // same order.
            foreach (BusinessEntityProperty property in searchEntity.Data.Properties) SilverResponse.Element(xeColumns, "Column", ("name", property.Mapping.PropertyName));
            XmlElement xeItems = SilverResponse.Element(xeList, "Items");
            foreach (SilverBusinessEntity item in list)
            {
                XmlElement xeProperties = SilverResponse.Element(SilverResponse.Element(xeItems, "Item", ("id", Encode(item.Data.KeyProperty))), "Properties");
                foreach (BusinessEntityProperty column in searchEntity.Data.Properties)
                {
                    // Each item value is looked up by column name; a missing property gets an
                    // empty Property element so that positions stay aligned with Columns.
                    BusinessEntityProperty property = item.Data.Property(column.Mapping.PropertyName);
                    if (property != null) AddProperty(xeProperties, property, null);
                    else SilverResponse.Element(xeProperties, "Property", ("value", ""));
                }
            }
        }

        /// <summary>
        /// The values sent, each on the property its name ("Base.Property" or "Property") names.
        /// An empty value is null; for a search, a property with neither value nor operator is
        /// no criterion.
        /// </summary>
        private void SetValues(IBusinessEntity entity, XmlNode xnOperation, bool search)
        {
            foreach (XmlNode xnProperty in xnOperation.SelectNodes("Properties/Property"))
            {
                string name = SilverRequestHandler.Text(xnProperty, "@propertyName");
                string value = SilverRequestHandler.Text(xnProperty, "@propertyValue");
                string searchOperator = SilverRequestHandler.Text(xnProperty, "@operator");
                // "Base.Property" names are tried first against properties mapped from a base
                // entity, so "B.P" matches the property P whose base entity is named B; otherwise
                // the plain name is looked up.
                BusinessEntityProperty property = entity.Properties.Find(p => p.Mapping?.Base != null && p.Mapping.Base.BaseEntityName + "." + p.Mapping.PropertyName == name) ?? entity.Property(name);
                if (property == null)
                {
                    errors.Add(new Error("Unknown property '" + name + "'."));
                    continue;
                }
                // In a search, a property sent with neither value nor operator leaves its
                // criterion untouched.
                if (search && value.Length == 0 && searchOperator.Length == 0) continue;
                // An empty value is stored as null, through Decode.
                property.Value = Decode(property, value);
                if (!search) continue;
                property.SearchOperator = searchOperator;
                XmlNode xnRangeEnd = xnProperty.SelectSingleNode("@propertyRangeEndValue");
                // The range end is read only when the attribute is present; an empty one decodes
                // to null.
                if (xnRangeEnd != null) property.SearchRangeEndValue = Decode(property, xnRangeEnd.Value);
            }
        }

        private void AddErrors()
        {
            // The solution path merges controller and entity errors, and Distinct drops repeats by
            // Error's equality.
            if (central) errors.AddRange(facade.Errors);
            else errors.AddRange(controller.Errors.Concat(Entity.Errors).Distinct());
        }

        private static void AddProperty(XmlElement xeProperties, BusinessEntityProperty property, string nameAttribute)
        {
            XmlElement xeProperty = SilverResponse.Element(xeProperties, "Property");
            // Search items pass null, so their properties carry no name and rely on column order.
            if (nameAttribute != null) xeProperty.SetAttribute(nameAttribute, property.Mapping.PropertyName);
            xeProperty.SetAttribute("value", Encode(property));
            // The look-up value is written only when one is set.
            if (property.LookUpValue != null) xeProperty.SetAttribute("lookUpValue", property.LookUpValue.ToString());
        }

        private static object Decode(BusinessEntityProperty property, string value)
        {
            // Empty text is always null, before any data type is considered.
            return value.Length > 0 ? Utils.XmlDecode(value, property.Mapping.DataType) : null;
        }

        private static string Encode(BusinessEntityProperty property)
        {
            return Utils.XmlEncode(property.Value, property.Mapping.DataType);
        }

        private static int Number(XmlNode node, string xpath, int otherwise)
        {
            string text = SilverRequestHandler.Text(node, xpath);
            // An absent or empty attribute gives the fallback; otherwise the text is decoded as an
            // int.
            return text.Length > 0 ? (int)Utils.XmlDecode(text, "int") : otherwise;
        }
    }
}
