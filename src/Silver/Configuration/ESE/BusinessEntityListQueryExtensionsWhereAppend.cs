namespace Silver.Configuration.ESE
{
    /// <summary>
    /// An ESE filter reads as an OleDB filter does, with its IN values and look-up.
    /// </summary>
    public class BusinessEntityListQueryExtensionsWhereAppend : OleDB.BusinessEntityListQueryExtensionsWhereAppend
    {
    }
}
