namespace Enrollment.Entity
{
    /// <summary>
    /// Response Entity while enrolling with or without email
    /// JSON SAMPLE:
    ///{
    ///"Header": {"SessionId":"e8095720-0b35-11e7-b4ae-68f728bd58bc"},
    ///"NextStep":{"Type":1}
    ///}
    /// </summary>
    public class EnrollmentResponse
    {
        /// <summary>
        /// Session Id
        /// </summary>
        public string SessionId { get; set; }
        /// <summary>
        /// THe Web Url to open to start the enrollment process
        /// </summary>
        public string EnrollUrl { get; set; }
        /// <summary>
        /// The success status
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// The description of the response for debuging purposes only
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Enrollment Response Json should be string
        /// </summary>
        public string JsonResponseString { get; set; }
        /// <summary>
        /// Is enrollment process completed?
        /// </summary>
        public bool EnrollmentComplete { get; set; }
    }
}
