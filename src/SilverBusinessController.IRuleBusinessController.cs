using System.Xml.Serialization;

using Silver.BusinessEntities;
using Silver.Core;
using Silver.Core.BaseProvider.Exceptions;
using Silver.Configuration;
using Silver.Core.Extensions;
using Silver.Rules.Factory;
using Silver.Rules.Interfaces;
using Silver.Security;
using Silver.Security.BaseAccess;
using Silver.Core.Enumerations;
using Silver.Configuration.OData;
using Silver.Core.Caching;
using HtmlAgilityPack;
using Silver.WebServices.Authorization;
using Silver.WebServices;
using Silver.BusinessControllers.Models;
using System.Security.Claims;
using Silver.Models.Interfaces.InternalServiceInfo;
using Silver.Security.Interfaces;

namespace Silver.BusinessControllers
{
    public partial class SilverBusinessController : IRuleBusinessController, IControllerMethods
    {
        /// <summary>
        /// A sibling controller of the same documents and security context, for a rule that acts
        /// on it; null without a factory.
        /// </summary>
        IRuleBusinessController IRuleBusinessController.GetController(string controllerName)
        {
            return BusinessControllerFactory?.Create(controllerName);
        }

        /// <summary>
        /// A new record of the named entity (the main one when no name is given) when keyValue is
        /// empty, else the stored record with that key, or null when there is none.
        /// </summary>
        IRuleBusinessEntity IRuleBusinessController.GetBusinessEntity(string businessEntityName, string keyValue)
        {
            SilverBusinessEntity sbe = string.IsNullOrEmpty(businessEntityName) ? MainBusinessEntity : GetBusinessEntityByName(businessEntityName);
            if (sbe == null) return null;
            IBusinessEntity businessEntity = InstantiateBusinessEntity(sbe.Configuration.Base, string.IsNullOrEmpty(keyValue));
            if (string.IsNullOrEmpty(keyValue)) return businessEntity;
            businessEntity.Fetch(keyValue, BusinessObjects);
            return businessEntity.Errors.Count == 0 && businessEntity.KeyProperty.Value != null ? businessEntity : null;
        }
    }
}
