using System;
using System.Net;

namespace Cyritor.Shared.Classes
{
    /// <summary>
    /// A request the server answered with an error status.
    /// </summary>
    public class ApiRequestException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public ApiRequestException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }
}
