namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Values looked up by name.
    /// </summary>
    public interface IObjectMap
    {
        object GetValue(string name);
    }
}
