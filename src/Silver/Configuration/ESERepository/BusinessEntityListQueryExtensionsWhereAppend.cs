/*
 * Derives from BusinessEntityListQueryExtensionsWhereAppendBase without adding or overriding
 * anything.
 */
namespace Silver.Configuration.ESERepository
{
    public class BusinessEntityListQueryExtensionsWhereAppend : BusinessEntityListQueryExtensionsWhereAppendBase
    {
    }
}
