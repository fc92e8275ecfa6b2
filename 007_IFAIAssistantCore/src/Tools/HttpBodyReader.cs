using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// A byte ceiling on how much of an HTTP body one read holds.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <c>HttpContent.ReadAsStringAsync</c> buffers the whole body before anything else in the tool sees it,
    /// which runs out of memory on a chunked endpoint that never ends. A bounded read keeps at most
    /// <c>maxBytes</c> bytes on the heap and stops reading part way. A body of exactly the ceiling is not
    /// reported as cut, which is why the read pulls one byte past it instead of relying on the buffer running out.
    /// </para>
    /// </remarks>
    internal static class HttpBodyReader
    {
        /// <summary>
        /// Reads at most <paramref name="maxBytes"/> of the response and decodes them in the response's declared
        /// encoding. The bool reports whether the body was cut at the ceiling.
        /// </summary>
        /// <returns>The body, and whether it was cut at the ceiling.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="maxBytes"/> is not positive.</exception>
        internal static async Task<(string text, bool truncated)> ReadTextAsync(
            HttpContent content, int maxBytes, CancellationToken cancellationToken)
        {
            // The ceiling must be positive.
            if (maxBytes <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxBytes));

            using var stream = await content.ReadAsStreamAsync().ConfigureAwait(false);

            // The buffer starts small and grows as bytes arrive, up to the ceiling.
            using var buffer = new MemoryStream();
            var chunk = new byte[16 * 1024];
            var truncated = false;

            while (true)
            {
                // Each read asks for at most the space left. With maxBytes 40,000, the reads are
                // 16,384, 16,384 and 7,232 bytes, then the one-byte probe.
                var remaining = maxBytes - (int)buffer.Length;

                // The buffer is full: one more byte answers whether the body was in fact cut.
                if (remaining <= 0)
                {
                    // The probed byte is discarded and never decoded; it only decides the flag.
                    truncated = await stream.ReadAsync(chunk, 0, 1, cancellationToken).ConfigureAwait(false) > 0;
                    break;
                }

                var read = await stream.ReadAsync(chunk, 0, Math.Min(chunk.Length, remaining), cancellationToken)
                                       .ConfigureAwait(false);
                // A stream that ends before the ceiling is reached is reported as not truncated.
                if (read == 0) break;

                buffer.Write(chunk, 0, read);
            }

            var encoding = ResolveEncoding(content);

            // The buffer is addressed directly rather than copied out with ToArray().
            return (encoding.GetString(buffer.GetBuffer(), 0, (int)buffer.Length), truncated);
        }

        /// <summary>
        /// A linked token source carrying the client's configured <see cref="HttpClient.Timeout"/>, as a
        /// deadline for reading the response body after <see cref="HttpCompletionOption.ResponseHeadersRead"/>.
        /// Dispose it when the body read ends.
        /// </summary>
        internal static CancellationTokenSource Deadline(HttpClient client, CancellationToken cancellationToken)
        {
            var source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // An infinite client timeout adds no deadline, so only the caller's token can end the
            // read.
            if (client.Timeout != Timeout.InfiniteTimeSpan)
                source.CancelAfter(client.Timeout);
            return source;
        }

        private static Encoding ResolveEncoding(HttpContent content)
        {
            // Surrounding quotes and spaces are stripped, so a quoted charset such as "utf-8" is
            // still recognised.
            var name = content.Headers.ContentType?.CharSet?.Trim('"', '\'', ' ');
            if (string.IsNullOrEmpty(name)) return Encoding.UTF8;

            try
            {
                return Encoding.GetEncoding(name);
            }
            catch (ArgumentException)
            {
                // An unrecognised CharSet is not fatal; the text is decoded as UTF-8.
                return Encoding.UTF8;
            }
        }
    }
}
