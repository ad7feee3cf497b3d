/*
 * Declares the enrollment values a provider must supply: bundle ids, device UID, type, serial
 * number and discovery HMAC.
 */
namespace AgentEnrollment
{
    internal interface IEnrollmentInfoProvider
    {
        string GetBundleId();
        string GetDeviceUid();
        int GetDeviceType();
        string GetDeviceSerialNumber();
        string GetDeviceDiscoveryBundleId();
        string GetDeviceDiscoveryHMac();
    }
}
