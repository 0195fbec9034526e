using System.Data.Common;

using Silver.Core;
using Silver.Core.Interfaces;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.BusinessControllers
{
}
