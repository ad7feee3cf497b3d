namespace Enrollment.Entity
{
    /// <summary>
    /// A request the wizard hands on in place of a server answer; serialized, NextStep.Type names
    /// the request, as in the server's answers.
    /// </summary>
    public class WebHandlerRequest<T1, T2, T3, T4>
    {
        public WebHandlerRequest(T1 nextStep, T2 tokenUrl, T3 serverUrl, T4 groupId)
        {
            NextStep = nextStep;
            TokenUrl = tokenUrl;
            ServerUrl = serverUrl;
            GroupId = groupId;
        }

        public T1 NextStep { get; set; }
        public T2 TokenUrl { get; set; }
        public T3 ServerUrl { get; set; }
        public T4 GroupId { get; set; }
    }

    /// <summary>
    /// The type of a WebHandlerRequest.
    /// </summary>
    public class WebHandlerRequestType<T>
    {
        public WebHandlerRequestType(T requestType)
        {
            Type = requestType;
        }

        public T Type { get; set; }
    }
}
