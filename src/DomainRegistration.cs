using System.Data.Common;

using Silver.Core;
using Silver.Configuration;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
}
