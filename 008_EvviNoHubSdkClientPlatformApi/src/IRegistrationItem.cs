namespace EvviNo.Hub.Sdk.ClientPlatform.Api
{
    /// <summary>
    /// A registration that was sent to the server, as the client matches messages against it.
    /// </summary>
    public interface IRegistrationItem
    {
        string Id { get; }

        string Name { get; }

        MessageType MsgType { get; }

        NotifyType Notify { get; }

        bool RequiresAdminHandler { get; }

        bool RequiresAdminPublisher { get; }

        DataConditionRecord Condition { get; set; }

        bool NameMatches(string name);
    }
}
