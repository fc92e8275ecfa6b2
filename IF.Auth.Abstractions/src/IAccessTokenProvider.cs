namespace IF.Auth.Abstractions
{
    /// <summary>
    /// Supplies a bearer token for outgoing calls.
    /// </summary>
    public interface IAccessTokenProvider
    {
        Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);
    }
}
