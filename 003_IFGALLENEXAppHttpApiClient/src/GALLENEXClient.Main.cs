/*
 * Partial client class: it keeps the HttpClient it is given and passes the configuration to its
 * base constructor.
 */
namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;

    public partial class GALLENEXClient
    {
        private readonly System.Net.Http.HttpClient _httpClient;

        public GALLENEXClient(global::IF.Api.Http.Abstractions.ApiClientConfiguration configuration, System.Net.Http.HttpClient httpClient)
            : base(configuration)
        {
            _httpClient = httpClient;
        }
    }
}
