namespace Silver.BusinessEntities
{
    /// <summary>
    /// A repeater of a template (&lt;SilverRepeater dataSourceName="" dataSourceType=""&gt;): its
    /// content is written once per entity of its DataSource, which the OnGetDataSource handler
    /// sets. DataSourceType "SilverBusinessEntity" names an entity, "LinkedList" a linked list of
    /// the entity of the enclosing repeater.
    /// </summary>
    public class SilverRepeater
    {
        public SilverRepeater(string dataSourceName, string dataSourceType)
        {
            DataSourceName = dataSourceName;
            DataSourceType = dataSourceType;
        }

        public string DataSourceName { get; }

        public string DataSourceType { get; }

        /// <summary>
        /// The rows; null (no rows) until a handler sets it.
        /// </summary>
        public List<IBusinessEntity> DataSource { get; set; }
    }

    public class SilverRepeaterEventArgs : EventArgs
    {
        public SilverRepeaterEventArgs(SilverRepeater silverRepeater)
        {
            SilverRepeater = silverRepeater;
        }

        public SilverRepeater SilverRepeater { get; }
    }

    /// <summary>
    /// Asks for the rows of a repeater; the sender is the template generator, whose
    /// SilverRepeaterStack holds the enclosing repeaters.
    /// </summary>
    public delegate void SilverRepeaterEventHandler(object sender, SilverRepeaterEventArgs e);
}
