/*
 * Interprets XML replies from the web service into results for the caller; every Process override
 * runs its base class's Process first and reads nothing further when that returns false. The
 * special-function responses copy the name/value pairs under ExtendedMethod/Properties into a
 * shared string dictionary, from which subclasses decode typed fields or which DomainRegistration
 * consumes. The controller responses fill a SilverBusinessController's entity lists and entities
 * from the Response/QueryString/Controller node. Process must run before the result getters are
 * read; until then the password and user getters hold empty strings or Guid.Empty.
 */
using System;
using System.Xml;
using System.Data.OleDb;
using System.Collections.Generic;

using Silver.Core;
using Silver.WebServices;
using Silver.Configuration;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// Base for replies to an ExtendedMethod operation; outputProperties collects the reply's
    /// property pairs for subclasses to decode after calling this Process.
    /// </summary>
    public class SpecialFunctionWebServiceResponse : EntityWebServiceResponseBase
    {
        /// <summary>
        /// Shared with subclasses and filled by Process; it is null only when the second
        /// constructor is given null, and then no properties are collected.
        /// </summary>
        protected Dictionary<string, string> outputProperties = null;

        public SpecialFunctionWebServiceResponse()
        {
            outputProperties = new Dictionary<string, string>();
        }

        /// <summary>
        /// The caller's dictionary is filled in place, so the caller sees the reply's properties
        /// directly; keys already in it collide with reply keys on Add.
        /// </summary>
        public SpecialFunctionWebServiceResponse(Dictionary<string, string> outputProperties)
        {
            this.outputProperties = outputProperties;
        }

        /// <summary>
        /// Returns true when the base parse succeeded and the performed operation was
        /// ExtendedMethod, even if executionResult is not "true", in which case no properties are
        /// added. Any other operation records an error in responseErrors and returns false.
        /// </summary>
        public override bool Process(XmlDocument responseDoc)
        {
            bool blnRetVal = false;

            if (base.Process(responseDoc))
            {
                if (this.performedOperation == "ExtendedMethod")
                {
                    // The XPath is relative to the document element, so the reply must nest
                    // Response/Message/BusinessEntity/ExtendedMethod directly under its root.
                    XmlNode xmlExecutionResult = responseDoc.DocumentElement.SelectSingleNode("Response/Message/BusinessEntity/ExtendedMethod/@executionResult");
                    // The comparison goes through ToLower, so "True" and "TRUE" also count as
                    // success.
                    if (xmlExecutionResult.Value.ToLower() == "true" && outputProperties != null)
                    {
                        XmlNodeList xmlProperties = responseDoc.DocumentElement.SelectNodes("Response/Message/BusinessEntity/ExtendedMethod/Properties/Property");

                        foreach (XmlNode xmlProperty in xmlProperties)
                        {
                            // Dictionary.Add throws ArgumentException when a key repeats, so each
                            // propertyName may appear once per reply. For example
                            // propertyName="UserID" propertyValue="42" becomes the entry UserID →
                            // "42", still as undecoded text.
                            outputProperties.Add(xmlProperty.Attributes["propertyName"].Value, xmlProperty.Attributes["propertyValue"].Value);
                        }
                    }

                    blnRetVal = true;
                }
                else
                {
                    responseErrors.Add(new Error("SpecialFunctionWebServiceResponse: Operation node ExtendedMethod is missing."));
                }
            }

            return blnRetVal;
        }
    }

    /// <summary>
    /// Copies the success and failure URLs of an extended method call onto the runtime method
    /// object; unlike SpecialFunctionWebServiceResponse it does not check which operation was
    /// performed.
    /// </summary>
    public class ExtendedMethodWebServiceResponse : EntityWebServiceResponseBase
    {
        private BusinessControllerExtendedMethod runtimeMethod = null;

        public ExtendedMethodWebServiceResponse(BusinessControllerExtendedMethod runtimeMethod)
        {
            this.runtimeMethod = runtimeMethod;
        }

        /// <summary>
        /// Returns true only when executionResult is "true" in any letter case; otherwise
        /// SuccessUrl, FailureUrl and the method's Errors are left as they were.
        /// </summary>
        public override bool Process(XmlDocument responseDoc)
        {
            bool blnRetVal = false;

            if (base.Process(responseDoc))
            {
                XmlNode xmlExecutionResult = responseDoc.DocumentElement.SelectSingleNode("Response/Message/BusinessEntity/ExtendedMethod/@executionResult");

                if (xmlExecutionResult.Value.ToLower() == "true")
                {
                    XmlNodeList xmlProperties = responseDoc.DocumentElement.SelectNodes("Response/Message/BusinessEntity/ExtendedMethod/Properties/Property");

                    foreach (XmlNode xmlProperty in xmlProperties)
                    {
                        // Matches on the propertyName attribute; other properties are ignored.
                        switch (xmlProperty.Attributes["propertyName"].Value)
                        {
                            case "successUrl":
                                {
                                    runtimeMethod.SuccessUrl = xmlProperty.Attributes["propertyValue"].Value;
                                    break;
                                }
                            case "failureUrl":
                                {
                                    runtimeMethod.FailureUrl = xmlProperty.Attributes["propertyValue"].Value;
                                    break;
                                }
                        }
                    }

                    // The operation errors are handed to the runtime method only on this success
                    // branch, so a false execution result passes none of them on.
                    runtimeMethod.Errors.AddRange(operationErrors);

                    blnRetVal = true;
                }
            }

            return blnRetVal;
        }
    }

    /// <summary>
    /// Runs the ExtendedMethod parse, then hands the collected pairs to DomainRegistration, whose
    /// keys follow its solution|domain|identifier form and whose values must be "true" to count as
    /// registered.
    /// </summary>
    public class RegisterDomainsWebServiceResponse : SpecialFunctionWebServiceResponse
    {
        private DomainRegistration domainRegistration = null;

        public RegisterDomainsWebServiceResponse(DomainRegistration domainRegistration)
        {
            // Gives this response its own empty dictionary, so each instance collects only the
            // properties of its own reply.
            outputProperties = new Dictionary<string, string>();
            this.domainRegistration = domainRegistration;
        }

        public override bool Process(XmlDocument responseDoc)
        {
            if (base.Process(responseDoc))
            {
                // Example: properties {"Sales|OleDB|Orders": "true", "Sales|Crm|Items": "pending"}
                // register the first key, turn the second into an error, and make RegisterDomains
                // return false, so this Process returns false too.
                if (this.domainRegistration.RegisterDomains(this.outputProperties))
                {
                    return true;
                }
                else
                {
                    // The registration's errors are copied into OperationErrors so callers that
                    // inspect only this response still see which domains failed;
                    // DomainRegistration clears its own list on its next call.
                    this.OperationErrors.AddRange(this.domainRegistration.Errors);
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Decodes the outputs of a user password reset into typed getters.
    /// </summary>
    public class ResetUserPasswordWebServiceResponse : SpecialFunctionWebServiceResponse
    {
        private Guid passwordReset = Guid.Empty;
        private string userID = "";
        private string userName = "";
        private string emailAddress = "";
        private string solutionName = "";

        public ResetUserPasswordWebServiceResponse()
        {

        }

        /// <summary>
        /// Each of the five keys is decoded with Utils.XmlDecode when present and reset to its
        /// default when absent, so a reply with a false executionResult, which leaves the
        /// dictionary empty, yields Guid.Empty and empty strings. A failed base parse returns false
        /// and keeps the fields from any earlier call.
        /// </summary>
        public override bool Process(System.Xml.XmlDocument responseDoc)
        {
            if (base.Process(responseDoc))
            {
                // The "guid" type name tells XmlDecode what to produce, and the result is cast to
                // Guid, so the decoded object must be a Guid for the cast to succeed.
                if (outputProperties.ContainsKey("PasswordReset"))
                    passwordReset = (Guid)Utils.XmlDecode(outputProperties["PasswordReset"], "guid");
                else
                    passwordReset = Guid.Empty;

                if (outputProperties.ContainsKey("UserID"))
                    userID = (string)Utils.XmlDecode(outputProperties["UserID"], "string");
                else
                    userID = "";

                if (outputProperties.ContainsKey("UserName"))
                    userName = (string)Utils.XmlDecode(outputProperties["UserName"], "string");
                else
                    userName = "";

                if (outputProperties.ContainsKey("EmailAddress"))
                    emailAddress = (string)Utils.XmlDecode(outputProperties["EmailAddress"], "string");
                else
                    emailAddress = "";

                if (outputProperties.ContainsKey("SolutionName"))
                    solutionName = (string)Utils.XmlDecode(outputProperties["SolutionName"], "string");
                else
                    solutionName = "";

                return true;
            }
            else
                return false;
        }

        public Guid PasswordReset { get { return passwordReset; } }
        public string UserID { get { return userID; } }
        public string UserName { get { return userName; } }
        public string EmailAddress { get { return emailAddress; } }
        public string SolutionName { get { return solutionName; } }
    }

    /// <summary>
    /// Same decode pattern as the user reset, for a profile: ProfileID, PasswordReset and
    /// EmailAddress, each set to its default when its key is missing.
    /// </summary>
    public class ResetProfilePasswordWebServiceResponse : SpecialFunctionWebServiceResponse
    {
        private Guid profileID = Guid.Empty;
        private Guid passwordReset = Guid.Empty;
        private string emailAddress = "";

        public ResetProfilePasswordWebServiceResponse()
        {

        }

        public override bool Process(System.Xml.XmlDocument responseDoc)
        {
            if (base.Process(responseDoc))
            {
                if (outputProperties.ContainsKey("ProfileID"))
                    profileID = (Guid)Utils.XmlDecode(outputProperties["ProfileID"], "guid");
                else
                    profileID = Guid.Empty;

                if (outputProperties.ContainsKey("PasswordReset"))
                    passwordReset = (Guid)Utils.XmlDecode(outputProperties["PasswordReset"], "guid");
                else
                    passwordReset = Guid.Empty;

                if (outputProperties.ContainsKey("EmailAddress"))
                    emailAddress = (string)Utils.XmlDecode(outputProperties["EmailAddress"], "string");
                else
                    emailAddress = "";

                return true;
            }
            else
                return false;
        }

        public Guid ProfileID { get { return profileID; } }
        public Guid PasswordReset { get { return passwordReset; } }
        public string EmailAddress { get { return emailAddress; } }
    }

    /// <summary>
    /// Decodes the identifiers returned after a user is created.
    /// </summary>
    public class CreateUserWebServiceResponse : SpecialFunctionWebServiceResponse
    {
        private Guid userID = Guid.Empty;
        private string userHID = "";
        private string accessControllerType = "";

        public CreateUserWebServiceResponse()
        {

        }

        public override bool Process(System.Xml.XmlDocument responseDoc)
        {
            if (base.Process(responseDoc))
            {
                // The reply key is SilverUserID while the getter is UserID; renaming the key on
                // either side breaks the match and leaves Guid.Empty.
                if (outputProperties.ContainsKey("SilverUserID"))
                    userID = (Guid)Utils.XmlDecode(outputProperties["SilverUserID"], "guid");
                else
                    userID = Guid.Empty;

                if (outputProperties.ContainsKey("UserHID"))
                    userHID = (string)Utils.XmlDecode(outputProperties["UserHID"], "string");
                else
                    userHID = "";

                if (outputProperties.ContainsKey("AccessControllerType"))
                    accessControllerType = (string)Utils.XmlDecode(outputProperties["AccessControllerType"], "string");
                else
                    accessControllerType = "";

                return true;
            }
            else
                return false;
        }

        public Guid UserID { get { return userID; } }
        public string UserHID { get { return userHID; } }
        public string AccessControllerType { get { return accessControllerType; } }
    }

    /// <summary>
    /// Adds no fields: success is the ExtendedMethod result of the base class, and any returned
    /// properties stay in outputProperties.
    /// </summary>
    public class ExpireUserWebServiceResponse : SpecialFunctionWebServiceResponse
    {
        public ExpireUserWebServiceResponse()
        {

        }
    }

    /// <summary>
    /// Base for replies that describe a SilverBusinessController; the controller supplies the new
    /// entity instances while lists are filled.
    /// </summary>
    public abstract class ControllerWebServiceResponseBase : WebServiceResponseBase
    {
        protected SilverBusinessController businessController = null;

        public ControllerWebServiceResponseBase(SilverBusinessController controller)
        {
            businessController = controller;
        }

        public override bool Process(System.Xml.XmlDocument responseDoc)
        {
            if (base.Process(responseDoc))
            {
                return true;
            }

            // A failed base parse is reported, so subclasses leave a failed reply unread.
            return false;
        }

        /// <summary>
        /// Fills a list from one list node: paging attributes first, then the three parallel
        /// collections are emptied and rebuilt with one entry per Items/Item, in reply order. Any
        /// exception, such as a missing pageSize or id attribute, is caught, recorded in
        /// responseErrors and makes the result false, keeping whatever was filled before it.
        /// </summary>
        protected bool ProcessSilverBusinessEntityList(SilverBusinessEntityList silverBusinessEntityList, System.Xml.XmlDocument responseDoc, System.Xml.XmlNode nodSilverBusinessEntityList)
        {
            bool blnRetVal = true;

            try
            {
                // Populate the main search list from the response message
                if (nodSilverBusinessEntityList.Attributes["uiName"] != null)
                    silverBusinessEntityList.Configuration.UiName = nodSilverBusinessEntityList.Attributes["uiName"].Value;

                // pageSize, pageIndex, pageCount and selectCount are required and decoded as int;
                // only uiName is optional.
                silverBusinessEntityList.Base.PageSize = (int)Utils.XmlDecode(nodSilverBusinessEntityList.Attributes["pageSize"].Value, "int");
                silverBusinessEntityList.Base.PageIndex = (int)Utils.XmlDecode(nodSilverBusinessEntityList.Attributes["pageIndex"].Value, "int");
                silverBusinessEntityList.Base.PageCount = (int)Utils.XmlDecode(nodSilverBusinessEntityList.Attributes["pageCount"].Value, "int");
                silverBusinessEntityList.Base.SelectCount = (int)Utils.XmlDecode(nodSilverBusinessEntityList.Attributes["selectCount"].Value, "int");

                // The list, its Base and BusinessEntityPropertiesList stay in step: each item adds
                // one entry to all three at the end of the loop.
                silverBusinessEntityList.Clear();
                silverBusinessEntityList.Base.Clear();
                silverBusinessEntityList.BusinessEntityPropertiesList.Clear();

                // go through the columns and store a list of column names
                List<string> columns = new List<string>();
                // Column order matters: the i-th Property of every item is matched to the i-th
                // Column, not by name.
                XmlNodeList xmlColumns = nodSilverBusinessEntityList.SelectNodes("Columns/Column");
                for (int i = 0; i < xmlColumns.Count; i++)
                {
                    columns.Add(xmlColumns[i].Attributes["name"].Value);
                }

                if (silverBusinessEntityList.Configuration.EntityConfiguration != null)
                {
                    XmlNodeList xmlBusinessEntities = nodSilverBusinessEntityList.SelectNodes("Items/Item");
                    foreach (XmlNode nodBusinessItem in xmlBusinessEntities)
                    {

                        // Each item is a new entity created by the controller from the list's
                        // entity configuration, so no earlier instance is reused.
                        SilverBusinessEntity item = businessController.InstantiateSilverBusinessEntity(silverBusinessEntityList.Configuration.EntityConfiguration);

                        XmlNode xmlId = nodBusinessItem.Attributes["id"];
                        XmlNode xmlEntityIdentifier = nodBusinessItem.Attributes["entityIdentifier"];
                        XmlNodeList xmlProperties = nodBusinessItem.SelectNodes("Properties/Property");

                        // read and set the key property
                        item.Data.KeyProperty.Value = Utils.XmlDecode(xmlId.Value, item.Data.KeyProperty.Mapping.DataType);

                        // read and set the visible properties
                        for (int i = 0; i < columns.Count; i++)
                        {
                            // Example: columns [Name, City] and an item whose Properties are [p0,
                            // p1] put p0 into Name and p1 into City; a column with no matching
                            // entity property skips its Property but still uses up its position.
                            BusinessEntityProperty entityProperty = item.Data.FindBusinessEntityProperty(columns[i]);
                            if (entityProperty != null)
                            {
                                // value and lookUpValue are each optional; an absent attribute
                                // leaves that part of the property as the new entity created it.
                                if (xmlProperties[i].Attributes["value"] != null)
                                    entityProperty.Value = Utils.XmlDecode(xmlProperties[i].Attributes["value"].Value, entityProperty.Mapping.DataType);

                                if (xmlProperties[i].Attributes["lookUpValue"] != null)
                                    entityProperty.LookUpValue = xmlProperties[i].Attributes["lookUpValue"].Value;
                            }
                        }

                        silverBusinessEntityList.Add(item);
                        silverBusinessEntityList.Base.Add(item.Data);
                        silverBusinessEntityList.BusinessEntityPropertiesList.Add(item.Data.Properties);
                    }
                }
                else
                {
                    // Without an entity configuration no items can be created, so the list stays
                    // empty after the clears above and false is returned.
                    responseErrors.Add(new Error("WebServiceResponse: SilverBusinessEntityConfiguration missing for " + silverBusinessEntityList.Configuration.Name));
                    blnRetVal = false;
                }
            }
            catch (Exception e)
            {
                responseErrors.Add(new Error(e.Message));
                blnRetVal = false;
            }

            return blnRetVal;
        }

        /// <summary>
        /// Both helpers resolve XPaths under the document element; ControllerChildNode(doc,
        /// "MainList") looks up Response/QueryString/Controller/MainList and returns null when it
        /// is absent.
        /// </summary>
        protected XmlNode ControllerNode(System.Xml.XmlDocument responseDoc)
        {
            return responseDoc.DocumentElement.SelectSingleNode("Response/QueryString/Controller");
        }

        protected XmlNode ControllerChildNode(System.Xml.XmlDocument responseDoc, string xpath)
        {
            return responseDoc.DocumentElement.SelectSingleNode("Response/QueryString/Controller/" + xpath);
        }
    }

    /// <summary>
    /// Loads a search result list from the MainList node of a controller reply.
    /// </summary>
    public class SearchEntitiesWebServiceResponse : ControllerWebServiceResponseBase
    {
        private SilverBusinessEntityList silverBusinessEntityList = null;

        /// <summary>
        /// Builds a fresh list from the configuration of the controller's MainList, so the
        /// controller's own MainList is not filled.
        /// </summary>
        public SearchEntitiesWebServiceResponse(SilverBusinessController controller) :
            base(controller)
        {
            silverBusinessEntityList = controller.InstantiateSilverBusinessEntityList(controller.MainList.Configuration);
        }

        /// <summary>
        /// Fills the given list in place instead of a new one.
        /// </summary>
        public SearchEntitiesWebServiceResponse(SilverBusinessController controller, SilverBusinessEntityList silverBusinessEntityList) :
            base(controller)
        {
            this.silverBusinessEntityList = silverBusinessEntityList;
        }

        /// <summary>
        /// Returns true whenever the base parse succeeded; a missing or differently named MainList,
        /// and failures inside ProcessSilverBusinessEntityList, show up only in responseErrors, so
        /// callers must check those.
        /// </summary>
        public override bool Process(System.Xml.XmlDocument responseDoc)
        {
            if (base.Process(responseDoc))
            {
                // Locate the search list from the response message
                XmlNode xmlMainList = ControllerChildNode(responseDoc, "MainList");
                if (xmlMainList != null)
                {
                    // The reply's list name must equal the configured list name; otherwise the
                    // list is left untouched.
                    if (xmlMainList.Attributes["name"].Value == silverBusinessEntityList.Configuration.Name)
                    {
                        silverBusinessEntityList.Clear();
                        silverBusinessEntityList.Base.Clear();
                        silverBusinessEntityList.BusinessEntityPropertiesList.Clear();
                        ProcessSilverBusinessEntityList(silverBusinessEntityList, responseDoc, xmlMainList);
                    }
                    else
                    {
                        responseErrors.Add(new Error("SearchEntitiesWebServiceResponse: MainList name conflict"));
                    }
                }
                else
                {
                    responseErrors.Add(new Error("SearchEntitiesWebServiceResponse: MainList not found"));
                }

                return true;
            }
            else
                return false;
        }

        public SilverBusinessEntityList SilverBusinessEntityList
        {
            get { return silverBusinessEntityList; }
        }
    }

    /// <summary>
    /// Fills the controller's business entities, and their linked lists, from the Controller node
    /// of an extended retrieve reply.
    /// </summary>
    public class ExtendedRetrieveWebServiceResponse : ControllerWebServiceResponseBase
    {
        private SilverBusinessController controller = null;

        public ExtendedRetrieveWebServiceResponse(SilverBusinessController controller) : base(controller)
        {
            this.controller = controller;
        }

        public override bool Process(System.Xml.XmlDocument responseDoc)
        {
            if (base.Process(responseDoc))
            {
                // A reply with no Controller node, or one naming a different controller, fills
                // nothing yet still returns true.
                if (controller != null)
                {
                    XmlNode xmlController = ControllerNode(responseDoc);
                    if (xmlController != null && xmlController.Attributes["name"].Value == controller.Configuration.Name)
                    {
                        XmlNodeList xmlBusinessEntities = xmlController.SelectNodes("BusinessEntities/BusinessEntity");

                        foreach (XmlNode nodBusinessEntity in xmlBusinessEntities)
                        {
                            // Entities are matched by configuration name; List.Find takes the
                            // first match, and a BusinessEntity node with no matching entity is
                            // skipped.
                            SilverBusinessEntity entity = controller.BusinessEntities.Find(p => {
                                return p.Configuration.Name == nodBusinessEntity.Attributes["name"].Value;
                            });

                            if (entity != null)
                            {
                                // Set the key value
                                entity.Data.KeyProperty.Value = nodBusinessEntity.Attributes["id"].Value;

                                XmlNodeList nodProperties = nodBusinessEntity.SelectNodes("Properties/Property");
                                foreach (XmlNode nodProperty in nodProperties)
                                {
                                    // Properties here are matched by name, unlike list items,
                                    // which match by column position; unknown names are ignored.
                                    BusinessEntityProperty property = entity.Data.FindBusinessEntityProperty(nodProperty.Attributes["name"].Value);

                                    if (property != null)
                                    {
                                        // The value attribute is required for a matched property;
                                        // labelText updates the mapping's label only when the
                                        // mapping has one.
                                        property.Value = Utils.XmlDecode(nodProperty.Attributes["value"].Value, property.Mapping.DataType);
                                        if (property.Mapping.Label != null && nodProperty.Attributes["labelText"] != null)
                                            property.Mapping.Label.LabelText = nodProperty.Attributes["labelText"].Value;

                                        if (nodProperty.Attributes["lookUpValue"] != null)
                                            property.LookUpValue = nodProperty.Attributes["lookUpValue"].Value;
                                    }
                                }

                                XmlNodeList nodLinkedLists = nodBusinessEntity.SelectNodes("LinkedLists/LinkedList");
                                foreach (XmlNode nodLinkedList in nodLinkedLists)
                                {
                                    // Linked lists are matched by name within the entity and
                                    // filled through ProcessSilverBusinessEntityList; its failures
                                    // show up in responseErrors rather than in this method's
                                    // return value.
                                    SilverBusinessEntityList list = entity.LinkedLists.Find(p => {
                                        return p.Configuration.Name == nodLinkedList.Attributes["name"].Value;
                                    });

                                    if (list != null)
                                    {
                                        // Populate the linked list from the response message
                                        ProcessSilverBusinessEntityList(list, responseDoc, nodLinkedList);
                                    }
                                }
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }
    }
}
