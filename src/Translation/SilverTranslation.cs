using System.Data.Common;

using Silver.Core;
using Silver.Configuration;

namespace Silver.BusinessControllers.Translation
{
}
