namespace Silver.Configuration
{
    /// <summary>
    /// How a base entity takes part in creating and validating its business entity.
    /// </summary>
    public enum AddNewModes
    {
        Default,
        Synched,
        AddNewBusinessEntityWhenNotExist,
        UpdateNoInsert
    }

    public enum DeleteModes
    {
        Allowed,
        NotAllowed
    }

    public enum EntityVisibility
    {
        Visible,
        Hidden
    }

    public enum OrderDirectionEnum
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>
    /// Who owns a data domain identifier, which decides at which level it is authorized.
    /// </summary>
    public enum IdentifierOwner
    {
        Application,
        Solution,
        Session,
        Controller
    }

    /// <summary>
    /// Where a controller keeps its configuration between requests.
    /// </summary>
    public enum ConfigurationStore
    {
        Application,
        Session
    }
}
