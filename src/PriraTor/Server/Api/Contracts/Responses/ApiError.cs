/*
 * An error whose message is set once, by the constructor, and then read-only.
 */
namespace PriraTor.Server.Api.Contracts.Responses
{
    public class ApiError
    {
        public ApiError(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
