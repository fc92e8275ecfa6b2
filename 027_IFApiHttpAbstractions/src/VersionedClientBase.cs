/*
 * Provides common plumbing for versioned HTTP API clients. It stamps each request with an
 * X-Api-Version header and a Bearer token, then resolves the request URI against the configured
 * base address. It reads JSON response bodies with one lazily built Newtonsoft settings object.
 * Derived clients override the virtual hooks to change the version, headers, request creation or
 * response handling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IF.Api.Http.Abstractions
{
    public abstract class VersionedClientBase : IVersionedApiClient
    {
        private readonly ApiClientConfiguration _configuration;
        private readonly Uri _baseAddress;

        public string BaseUrl => _configuration.BaseUrl;

        /// <summary>
        /// BaseUrl must be an absolute URI, because the Uri constructor throws otherwise, so a bad
        /// configuration fails here and not on each request.
        /// </summary>
        protected VersionedClientBase(ApiClientConfiguration configuration)
        {
            _configuration = configuration;
            _baseAddress = new Uri(configuration.BaseUrl, UriKind.Absolute);
        }

        /// <summary>
        /// Sent as the X-Api-Version header; derived clients override this to target another API
        /// version.
        /// </summary>
        public virtual string Version => "1.0";

        protected static void UpdateJsonSerializerSettings(JsonSerializerSettings settings)
        {
        }

        /// <summary>
        /// Built once on first use and shared by every instance of every derived client.
        /// </summary>
        private static readonly Lazy<JsonSerializerSettings> _jsonSerializerSettings = new(() =>
        {
            var settings = new JsonSerializerSettings();
            UpdateJsonSerializerSettings(settings);
            return settings;
        });

        protected JsonSerializerSettings JsonSerializerSettings => _jsonSerializerSettings.Value;

        protected readonly record struct ObjectResponseResult<T>(T Object, string Text);

        protected virtual async Task<ObjectResponseResult<T>> ReadObjectResponseAsync<T>(HttpResponseMessage response,
            IReadOnlyDictionary<string, IEnumerable<string>> headers, CancellationToken cancellationToken)
        {
            // A missing response or body yields default, so callers get a default Object and a
            // null Text instead of an exception.
            if (response?.Content == null)
                return default;

            var text = await ReadAsStringAsync(response.Content, cancellationToken).ConfigureAwait(false);
            try
            {
                return new ObjectResponseResult<T>(JsonConvert.DeserializeObject<T>(text, JsonSerializerSettings), text);
            }
            catch (JsonException exception)
            {
                throw new ApiException("Could not deserialize the response body as " + typeof(T).FullName + ".",
                    (int)response.StatusCode, text, headers, exception);
            }
        }

        protected static Task<string> ReadAsStringAsync(HttpContent content, CancellationToken cancellationToken)
        {
            return content.ReadAsStringAsync(cancellationToken);
        }

        protected static string ConvertToString(object value, CultureInfo cultureInfo)
        {
            // Writes booleans as lowercase true/false where Convert.ToString gives True/False, and
            // maps null to an empty string. Everything else is formatted with the given culture,
            // so 1.5 under de-DE becomes 1,5.
            return value switch
            {
                null => "",
                bool flag => flag ? "true" : "false",
                _ => Convert.ToString(value, cultureInfo)
            };
        }

        protected virtual void AddAccessToken(HttpRequestMessage request)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _configuration.AccessToken);
        }

        protected virtual void AddVersion(HttpRequestMessage request)
        {
            request.Headers.Add("X-Api-Version", Version);
        }

        protected virtual Task<HttpRequestMessage> CreateHttpRequestMessageAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(new HttpRequestMessage());
        }

        protected virtual Task PrepareRequestAsync(HttpClient client, HttpRequestMessage request, StringBuilder urlBuilder,
            CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.CompletedTask;
        }

        protected virtual Task PrepareRequestAsync(HttpClient client, HttpRequestMessage request, string url,
            CancellationToken cancellationToken = new CancellationToken())
        {
            AddVersion(request);
            AddAccessToken(request);
            request.RequestUri = new Uri(_baseAddress, request.RequestUri);

            return Task.CompletedTask;
        }

        protected virtual Task ProcessResponseAsync(HttpClient client, HttpResponseMessage response, 
            CancellationToken cancellationToken = new CancellationToken())
        {
            return Task.CompletedTask;
        }
    }
}
