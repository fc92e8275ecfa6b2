/*
 * Sends typed HTTP calls for metric-storage and speech resources over a shared HttpClient and
 * turns each reply into a view model or an ApiException. Each async method gets a request from
 * CreateHttpRequestMessageAsync and, for PUT and POST, attaches a JSON body. It builds a relative
 * URL in a StringBuilder, runs the two PrepareRequestAsync hooks (first on the builder, then on
 * the final string) and only then calls SendAsync. Response and content headers are merged into
 * one dictionary, ProcessResponseAsync sees the raw response, and only status 200 with a non-null
 * deserialized object returns a value; 401, 403 and every other code throw ApiException with the
 * status, body text and headers. Overloads without a token forward CancellationToken.None, and
 * each request and response is disposed before the method ends while the client in _httpClient is
 * left open.
 */
using System = global::System;

namespace IF.GALLENEX.App.Http.Api.Client
{
    public partial class GeneralClient : global::IF.Api.Http.Abstractions.VersionedClientBase, IGeneralClient
    {
        /// <summary>
        /// Update a metric storage.
        /// </summary>
        /// <param name="metricStorageSecondaryId">Storage secondary identifier.</param>
        /// <param name="body">The User storage form update request.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<MetricStorageRowViewModel> EditMetricStorageAsync(global::System.Guid metricStorageSecondaryId, MetricStorageEditModel body, global::System.Threading.CancellationToken cancellationToken)
        {
            // The client is read from the inherited _httpClient field and shared by every call on
            // this instance; disposeHttpClient_ starts false and is never changed, so the outer
            // finally block leaves the client open for later requests.
            var httpClient_ = _httpClient;
            var disposeHttpClient_ = false;
            try
            {
                // CreateHttpRequestMessageAsync supplies a fresh message per call; the using block
                // disposes it, and the content attached to it, after the inner finally has already
                // disposed the response, whether the method returns or throws.
                using (var request_ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    // The edit model is serialized with the class's JsonSerializerSettings, so
                    // naming and null handling follow those settings; a null body becomes the JSON
                    // text null rather than an empty request body.
                    var content_ = new global::System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body, JsonSerializerSettings));
                    // StringContent starts out as text/plain with a UTF-8 charset; replacing the
                    // header declares the payload as application/json so the server reads it as
                    // JSON.
                    content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    request_.Content = content_;
                    request_.Method = new global::System.Net.Http.HttpMethod("PUT");
                    // The Accept header asks for JSON, which is the format ReadObjectResponseAsync
                    // deserializes on a 200.
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    urlBuilder_.Append("storages/metrics/");
                    // The identifier is converted with the invariant culture and then escaped with
                    // Uri.EscapeDataString, so the value stays inside one path segment; the result
                    // has the shape storages/metrics/ followed by the identifier's text.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(metricStorageSecondaryId, global::System.Globalization.CultureInfo.InvariantCulture)));
                    
                    // The builder overload of PrepareRequestAsync runs while the URL is still
                    // editable, so anything it appends to or changes in urlBuilder_ becomes part
                    // of the request URI set just below.
                    await PrepareRequestAsync(httpClient_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    // RelativeOrAbsolute lets the path stay relative, in which case HttpClient
                    // combines it with its BaseAddress when sending; with no base address and a
                    // relative path, SendAsync throws instead of sending.
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    // The string overload runs after RequestUri is fixed, so it sees the final
                    // address; it can still adjust request_, but the url_ string it receives is
                    // only the text already assigned.
                    await PrepareRequestAsync(httpClient_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // ResponseHeadersRead makes SendAsync return once headers arrive, leaving the
                    // body unread; the response must therefore stay undisposed until
                    // ReadObjectResponseAsync or ReadAsStringAsync has finished with it, which the
                    // try and finally below ensure.
                    var response_ = await httpClient_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    // The flag is true on every path, so the finally below disposes the response
                    // after success and after every throw.
                    var disposeResponse_ = true;
                    try
                    {
                        // Headers are gathered into a plain dictionary keyed by header name so the
                        // same set can be handed to ReadObjectResponseAsync and to each
                        // ApiException.
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        // Content headers are copied second, so when a name appears in both
                        // collections the content header's values overwrite the earlier entry; the
                        // null checks cover a response without a content object.
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }
                        
                        // ProcessResponseAsync sees every response, error ones included, after the
                        // headers are gathered and before the status is examined, so it runs
                        // before this method decides to return or throw.
                        await ProcessResponseAsync(httpClient_, response_, cancellationToken).ConfigureAwait(false);
                        // Casting to int keeps any code usable as a plain number; a 204, for
                        // example, falls to the last branch and yields the message "The HTTP
                        // status code of the response was not expected (204)."
                        var status_ = (int)response_.StatusCode;
                        // Only 200 counts as success; other 2xx codes such as 201 or 204 are
                        // handled like any unexpected status and throw.
                        if (status_ == 200)
                        {
                            // ReadObjectResponseAsync hands back both the deserialized Object and
                            // the raw Text; the text is used only when the object comes back null.
                            var objectResponse_ = await ReadObjectResponseAsync<MetricStorageRowViewModel>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // A 200 whose body yields a null object is turned into an ApiException
                            // carrying the raw text, so callers never receive a null
                            // MetricStorageRowViewModel from this method.
                            if (objectResponse_.Object == null)
                            {
                                throw new IF.Api.Http.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        if (status_ == 401)
                        {
                            // For 401 a missing content object gives an empty string as the
                            // exception's response text; the message "Unauthorized" and status 401
                            // let callers tell it from a 403.
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Unauthorized", status_, responseText_, headers_, null);
                        }
                        else
                        if (status_ == 403)
                        {
                            // The 403 branch mirrors the 401 one, differing only in the message
                            // "Forbidden" and the status passed to ApiException.
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Forbidden", status_, responseText_, headers_, null);
                        }
                        else
                        {
                            // In the catch-all branch a missing content object gives null rather
                            // than an empty string, so code reading the exception's response text
                            // must handle both null and empty depending on the status.
                            var responseText_ = response_.Content == null ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers_, null);
                        }
                    }
                    finally
                    {
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeHttpClient_)
                    httpClient_.Dispose();
            }
        }
    
        /// <summary>
        /// Delete a metric storage.
        /// </summary>
        /// <param name="metricStorageSecondaryId">Storage secondary identifier.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<MetricStorageRowViewModel> DeleteMetricStorageAsync(System.Guid metricStorageSecondaryId)
        {
            // The token-less overload forwards CancellationToken.None, so a call made through it
            // ends only by completing or by throwing, never by caller cancellation.
            return DeleteMetricStorageAsync(metricStorageSecondaryId, System.Threading.CancellationToken.None);
        }
        
        /// <summary>
        /// Delete a metric storage.
        /// </summary>
        /// <param name="metricStorageSecondaryId">Storage secondary identifier.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<MetricStorageRowViewModel> DeleteMetricStorageAsync(global::System.Guid metricStorageSecondaryId, global::System.Threading.CancellationToken cancellationToken)
        {
            // Follows the same pipeline as EditMetricStorageAsync but sends DELETE with no request
            // body, so neither content nor a Content-Type header is set.
            var httpClient_ = _httpClient;
            var disposeHttpClient_ = false;
            try
            {
                using (var request_ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    // Only the HTTP method separates this request from the metric-storage edit,
                    // which targets the same path.
                    request_.Method = new global::System.Net.Http.HttpMethod("DELETE");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    urlBuilder_.Append("storages/metrics/");
                    // The escaped identifier is appended directly after storages/metrics/, giving
                    // the same single-segment path used for the update.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(metricStorageSecondaryId, global::System.Globalization.CultureInfo.InvariantCulture)));
                    
                    await PrepareRequestAsync(httpClient_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(httpClient_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // The token reaches SendAsync, so cancelling it while the request is in flight
                    // ends the call with an OperationCanceledException rather than an
                    // ApiException.
                    var response_ = await httpClient_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }
                        
                        // As in the edit call, the hook sees the delete response before the status
                        // branches run.
                        await ProcessResponseAsync(httpClient_, response_, cancellationToken).ConfigureAwait(false);
                        var status_ = (int)response_.StatusCode;
                        if (status_ == 200)
                        {
                            // Even for a delete, success needs a 200 whose body
                            // ReadObjectResponseAsync turns into a non-null
                            // MetricStorageRowViewModel; otherwise the branch below throws with
                            // the raw text.
                            var objectResponse_ = await ReadObjectResponseAsync<MetricStorageRowViewModel>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new IF.Api.Http.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        if (status_ == 401)
                        {
                            // An unauthorized delete raises ApiException with status 401 and the
                            // body text, or an empty string when there is no content object.
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Unauthorized", status_, responseText_, headers_, null);
                        }
                        else
                        if (status_ == 403)
                        {
                            // A forbidden delete raises ApiException with status 403, read the
                            // same way as the 401 case.
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Forbidden", status_, responseText_, headers_, null);
                        }
                        else
                        {
                            // Any other status, 404 for example, produces the generic message with
                            // that number and a null response text when the response has no
                            // content object.
                            var responseText_ = response_.Content == null ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers_, null);
                        }
                    }
                    finally
                    {
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeHttpClient_)
                    httpClient_.Dispose();
            }
        }
    
        /// <summary>
        /// Create a speech.
        /// </summary>
        /// <param name="body">Speech create request.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<SpeechRowViewModel> CreateSpeechAsync(SpeechCreateModel body)
        {
            // Forwards CancellationToken.None to the token overload, so the create cannot be
            // cancelled through this entry point.
            return CreateSpeechAsync(body, System.Threading.CancellationToken.None);
        }
        
        /// <summary>
        /// Create a speech.
        /// </summary>
        /// <param name="body">Speech create request.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<SpeechRowViewModel> CreateSpeechAsync(SpeechCreateModel body, global::System.Threading.CancellationToken cancellationToken)
        {
            // Uses the same flow as the metric-storage edit, but sends POST to the speech
            // collection path with a serialized SpeechCreateModel as the body.
            var httpClient_ = _httpClient;
            var disposeHttpClient_ = false;
            try
            {
                using (var request_ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    // The create model goes through the same JsonSerializerSettings as every other
                    // body sent by this class.
                    var content_ = new global::System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body, JsonSerializerSettings));
                    content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    request_.Content = content_;
                    request_.Method = new global::System.Net.Http.HttpMethod("POST");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    // The collection path carries no identifier; GetSpeechesAsync uses this same
                    // path with GET and an optional query string.
                    urlBuilder_.Append("speech");
                    
                    // With no parameters, the builder hook receives exactly the text speech unless
                    // it changes it.
                    await PrepareRequestAsync(httpClient_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(httpClient_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // The POST body is already attached, so the JSON content is sent as part of
                    // SendAsync; the call returns once the response headers are in.
                    var response_ = await httpClient_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }
                        
                        // The hook sees the create response before its status is checked.
                        await ProcessResponseAsync(httpClient_, response_, cancellationToken).ConfigureAwait(false);
                        var status_ = (int)response_.StatusCode;
                        if (status_ == 200)
                        {
                            // A successful create returns a SpeechRowViewModel, the same type
                            // EditSpeechAsync returns, not the SpeechViewModel that GetSpeechAsync
                            // reads.
                            var objectResponse_ = await ReadObjectResponseAsync<SpeechRowViewModel>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                // A 200 with a body that yields no object still fails here, so the
                                // caller never gets a null created row.
                                throw new IF.Api.Http.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        if (status_ == 401)
                        {
                            // A 401 on create carries the body text, or an empty string when the
                            // response has no content object.
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Unauthorized", status_, responseText_, headers_, null);
                        }
                        else
                        if (status_ == 403)
                        {
                            // A 403 on create is reported the same way under the message
                            // "Forbidden".
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Forbidden", status_, responseText_, headers_, null);
                        }
                        else
                        {
                            // Every other status, including other 2xx codes, ends here with the
                            // status number embedded in the message.
                            var responseText_ = response_.Content == null ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers_, null);
                        }
                    }
                    finally
                    {
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeHttpClient_)
                    httpClient_.Dispose();
            }
        }
    
        /// <summary>
        /// Get speeches.
        /// </summary>
        /// <param name="role">Speech role.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<SpeechListViewModel> GetSpeechesAsync(string role)
        {
            // A null role is allowed and simply leaves out the query parameter in the token
            // overload.
            return GetSpeechesAsync(role, System.Threading.CancellationToken.None);
        }
        
        /// <summary>
        /// Get speeches.
        /// </summary>
        /// <param name="role">Speech role.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<SpeechListViewModel> GetSpeechesAsync(string role, global::System.Threading.CancellationToken cancellationToken)
        {
            // Sends GET to the speech collection path with an optional role filter in the query
            // string.
            var httpClient_ = _httpClient;
            var disposeHttpClient_ = false;
            try
            {
                using (var request_ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    urlBuilder_.Append("speech");
                    // The question mark is appended unconditionally and removed later if no
                    // parameter follows it.
                    urlBuilder_.Append("?");
                    // Only null skips the parameter; an empty string still adds it, so role ""
                    // produces the URL speech?role= with an empty value.
                    if (role != null)
                    {
                        // Both the name and the value are escaped and each parameter ends with an
                        // ampersand; a role of a b is sent as role=a%20b.
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("role")).Append("=").Append(global::System.Uri.EscapeDataString(ConvertToString(role, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
                    }
                    // Dropping the last character removes either the trailing ampersand or the
                    // lone question mark: role admin gives speech?role=admin& trimmed to
                    // speech?role=admin, and a null role gives speech? trimmed to speech.
                    urlBuilder_.Length--;
                    
                    // The builder hook runs after the trim, so it sees a URL with no trailing
                    // separator and can append further text.
                    await PrepareRequestAsync(httpClient_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    // The relative path with its query string is resolved against the client's
                    // base address when the request is sent.
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(httpClient_, request_, url_, cancellationToken).ConfigureAwait(false);

                    var response_ = await httpClient_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }
                        
                        // The hook sees the list response before the status branches run.
                        await ProcessResponseAsync(httpClient_, response_, cancellationToken).ConfigureAwait(false);
                        var status_ = (int)response_.StatusCode;
                        if (status_ == 200)
                        {
                            // The list comes back wrapped in a single SpeechListViewModel rather
                            // than a bare collection.
                            var objectResponse_ = await ReadObjectResponseAsync<SpeechListViewModel>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                // A 200 with a body that yields no object throws, so callers
                                // always receive a list object.
                                throw new IF.Api.Http.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        if (status_ == 401)
                        {
                            // A 401 on the list call reports the body text, or an empty string
                            // without a content object.
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Unauthorized", status_, responseText_, headers_, null);
                        }
                        else
                        if (status_ == 403)
                        {
                            // A 403 on the list call is reported the same way with the message
                            // "Forbidden".
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Forbidden", status_, responseText_, headers_, null);
                        }
                        else
                        {
                            // Other statuses end in the generic exception, with null text when the
                            // response has no content object.
                            var responseText_ = response_.Content == null ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers_, null);
                        }
                    }
                    finally
                    {
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeHttpClient_)
                    httpClient_.Dispose();
            }
        }
    
        /// <summary>
        /// Get speech.
        /// </summary>
        /// <param name="speechSecondaryId">Speech secondary identifier.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<SpeechViewModel> GetSpeechAsync(global::System.Guid speechSecondaryId)
        {
            // Forwards CancellationToken.None, so this overload waits until the speech is read or
            // an exception is thrown.
            return GetSpeechAsync(speechSecondaryId, System.Threading.CancellationToken.None);
        }
        
        /// <summary>
        /// Get speech.
        /// </summary>
        /// <param name="speechSecondaryId">Speech secondary identifier.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<SpeechViewModel> GetSpeechAsync(global::System.Guid speechSecondaryId, global::System.Threading.CancellationToken cancellationToken)
        {
            // Sends GET to speech/ followed by the escaped identifier and expects the full
            // SpeechViewModel back.
            var httpClient_ = _httpClient;
            var disposeHttpClient_ = false;
            try
            {
                using (var request_ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    urlBuilder_.Append("speech/");
                    // The identifier is converted with the invariant culture and escaped before it
                    // becomes the last path segment.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(speechSecondaryId, global::System.Globalization.CultureInfo.InvariantCulture)));
                    
                    // The builder hook can still append to the path or add a query string before
                    // it is fixed.
                    await PrepareRequestAsync(httpClient_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(httpClient_, request_, url_, cancellationToken).ConfigureAwait(false);

                    var response_ = await httpClient_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }
                        
                        // The hook runs for every outcome of the read, before the status is
                        // inspected.
                        await ProcessResponseAsync(httpClient_, response_, cancellationToken).ConfigureAwait(false);
                        var status_ = (int)response_.StatusCode;
                        if (status_ == 200)
                        {
                            // This read returns SpeechViewModel, a different type from the
                            // SpeechRowViewModel returned by the create, edit and delete calls.
                            var objectResponse_ = await ReadObjectResponseAsync<SpeechViewModel>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                // A 200 that yields no object throws ApiException with the raw
                                // body text instead of returning null.
                                throw new IF.Api.Http.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        if (status_ == 401)
                        {
                            // A 401 on the read carries the body text, or an empty string when the
                            // response has no content object.
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Unauthorized", status_, responseText_, headers_, null);
                        }
                        else
                        if (status_ == 403)
                        {
                            // A 403 on the read mirrors the 401 handling with the message
                            // "Forbidden".
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Forbidden", status_, responseText_, headers_, null);
                        }
                        else
                        {
                            // Other statuses, such as 404 for an unknown identifier, fall to the
                            // generic exception, with null text when the response has no content
                            // object.
                            var responseText_ = response_.Content == null ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers_, null);
                        }
                    }
                    finally
                    {
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeHttpClient_)
                    httpClient_.Dispose();
            }
        }
    
        /// <summary>
        /// Edit a speech.
        /// </summary>
        /// <param name="speechSecondaryId">Speech secondary identifier.</param>
        /// <param name="body">Speech edit request.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<SpeechRowViewModel> EditSpeechAsync(global::System.Guid speechSecondaryId, SpeechEditModel body)
        {
            // Forwards CancellationToken.None together with the unchanged identifier and edit
            // model.
            return EditSpeechAsync(speechSecondaryId, body, System.Threading.CancellationToken.None);
        }
        
        /// <summary>
        /// Edit a speech.
        /// </summary>
        /// <param name="speechSecondaryId">Speech secondary identifier.</param>
        /// <param name="body">Speech edit request.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<SpeechRowViewModel> EditSpeechAsync(global::System.Guid speechSecondaryId, SpeechEditModel body, global::System.Threading.CancellationToken cancellationToken)
        {
            // Sends PUT with a serialized SpeechEditModel to the same speech/ path that
            // GetSpeechAsync reads.
            var httpClient_ = _httpClient;
            var disposeHttpClient_ = false;
            try
            {
                using (var request_ = await CreateHttpRequestMessageAsync(cancellationToken).ConfigureAwait(false))
                {
                    // The edit model is serialized with the shared JsonSerializerSettings; a null
                    // model is sent as the JSON text null.
                    var content_ = new global::System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body, JsonSerializerSettings));
                    content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    request_.Content = content_;
                    request_.Method = new global::System.Net.Http.HttpMethod("PUT");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    urlBuilder_.Append("speech/");
                    // The escaped identifier selects the speech to update; the body carries only
                    // the edited fields defined by SpeechEditModel.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(speechSecondaryId, global::System.Globalization.CultureInfo.InvariantCulture)));
                    
                    // As elsewhere, the builder hook runs before RequestUri is assigned and the
                    // string hook after.
                    await PrepareRequestAsync(httpClient_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(httpClient_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // The body is sent with the request, and the call returns once the response
                    // headers arrive.
                    var response_ = await httpClient_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }
                        
                        // The hook sees the edit response before the status branches decide the
                        // outcome.
                        await ProcessResponseAsync(httpClient_, response_, cancellationToken).ConfigureAwait(false);
                        var status_ = (int)response_.StatusCode;
                        if (status_ == 200)
                        {
                            // A successful edit returns the updated speech as a
                            // SpeechRowViewModel.
                            var objectResponse_ = await ReadObjectResponseAsync<SpeechRowViewModel>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                // A 200 that yields no object throws, so callers never receive a
                                // null row after an edit.
                                throw new IF.Api.Http.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        if (status_ == 401)
                        {
                            // A 401 on edit carries the body text, or an empty string when the
                            // response has no content object.
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Unauthorized", status_, responseText_, headers_, null);
                        }
                        else
                        if (status_ == 403)
                        {
                            // A 403 on edit is reported with the message "Forbidden" and status
                            // 403.
                            var responseText_ = response_.Content == null ? string.Empty : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("Forbidden", status_, responseText_, headers_, null);
                        }
                        else
                        {
                            // Any other status ends the edit with the generic exception and null
                            // text when the response has no content object.
                            var responseText_ = response_.Content == null ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new IF.Api.Http.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, headers_, null);
                        }
                    }
                    finally
                    {
                        // The response is disposed here before the exception or return value
                        // leaves the method, and the request is disposed after it by the using
                        // block.
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeHttpClient_)
                    httpClient_.Dispose();
            }
        }
    
        /// <summary>
        /// Delete a speech.
        /// </summary>
        /// <param name="speechSecondaryId">Speech secondary identifier.</param>
        /// <returns>
        /// Success.
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<SpeechRowViewModel> DeleteSpeechAsync(global::System.Guid speechSecondaryId)
        {
            // Forwards CancellationToken.None to the token overload for the speech delete, which
            // the caller cannot cancel through this entry point.
            return DeleteSpeechAsync(speechSecondaryId, System.Threading.CancellationToken.None);
        }
    }
}
