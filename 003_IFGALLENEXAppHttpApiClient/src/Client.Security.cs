using IF.Api.Http.Abstractions;
namespace IF.GALLENEX.App.Http.Api.Client
{
#pragma warning disable 1591

	#pragma warning disable 108 // Disable "CS0108 '{derivedDto}.ToJson()' hides inherited member '{dtoBase}.ToJson()'. Use the new keyword if hiding was intended."

	[System.CodeDom.Compiler.GeneratedCode("NSwag", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface ISecurityClient : IVersionedApiClient
    {

        /// <summary>
        /// Exchange OpenIddict tokens. Supports password grant, refresh_token grant, and install+client_assertion grant.
        /// </summary>
        /// <returns>Encrypted JWT</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<TokenExchangeResponse> ExchangeTokenAsync(Body body);

        /// <summary>
        /// Exchange OpenIddict tokens. Supports password grant, refresh_token grant, and install+client_assertion grant.
        /// </summary>
        /// <returns>Encrypted JWT</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<TokenExchangeResponse> ExchangeTokenAsync(Body body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Introspect a presented internal access token. Denied tokens return the generic unauthorized envelope.
        /// </summary>
        /// <returns>Introspection outcome</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task IntrospectTokenAsync();

        /// <summary>
        /// Introspect a presented internal access token. Denied tokens return the generic unauthorized envelope.
        /// </summary>
        /// <returns>Introspection outcome</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task IntrospectTokenAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// List personal access tokens (secrets are never returned).
        /// </summary>
        /// <param name="cursor">The cursor of the last result in a page request.</param>
        /// <param name="limit">The number of records to be returned in the list. Maximum value of 100. Default is 15.</param>
        /// <returns>Paged metadata</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<PersonalAccessTokenPageViewModel> GetPersonalAccessTokensAsync(string cursor, int? limit);

        /// <summary>
        /// List personal access tokens (secrets are never returned).
        /// </summary>
        /// <param name="cursor">The cursor of the last result in a page request.</param>
        /// <param name="limit">The number of records to be returned in the list. Maximum value of 100. Default is 15.</param>
        /// <returns>Paged metadata</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<PersonalAccessTokenPageViewModel> GetPersonalAccessTokensAsync(string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Create one personal access token.
        /// </summary>
        /// <returns>Issued token</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JwtTokenViewModel> CreatePersonalAccessTokenAsync(TokenCreateModel body);

        /// <summary>
        /// Create one personal access token.
        /// </summary>
        /// <returns>Issued token</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JwtTokenViewModel> CreatePersonalAccessTokenAsync(TokenCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Revoke a personal access token.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task RevokePersonalAccessTokenAsync(System.Guid tokenSecondaryId);

        /// <summary>
        /// Revoke a personal access token.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task RevokePersonalAccessTokenAsync(System.Guid tokenSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Create one named shared API key for a grid (grid steward access tokens, April 2026). The issued secret is returned once and is never retrievable afterward.
        /// </summary>
        /// <returns>Viewed metadata only — the issued secret is not included.</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ApiKeyViewModel> CreateGridApiKeyAsync(System.Guid gridSecondaryId, GridApiKeyCreateModel body);

        /// <summary>
        /// Create one named shared API key for a grid (grid steward access tokens, April 2026). The issued secret is returned once and is never retrievable afterward.
        /// </summary>
        /// <returns>Viewed metadata only — the issued secret is not included.</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ApiKeyViewModel> CreateGridApiKeyAsync(System.Guid gridSecondaryId, GridApiKeyCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Rotate one named shared API key for a grid (grid steward access tokens, April 2026). The previous active secret immediately stops authenticating and the new secret is returned once and never retrievable afterward.
        /// </summary>
        /// <returns>Viewed metadata only — the issued secret is not included.</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ApiKeyViewModel> RotateGridApiKeyAsync(System.Guid gridSecondaryId, GridApiKeyRotateModel body);

        /// <summary>
        /// Rotate one named shared API key for a grid (grid steward access tokens, April 2026). The previous active secret immediately stops authenticating and the new secret is returned once and never retrievable afterward.
        /// </summary>
        /// <returns>Viewed metadata only — the issued secret is not included.</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ApiKeyViewModel> RotateGridApiKeyAsync(System.Guid gridSecondaryId, GridApiKeyRotateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Delete one named shared API key for a grid (grid steward access tokens, April 2026).
        /// </summary>
        /// <returns>No content.</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteGridApiKeyAsync(System.Guid gridSecondaryId, string name);

        /// <summary>
        /// Delete one named shared API key for a grid (grid steward access tokens, April 2026).
        /// </summary>
        /// <returns>No content.</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteGridApiKeyAsync(System.Guid gridSecondaryId, string name, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get metadata for one named shared API key for a grid (no issued secret is returned).
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ApiKeyViewModel> GetGridApiKeyAsync(System.Guid gridSecondaryId, string name);

        /// <summary>
        /// Get metadata for one named shared API key for a grid (no issued secret is returned).
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ApiKeyViewModel> GetGridApiKeyAsync(System.Guid gridSecondaryId, string name, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Active-first API-key unwrap for grid steward access tokens (April 2026). Performs deterministic relocation: when the active token cannot unlock known steward data but an inactive predecessor token can, the system rekeys eligible rows, reactivates the predecessor, deactivates the displaced active token, and returns the predecessor as viewed metadata only — no replacement secret is issued.
        /// </summary>
        /// <returns>Viewed API-key metadata for the unlocked token.</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UnwrappedApiKeyViewModel> UnwrapApiKeyAsync(UnwrapApiKeyModel body);

        /// <summary>
        /// Active-first API-key unwrap for grid steward access tokens (April 2026). Performs deterministic relocation: when the active token cannot unlock known steward data but an inactive predecessor token can, the system rekeys eligible rows, reactivates the predecessor, deactivates the displaced active token, and returns the predecessor as viewed metadata only — no replacement secret is issued.
        /// </summary>
        /// <returns>Viewed API-key metadata for the unlocked token.</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UnwrappedApiKeyViewModel> UnwrapApiKeyAsync(UnwrapApiKeyModel body, System.Threading.CancellationToken cancellationToken);
    }

}

#pragma warning restore 1591
