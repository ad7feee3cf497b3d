namespace Enrollment.Entity
{
    /// <summary>
    ///  JSON sample
    ///   {
    ///	 "Header":{"SessionId":"e8095720-0b35-11e7-b4ae-68f728bd58bc"},
    ///	 "NextStep":{"Type":1},
    ///	 "GroupId":"GROUPID",
    ///	 "ServerUrl":"AIRWATCH-URL-SERVER"
    ///  }
    /// </summary>
    public class AutoDiscoveryResponseEntity
    {
        /// <summary>
        /// The header for each JSON request and response
        /// </summary>
        public Header Header { get; set; }
        /// <summary>
        /// The next step or the current step we are currently at
        /// </summary>
        public NextStep NextStep { get; set; }
        /// <summary>
        /// AirWatch group  Id
        /// </summary>
        public string GroupId { get; set; }
        /// <summary>
        /// AirWatch server url
        /// </summary>
        public string ServerUrl { get; set; }
    }
}
