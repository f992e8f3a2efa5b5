using System;
using System.Net;

namespace Ixdalin.Events.Domain.Models
{
    /// <summary>
    /// Outcome of a save: OK for success, otherwise the status code and the exception that caused
    /// the failure.
    /// </summary>
    public class DomainResponse
    {
        private DomainResponse(HttpStatusCode statusCode, Exception exception)
        {
            StatusCode = statusCode;
            Exception = exception;
        }

        public static DomainResponse Success { get; } = new DomainResponse(HttpStatusCode.OK, null);

        public HttpStatusCode StatusCode { get; }

        public Exception Exception { get; }

        public static DomainResponse Failed(HttpStatusCode statusCode, Exception exception)
        {
            return new DomainResponse(statusCode, exception);
        }
    }
}
