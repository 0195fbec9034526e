namespace Silver.WebServices
{
    /// <summary>
    /// Identifies the calling application instance to the web service; the client sends it with
    /// each request.
    /// </summary>
    public class WebrequestContext
    {
        public WebrequestContext(string instanceNumber, string instanceKey)
        {
            InstanceNumber = instanceNumber;
            InstanceKey = instanceKey;
        }

        public string InstanceNumber { get; set; }

        public string InstanceKey { get; set; }
    }
}
