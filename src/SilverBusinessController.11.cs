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
    }
}
