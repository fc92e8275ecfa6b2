using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Shared SSRF hardening for Nexus outbound HTTP.
    /// </summary>
    internal static class SsrfGuard
    {
        /// <summary>
        /// False when the runtime has no SocketsHttpHandler with ConnectCallback; callers then rely
        /// only on the pre-request and per-redirect checks.
        /// </summary>
        internal static bool ConnectTimeGuardAvailable => ConnectCallbackFactory.Value != null;

        /// <summary>
        /// Resolve the host and confirm that none of its addresses are private or reserved. Returns a
        /// description of the problem, or null when the host may be contacted.
        /// </summary>
        internal static async Task<string> ValidateHostNotPrivateAsync(Uri uri)
        {
            try
            {
                // A null result means the host may be contacted; any non-null string is a refusal
                // reason to show as is.
                return await IsPrivateAddressAsync(uri) ? "Blocked: '" + uri.Host + "' resolves to a private or reserved IP address." : null;
            }
            catch (SocketException)
            {
                return "Cannot resolve hostname: " + uri.Host;
            }
        }

        /// <summary>
        /// A URI is private when it names an internal address directly, or when any address it resolves to is.
        /// Checking every resolved address is what blocks DNS rebinding.
        /// </summary>
        internal static async Task<bool> IsPrivateAddressAsync(Uri uri)
        {
            // Uri.Host keeps the brackets of an IPv6 literal, which IPAddress.TryParse would
            // reject, so they are stripped first.
            if (IPAddress.TryParse(TrimBrackets(uri.Host), out var literal))
            {
                return IsPrivateOrReserved(literal);
            }

            var addresses = await Dns.GetHostAddressesAsync(uri.DnsSafeHost);
            return addresses.Any(IsPrivateOrReserved);
        }

        internal static bool IsPrivateOrReserved(IPAddress ip)
        {
            // Only the first three IPv4 bytes matter below, since no checked range is narrower
            // than /24.
            var bytes = ip.GetAddressBytes();

            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return IsPrivateOrReservedV4(bytes[0], bytes[1], bytes[2]);
            }

            if (ip.AddressFamily != AddressFamily.InterNetworkV6)
            {
                return true; // unknown family: fail closed
            }

            // IPv4-compatible ::a.b.c.d and IPv4-mapped ::ffff:a.b.c.d are judged by their IPv4 address.
            if (AllZero(bytes, 0, 10) && ((bytes[10] == 0 && bytes[11] == 0) || (bytes[10] == 0xFF && bytes[11] == 0xFF)))
            {
                return IsPrivateOrReservedV4(bytes[12], bytes[13], bytes[14]);
            }

            // IPv4-embedded 64:ff9b::/96 (only a.b.c.d in the last four bytes)
            if (bytes[0] == 0x00 && bytes[1] == 0x64 && bytes[2] == 0xFF && bytes[3] == 0x9B && AllZero(bytes, 4, 8))
            {
                return IsPrivateOrReservedV4(bytes[12], bytes[13], bytes[14]);
            }

            // 2002::/16 (6to4) -- the IPv4 address follows the prefix
            if (bytes[0] == 0x20 && bytes[1] == 0x02)
            {
                return IsPrivateOrReservedV4(bytes[2], bytes[3], bytes[4]);
            }

            if (bytes[0] == 0xFF)
            {
                return true; // multicast
            }

            if (bytes[0] == 0xFE && (bytes[1] & 0xC0) == 0x80)
            {
                return true; // link-local fe80::/10
            }

            if (bytes[0] == 0xFE && (bytes[1] & 0xC0) == 0xC0)
            {
                return true; // site-local fec0::/10
            }

            // The mask 0xFE makes fc and fd both match, covering the whole /7.
            if ((bytes[0] & 0xFE) == 0xFC)
            {
                return true; // unique-local fc00::/7
            }

            // Anything not matched, including global unicast, is allowed.
            return false;
        }

        private static bool IsPrivateOrReservedV4(byte a, byte b, byte c)
        {
            if (a == 0)
            {
                return true; // "this" network
            }

            if (a == 10)
            {
                return true; // 10.0.0.0/8
            }

            if (a == 100 && (b & 0xC0) == 0x40)
            {
                return true; // 100.64.0.0/10 carrier-grade NAT (also used by Tailscale)
            }

            if (a == 127)
            {
                return true; // 127.0.0.0/8 loopback
            }

            if (a == 169 && b == 254)
            {
                return true; // 169.254.0.0/16 link-local / cloud metadata
            }

            if (a == 172 && b >= 16 && b <= 31)
            {
                return true; // 172.16.0.0/12
            }

            if (a == 192 && b == 0 && c == 0)
            {
                return true; // 192.0.0.0/24 IETF protocol assignments
            }

            if (a == 192 && b == 168)
            {
                return true; // 192.168.0.0/16
            }

            if (a == 198 && (b == 18 || b == 19))
            {
                return true; // 198.18.0.0/15 benchmarking
            }

            // Covers every first byte from 224 to 255, including 255.255.255.255.
            return a >= 224; // 224.0.0.0/4 multicast and 240.0.0.0/4 reserved
        }

        private static bool AllZero(byte[] bytes, int start, int count)
        {
            for (var i = start; i < start + count; i++)
            {
                if (bytes[i] != 0)
                {
                    return false;
                }
            }

            return true;
        }

        private static string TrimBrackets(string host)
        {
            // Needs at least two characters so a lone "[" is not trimmed to a negative length.
            return host.Length > 1 && host[0] == '[' && host[host.Length - 1] == ']' ? host.Substring(1, host.Length - 2) : host;
        }

        /// <summary>Inner handler with redirects and cookies turned off.</summary>
        internal static HttpMessageHandler CreateInnerHandler()
        {
            var factory = ConnectCallbackFactory.Value;
            if (factory != null)
            {
                // Any failure building the reflected handler falls back to the portable one, which
                // has no connect-time check.
                try
                {
                    return factory();
                }
                catch (Exception)
                {
                    // Fall back to the portable handler.
                }
            }

            // Redirects must stay off here so SsrfProtectedHandler sees each Location and
            // validates it; cookies are off so state does not carry across hops.
            return new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                AllowAutoRedirect = false,
                UseCookies = false,
            };
        }

        // Built once per process. SocketsHttpHandler.ConnectCallback is not part of .NET Standard, so the
        // handler is taken from the runtime assembly and driven through reflection.
        private static readonly Lazy<Func<HttpMessageHandler>> ConnectCallbackFactory = new Lazy<Func<HttpMessageHandler>>(BuildConnectCallbackFactory);

        private static Func<HttpMessageHandler> BuildConnectCallbackFactory()
        {
            try
            {
                // throwOnError false lets older runtimes without the type return null instead of
                // throwing.
                var handlerType = typeof(HttpClientHandler).Assembly.GetType("System.Net.Http.SocketsHttpHandler", throwOnError: false);
                var callbackProperty = handlerType?.GetProperty("ConnectCallback");
                if (handlerType == null || callbackProperty == null)
                {
                    return null;
                }

                // Build a lambda matching the callback's delegate type that passes the context's endpoint and
                // initial request to ConnectAsync and wraps the resulting Task<Stream> in the return type.
                var callbackType = callbackProperty.PropertyType;
                var invoke = callbackType.GetMethod("Invoke");
                // The callback's first parameter is the connection context; its type is read from
                // the delegate so no compile-time reference is needed.
                var contextType = invoke.GetParameters()[0].ParameterType;

                var ctxParam = Expression.Parameter(contextType, "ctx");
                var ctParam = Expression.Parameter(typeof(CancellationToken), "ct");
                var connectCall = Expression.Call(
                    typeof(SsrfGuard).GetMethod(nameof(ConnectAsync), BindingFlags.NonPublic | BindingFlags.Static),
                    Expression.Property(ctxParam, "DnsEndPoint"),
                    // The originating request identifies proxy legs so they may connect locally.
                    Expression.Property(ctxParam, "InitialRequestMessage"),
                    ctParam);
                // The delegate returns ValueTask<Stream>, built here by wrapping the Task<Stream>
                // from ConnectAsync in its constructor.
                var taskCtor = invoke.ReturnType.GetConstructor(new[] { typeof(Task<Stream>) });
                var taskExpr = Expression.New(taskCtor, connectCall);
                var lambda = Expression.Lambda(callbackType, taskExpr, ctxParam, ctParam);

                // Compiled once and shared by every handler the factory creates.
                var callback = lambda.Compile();

                var decompression = handlerType.GetProperty("AutomaticDecompression");
                var allowRedirect = handlerType.GetProperty("AllowAutoRedirect");
                var useCookies = handlerType.GetProperty("UseCookies");

                return () =>
                {
                    // Each call yields a new handler configured the same way as the portable
                    // fallback, plus the connect callback.
                    var handler = (HttpMessageHandler)Activator.CreateInstance(handlerType);
                    decompression.SetValue(handler, DecompressionMethods.GZip | DecompressionMethods.Deflate);
                    allowRedirect.SetValue(handler, false);
                    useCookies.SetValue(handler, false);
                    callbackProperty.SetValue(handler, callback);
                    return handler;
                };
            }
            catch (Exception)
            {
                return null; // runtime rejected delegate shape or missing API: the action-time guard still applies
            }
        }

        /// <summary>
        /// Connect to the endpoint the handler is dialing, checking the very addresses the socket connects to,
        /// so a DNS rebind between an earlier check and the connection cannot reach an internal address.
        /// </summary>
        internal static async Task<Stream> ConnectAsync(DnsEndPoint endpoint, HttpRequestMessage initialRequest, CancellationToken cancellationToken)
        {
            var endpointHost = TrimBrackets(endpoint.Host);
            var origin = initialRequest?.RequestUri;
            // IdnHost gives the punycode form, the same form the handler dials, so the comparison
            // below does not misfire on international names.
            var originHost = origin == null ? null : TrimBrackets(origin.IdnHost);

            // When the dialed endpoint differs from the request's host, the connection goes to a proxy;
            // that leg is not checked here.
            var isProxyHop = originHost != null && !string.Equals(endpointHost, originHost, StringComparison.OrdinalIgnoreCase);

            // Literal addresses skip DNS so the checked address is exactly the one connected to.
            if (!IPAddress.TryParse(endpointHost, out var literal))
            {
                literal = null;
            }

            var addresses = literal != null ? new[] { literal } : await Dns.GetHostAddressesAsync(endpointHost).ConfigureAwait(false);
            if (addresses.Length == 0)
            {
                throw new HttpRequestException("Cannot resolve hostname: " + endpointHost);
            }

            // Proxy legs are exempt so a local proxy still works; the target host is still checked
            // when the request is made.
            if (!isProxyHop && addresses.Any(IsPrivateOrReserved))
            {
                throw new HttpRequestException("Blocked at connect time: '" + endpointHost + "' resolves to a private or reserved IP address.");
            }

            // The addresses checked above are the same array passed to ConnectAsync, so no second
            // lookup can return a different answer.
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                // Disposing the socket on cancellation aborts a pending connect, since this
                // ConnectAsync overload takes no token.
                using (cancellationToken.Register(() => socket.Dispose()))
                {
                    await socket.ConnectAsync(addresses, endpoint.Port).ConfigureAwait(false);
                }

                // A cancellation that races the completed connect must still surface as
                // cancellation, not as a live stream.
                cancellationToken.ThrowIfCancellationRequested();
                // The stream owns the socket, so disposing the stream closes it; the catch below
                // covers only failures before this hand-off.
                return new NetworkStream(socket, ownsSocket: true);
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }
    }
}
