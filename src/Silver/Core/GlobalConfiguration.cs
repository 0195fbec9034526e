namespace Silver.Core
{
    /// <summary>
    /// What the hosting application is working on now: the solution, and the business controller
    /// that the current page shows. The host sets it; page logs and the facade read it.
    /// </summary>
    public class GlobalConfiguration
    {
        public static GlobalConfiguration Instance { get; } = new GlobalConfiguration();

        public string SolutionName { get; set; }

        public string Controller { get; set; }

        public string ControllerID { get; set; }
    }

    /// <summary>
    /// The outcome of the last action a facade ran, for the page that shows it.
    /// </summary>
    public class SilverActionResult
    {
    }
}
