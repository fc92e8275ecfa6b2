using System = global::System;

namespace IF.GALLENEX.App.Http.Api.Client {
    
    /// <summary>
    /// AssistantClient Client (.NETStandard 2.0 Library)
    /// </summary>
    /// <remarks>
    /// AssistantClient Client (.NETStandard 2.0 Library) : version v4
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("NSwag", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IAssistantClient : global::IF.Api.Http.Abstractions.IVersionedApiClient {

        /// <summary>
        /// Stream an assistant chat response (Server-Sent Events)
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> StreamChatWithResponseAsync(System.Guid instanceSecondaryId, StreamRequestModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Process an assistant chat message
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> ProcessChatWithResponseAsync(System.Guid instanceSecondaryId, ChatRequestModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Synthesize text to speech using the configured TTS provider
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SynthesizeSpeechWithResponseAsync(System.Guid instanceSecondaryId, SynthesizeSpeechRequestModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get assistant status
        /// </summary>
        /// <returns>
        /// Assistant status retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<AssistantStatusViewModel> GetAssistantStatusAsync(System.Guid? gridSecondaryId, System.Guid? spaceSecondaryId);

        /// <summary>
        /// Get assistant status
        /// </summary>
        /// <returns>
        /// Assistant status retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<AssistantStatusViewModel> GetAssistantStatusAsync(System.Guid? gridSecondaryId, System.Guid? spaceSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get user energy usage and cost analysis
        /// </summary>
        /// <returns>
        /// User energy detail retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserEnergyDetailViewModel> GetUserEnergyDetailAsync(System.Guid? gridSecondaryId, System.Guid? spaceSecondaryId);

        /// <summary>
        /// Get user energy usage and cost analysis
        /// </summary>
        /// <returns>
        /// User energy detail retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserEnergyDetailViewModel> GetUserEnergyDetailAsync(System.Guid? gridSecondaryId, System.Guid? spaceSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get usage status
        /// </summary>
        /// <returns>
        /// Usage status retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsageStatusViewModel> GetUsageStatusAsync(System.Guid gridSecondaryId);

        /// <summary>
        /// Get usage status
        /// </summary>
        /// <returns>
        /// Usage status retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsageStatusViewModel> GetUsageStatusAsync(System.Guid gridSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get usage summary
        /// </summary>
        /// <returns>
        /// Usage summary retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsageSummaryViewModel> GetUsageSummaryAsync(System.Guid gridSecondaryId, System.DateTimeOffset? from, System.DateTimeOffset? to);

        /// <summary>
        /// Get usage summary
        /// </summary>
        /// <returns>
        /// Usage summary retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsageSummaryViewModel> GetUsageSummaryAsync(System.Guid gridSecondaryId, System.DateTimeOffset? from, System.DateTimeOffset? to, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get current user usage
        /// </summary>
        /// <returns>
        /// User usage retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserUsageViewModel> GetUserUsageAsync();

        /// <summary>
        /// Get current user usage
        /// </summary>
        /// <returns>
        /// User usage retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserUsageViewModel> GetUserUsageAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Synthesize text to speech using the configured TTS provider
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task SynthesizeSpeechAsync(System.Guid instanceSecondaryId, SynthesizeSpeechRequestModel body);

        /// <summary>
        /// Synthesize text to speech using the configured TTS provider
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task SynthesizeSpeechAsync(System.Guid instanceSecondaryId, SynthesizeSpeechRequestModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Recognize speech using the configured STT provider
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RecognizeSpeechResponseViewModel> RecognizeSpeechAsync(System.Guid instanceSecondaryId, FileParameter audio);

        /// <summary>
        /// Recognize speech using the configured STT provider
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RecognizeSpeechResponseViewModel> RecognizeSpeechAsync(System.Guid instanceSecondaryId, FileParameter audio, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get grid usage limits
        /// </summary>
        /// <returns>
        /// Grid limits retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<GridLimitsViewModel> GetGridLimitsAsync(System.Guid gridSecondaryId);

        /// <summary>
        /// Get grid usage limits
        /// </summary>
        /// <returns>
        /// Grid limits retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<GridLimitsViewModel> GetGridLimitsAsync(System.Guid gridSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Update grid usage limits
        /// </summary>
        /// <returns>
        /// Grid limits updated successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdateGridLimitsAsync(System.Guid gridSecondaryId, UpdateGridLimitsModel body);

        /// <summary>
        /// Update grid usage limits
        /// </summary>
        /// <returns>
        /// Grid limits updated successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdateGridLimitsAsync(System.Guid gridSecondaryId, UpdateGridLimitsModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Process an assistant chat message
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ChatResponseViewModel> ProcessChatAsync(System.Guid instanceSecondaryId, ChatRequestModel body);

        /// <summary>
        /// Process an assistant chat message
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ChatResponseViewModel> ProcessChatAsync(System.Guid instanceSecondaryId, ChatRequestModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Stream an assistant chat response (Server-Sent Events)
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task StreamChatAsync(System.Guid instanceSecondaryId, StreamRequestModel body);

        /// <summary>
        /// Stream an assistant chat response (Server-Sent Events)
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task StreamChatAsync(System.Guid instanceSecondaryId, StreamRequestModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get session detail with messages
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <param name="sessionId">
        /// The session identifier
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SessionViewModel> GetSessionAsync(System.Guid instanceSecondaryId, string sessionId);

        /// <summary>
        /// Get session detail with messages
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <param name="sessionId">
        /// The session identifier
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SessionViewModel> GetSessionAsync(System.Guid instanceSecondaryId, string sessionId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Delete a session
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <param name="sessionId">
        /// The session identifier
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteSessionAsync(System.Guid instanceSecondaryId, string sessionId);

        /// <summary>
        /// Delete a session
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <param name="sessionId">
        /// The session identifier
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteSessionAsync(System.Guid instanceSecondaryId, string sessionId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get user&apos;s session history
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SessionListViewModel> GetSessionsAsync(System.Guid instanceSecondaryId, int? skip, int? take);

        /// <summary>
        /// Get user&apos;s session history
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// OK
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SessionListViewModel> GetSessionsAsync(System.Guid instanceSecondaryId, int? skip, int? take, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get service status
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// Service status retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ServiceStatusViewModel> GetServiceStatusAsync(System.Guid instanceSecondaryId);

        /// <summary>
        /// Get service status
        /// </summary>
        /// <param name="instanceSecondaryId">
        /// Instance secondary ID
        /// </param>
        /// <returns>
        /// Service status retrieved successfully
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ServiceStatusViewModel> GetServiceStatusAsync(System.Guid instanceSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Health check endpoint
        /// </summary>
        /// <returns>
        /// Service is healthy
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task GetHealthAsync();

        /// <summary>
        /// Health check endpoint
        /// </summary>
        /// <returns>
        /// Service is healthy
        /// </returns>
        /// <exception cref="IF.Api.Http.Abstractions.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task GetHealthAsync(System.Threading.CancellationToken cancellationToken);
    }
}
