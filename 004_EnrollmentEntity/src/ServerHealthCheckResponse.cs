namespace Enrollment.Entity
{
    /// <summary>
    /// json sample:
    /// {
    /// "Version":"8.2.0.6780"
    /// }
    ///  </summary>
    public class ServerHealthCheckResponse
    {
        /// <summary>
        /// AirWatch server version
        /// </summary>
        public string Version { get; set; }
    }
}
