namespace Silver.BusinessEntities
{
    /// <summary>
    /// One condition on the rows a look-up returns: PropertyName Operator PropertyValue, where an
    /// empty Operator means equality.
    /// </summary>
    public class SilverLookUpFilter
    {
        public string PropertyName { get; set; } = "";

        public string PropertyValue { get; set; } = "";

        public string Operator { get; set; } = "";
    }

    public class SilverLookUpFilters : List<SilverLookUpFilter>
    {
    }
}
