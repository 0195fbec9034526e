using System.Data.Common;

using Silver.Core;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Silver.BusinessControllers
{
}
