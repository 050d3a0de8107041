/*
 * Describes a route server that can be started and stopped and that reports its status.
 */
namespace PriraTor.Server
{
    public enum ServerStatus
    {
        Started = 0,
        Stopped = 1
    };

    public interface IRouteServer
    {
        void Start();

        void Stop();

        ServerStatus Status { get; }
    }
}
