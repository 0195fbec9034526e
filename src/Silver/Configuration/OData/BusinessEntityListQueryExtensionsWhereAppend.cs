/*
 * Derives from BusinessEntityListQueryExtensionsWhereAppendBase without adding or overriding
 * anything.
 */
namespace Silver.Configuration.OData
{
    public class BusinessEntityListQueryExtensionsWhereAppend : BusinessEntityListQueryExtensionsWhereAppendBase
    {
    }
}
