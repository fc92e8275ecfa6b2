/*
 * Checks outbound requests before they leave and follows redirects itself, on top of the inner
 * handler from SsrfGuard. The first request's URI, when set, and each redirect target are checked
 * for an http or https scheme and for private or reserved addresses before anything is sent. The
 * inner handler has auto-redirect turned off, so 3xx responses come back here and are re-validated
 * hop by hop.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Delegating handler that rejects requests to private/reserved IPs and follows redirects
    /// manually, re-validating each hop.
    /// </summary>
    internal sealed class SsrfProtectedHandler : DelegatingHandler
    {
        /// <summary>
        /// Caps followed hops; after five redirects the next 3xx response is returned to the caller
        /// as is, neither followed nor rejected.
        /// </summary>
        private const int MaxRedirects = 5;
        /// <summary>When true, redirects are followed and each hop is revalidated; when false, the redirect response is returned as is.</summary>
        public bool FollowRedirects { get; set; } = true;

        /// <summary>
        /// The inner handler has auto-redirect and cookies off, so 3xx responses reach SendAsync
        /// instead of being followed without a check.
        /// </summary>
        public SsrfProtectedHandler() : base(SsrfGuard.CreateInnerHandler()) { }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A request with no URI skips the pre-send check and goes straight to the inner
            // handler.
            if (request.RequestUri != null)
            {
                await ThrowIfBlockedAsync(request.RequestUri, "Request");
            }

            var response = await base.SendAsync(request, cancellationToken);
            if (!FollowRedirects)
            {
                return response;
            }

            var redirectCount = 0;
            while (IsRedirect(response.StatusCode) && redirectCount < MaxRedirects)
            {
                var location = response.Headers.Location;
                if (location == null)
                {
                    break;
                }

                // Resolve relative Location headers against the request URI.
                if (!location.IsAbsoluteUri && request.RequestUri != null)
                {
                    location = new Uri(request.RequestUri, location);
                }

                // The check runs before anything is sent to the new target, so a redirect to a
                // private host or a non-http scheme throws HttpRequestException.
                await ThrowIfBlockedAsync(location, "Redirect");

                response.Dispose();
                // Each hop is sent as a new GET carrying only the URL; the original method, body
                // and headers are not copied.
                request = new HttpRequestMessage(HttpMethod.Get, location);
                response = await base.SendAsync(request, cancellationToken);
                redirectCount++;
            }

            return response;
        }

        private static async Task ThrowIfBlockedAsync(Uri target, string what)
        {
            // Only http and https pass; file, ftp and any other scheme throw before a DNS lookup
            // is made.
            if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps)
            {
                throw new HttpRequestException(what + " to blocked scheme: " + target.Scheme);
            }

            // A SocketException from the DNS lookup inside SsrfGuard is not caught here and
            // reaches the caller.
            if (await SsrfGuard.IsPrivateAddressAsync(target))
            {
                throw new HttpRequestException(what + " to private/reserved IP blocked: " + target.Host);
            }
        }

        /// <summary>
        /// Only these five codes are followed; other 3xx codes, such as 300 and 304, are returned
        /// unchanged.
        /// </summary>
        private static bool IsRedirect(HttpStatusCode statusCode)
        {
            // 301/302/303/307/308
            return statusCode == HttpStatusCode.MovedPermanently
                || statusCode == HttpStatusCode.Redirect
                || statusCode == HttpStatusCode.SeeOther
                || statusCode == HttpStatusCode.TemporaryRedirect
                || (int)statusCode == 308;
        }
    }
}
