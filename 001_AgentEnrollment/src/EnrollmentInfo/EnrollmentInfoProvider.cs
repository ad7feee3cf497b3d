/*
 * Supplies enrollment identity values through one shared, lazily created instance. The bundle ids,
 * discovery HMAC and device type come from fields fixed when the instance is created, the device
 * UID is fetched on each call, and the serial number is not supported.
 */
using System;
using VPNCommon;

namespace AgentEnrollment.EnrollmentInfo
{
    public sealed class EnrollmentInfoProvider : IEnrollmentInfoProvider
    {
        private static readonly Log4Net Log = Log4Net.GetLogger();

        private static readonly object instanceLock = new object();
        private static EnrollmentInfoProvider instance = null;

        public static EnrollmentInfoProvider Instance
        {
            get
            {
                // The unlocked check skips locking once the instance exists, and the second check
                // inside the lock stops two racing threads from each creating an instance.
                if (instance == null)
                {
                    lock (instanceLock)
                    {
                        if (instance == null)
                        {
                            instance = new EnrollmentInfoProvider();
                        }
                    }
                }
                return instance;
            }
        }

        private string tunnelBundleId = "YOUR_TUNNEL_BUNDLE_ID";
        private string deviceDiscoveryBundleId = "YOUR_TUNNEL_BUNDLE_ID";
        private string deviceDiscoveryHMac = "YOUR_DEVICE_DISCOVERY_HMAC";
        private int deviceType = 12;

        public string GetBundleId()
        {
            return tunnelBundleId;
        }

        public int GetDeviceType()
        {
            return deviceType;
        }

        /// <summary>
        /// The UID is not stored in this class, so each call asks RegistryHelper again.
        /// </summary>
        public string GetDeviceUid()
        {
            return RegistryHelper.GetDeviceUdidFromRegistryV2();
        }

        /// <summary>
        /// Callers always get NotSupportedException here, so code working through the interface
        /// must not depend on this member.
        /// </summary>
        public string GetDeviceSerialNumber()
        {
            throw new NotSupportedException();
        }

        public string GetDeviceDiscoveryBundleId()
        {
            return deviceDiscoveryBundleId;
        }

        public string GetDeviceDiscoveryHMac()
        {
            return deviceDiscoveryHMac;
        }
    }
}
