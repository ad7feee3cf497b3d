namespace EvviNo.Hub.Shared
{
    /// <summary>
    /// Base of the constants classes.
    /// </summary>
    public class CommonConstantsBase
    {
    }
}
