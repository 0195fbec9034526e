using System.Data.Common;

using Silver.Core;
using Silver.BusinessEntities;

namespace Silver.BusinessControllers
{
}
