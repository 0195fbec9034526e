namespace Silver.BusinessEntities
{
    /// <summary>
    /// The state an entity is in. The first commit names the same states in several spellings;
    /// those are aliases: Undefined is None, Create is New, and emEdit, Edition and Editing are
    /// Edit (an existing record being changed). ReadOnly is a record read back for display and
    /// Update a record being stored.
    /// </summary>
    public enum EditModes
    {
        None = 0,
        Undefined = None,
        ReadOnly = 1,
        New = 2,
        Create = New,
        Edit = 3,
        emEdit = Edit,
        Edition = Edit,
        Editing = Edit,
        Update = 4
    }

    /// <summary>
    /// How a list reads its rows. Automatic reads one page of the list's PageSize, or every row
    /// when the list has no page size.
    /// </summary>
    public enum BusinessObjectFetchMode
    {
        Automatic
    }

    /// <summary>
    /// What a list read produces: Entities fills the list with one entity a row.
    /// </summary>
    public enum SilverBusinessEntityListFetchResultReturnType
    {
        Entities
    }
}
