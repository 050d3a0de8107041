/*
 * Holds the administrator password plus the authentication and document-queue settings objects
 * that ServiceContext reads when wiring up the web service.
 */
namespace PriraTor.Server.Web
{
    public class ServiceConfiguration
    {
        public string AdminPassword { get; set; }
        public Authentication.Internal.AuthenticationConfiguration Authentication { get; } = new Authentication.Internal.AuthenticationConfiguration();
        public DocumentQueues.DocumentQueuesConfiguration DocumentQueues { get; } = new DocumentQueues.DocumentQueuesConfiguration();
    }
}
