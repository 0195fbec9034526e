namespace Silver.Cache
{
    /// <summary>
    /// PLACEHOLDER written with the entity model (issue 6, branch be) so that the entity types
    /// build; the data-object cache itself is written by the helper that owns Silver.Cache and
    /// replaces this file. It caches nothing: Clear has nothing to drop.
    /// </summary>
    public class SilverDataObjectCacheController
    {
        public void Clear()
        {
        }
    }
}
