/*
 * Categories of user as integer values; None is zero, the default for an unset UserType field.
 */
using System.Data.Common;
using System.Security.Claims;

using Silver.Core;
using Silver.WebServices;
using Silver.Configuration;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
    public enum UserType
    {
        None = 0,
        Anonymous = 1,
        Internal = 2,
        External = 3,
        Cunsumer = 4
    }
}
