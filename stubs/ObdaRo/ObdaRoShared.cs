// Stand-in for ObdaRoShared, the request and response types of the support-ticket server (ObdaRo).
namespace ObdaRoShared
{
    public class ObdaRoResponseError
    {
        public enum ObdaRoError { NoSupportAccount }

        public ObdaRoError ErrorType;
    }

    public class ObdaRoResponse
    {
        /// <summary>Null when the request succeeded.</summary>
        public ObdaRoResponseError Error;
    }

    public class LinkSupportAccountRequest
    {
        public string Email;
    }

    public class SubmitSupportTicketRequest
    {
        public string Subject;
        public string Message;
    }
}
