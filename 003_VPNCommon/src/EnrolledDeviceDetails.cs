/*
 * Serializable record of a device enrollment. The constructor sets the server, group ID, user name
 * and last update time, while DeviceSerialNumber is set only through its property.
 */
using System;

namespace VPNCommon
{
    [Serializable]
    public class EnrolledDeviceDetails
    {
        public EnrolledDeviceDetails(string enrollmentServer, string groupId, string userName, DateTime lastUpdate)
        {
            EnrollmentServer = enrollmentServer;
            GroupID = groupId;
            UserName = userName;
            LastUpdateTime = lastUpdate;
        }

        public string EnrollmentServer { get; set; }

        public string GroupID { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string UserName { get; set; }
        public DateTime LastUpdateTime { get; set; }

        public override string ToString()
        {
            // EnrollmentServer and GroupID are trimmed but UserName is not. DeviceSerialNumber and
            // LastUpdateTime are left out of the text.
            return "ServerUrl=" + EnrollmentServer.Trim() + " GroupID=" + GroupID.Trim() + "UserName=" + UserName;
        }
    }
}
