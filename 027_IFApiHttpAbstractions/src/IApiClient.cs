/*
 * Exposes the base URL that an API client works against.
 */
namespace IF.Api.Http.Abstractions
{
    public interface IApiClient
    {
        string BaseUrl { get; }
    }
}
