using System.Data.Common;

using Silver.Core;
using Silver.Configuration;
using Silver.Core.Interfaces;

namespace Silver.BusinessControllers
{
}
