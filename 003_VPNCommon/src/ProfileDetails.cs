namespace VPNCommon
{
    /// <summary>
    /// Per-profile details that Configuration keeps by profile uuid.
    /// </summary>
    public class ProfileDetails
    {
    }
}
