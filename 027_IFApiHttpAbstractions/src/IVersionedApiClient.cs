/*
 * Adds a version string to the shared API client contract.
 */
namespace IF.Api.Http.Abstractions
{
    public interface IVersionedApiClient : IApiClient
    {
        string Version { get; }
    }
}
