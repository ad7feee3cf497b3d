namespace Enrollment.Entity
{
    /// <summary>
    /// Header on each JSON request and response
    /// </summary>
    public class Header
    {
        /// <summary>
        /// Device Session Id
        /// </summary>
        public string SessionId { get; set; }
    }
}
