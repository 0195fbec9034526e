using Silver.Core;

namespace Silver.Security
{
    /// <summary>
    /// The result of one basement call (a server function evaluated for a domain), kept for reuse.
    /// </summary>
    [Serializable]
    public class SilverBasementCallCacheItem
    {
        public string Name { get; set; }

        /// <summary>
        /// The function text that was evaluated.
        /// </summary>
        public string Query { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// False when the call could not be evaluated.
        /// </summary>
        public bool Valid { get; set; }

        public Errors Errors { get; set; } = new Errors();
    }

    /// <summary>
    /// The basement-call results of a controller.
    /// </summary>
    public class SilverBasementCallCache : List<SilverBasementCallCacheItem>
    {
    }
}
