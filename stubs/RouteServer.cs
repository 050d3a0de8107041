// Stand-in for the route server of the program that embeds this web service: Start and Stop
// change Status and nothing more.
namespace PriraTor.Server.Stubs
{
    public class RouteServer : IRouteServer
    {
        public ServerStatus Status { get; private set; } = ServerStatus.Stopped;

        public void Start()
        {
            Status = ServerStatus.Started;
        }

        public void Stop()
        {
            Status = ServerStatus.Stopped;
        }
    }
}
