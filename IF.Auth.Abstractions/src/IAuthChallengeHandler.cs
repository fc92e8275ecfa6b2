namespace IF.Auth.Abstractions
{
    /// <summary>
    /// Shows the sign-in page to the user and returns the final redirect URI, which carries the
    /// authorization code and state.
    /// </summary>
    public interface IAuthChallengeHandler
    {
        Task<Uri> HandleChallengeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken);
    }
}
