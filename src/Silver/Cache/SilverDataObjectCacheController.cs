namespace Silver.Cache
{
    /// <summary>
    /// Data read once and reused by a controller, its entities and lists (look-up data sets, by
    /// a key that names what was read and how), until Clear: an entity refreshed or saved drops
    /// it so that the next read sees the stored data.
    /// </summary>
    public class SilverDataObjectCacheController
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();

        /// <summary>
        /// The object kept under the key, or null.
        /// </summary>
        public object Get(string key)
        {
            lock (items)
            {
                return items.TryGetValue(key, out object value) ? value : null;
            }
        }

        public void Set(string key, object value)
        {
            lock (items)
            {
                items[key] = value;
            }
        }

        public void Clear()
        {
            lock (items)
            {
                items.Clear();
            }
        }
    }
}
