/*
 * Holds the base URL and bearer access token an API client uses.
 */
namespace IF.Api.Http.Abstractions
{
    public class ApiClientConfiguration
    {
        public string BaseUrl { get; set; }
        public string AccessToken { get; set; }
    }
}
