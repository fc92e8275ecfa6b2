using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using HttpApi;
using IF.Api.Http.Abstractions;

namespace IF.GALLENEX.App.Http.Api.Client.Tests;

public class GALLENEXClientTests : IDisposable
{
    private readonly HttpApiStandIn _standIn;
    private readonly HttpClient _http = new();
    private readonly GALLENEXClient _client;

    public GALLENEXClientTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _standIn = new HttpApiStandIn(baseUrl);
        _http.BaseAddress = new Uri(baseUrl);
        _client = new GALLENEXClient(new ApiClientConfiguration { BaseUrl = baseUrl, AccessToken = "token-a" }, _http);
    }

    public void Dispose() => _standIn.Dispose();

    [Fact]
    public async Task GetGridServiceRenames_SendsFiltersAndReadsThePage()
    {
        var gridId = Guid.NewGuid();
        foreach (var (to, state) in new[] { ("b", "confirmed"), ("c", "rejected"), ("d", "confirmed") })
        {
            using var post = new HttpRequestMessage(HttpMethod.Post, $"gallenex/grids/{gridId}/service-renames")
            {
                Content = new StringContent($$"""{"fromService":"a","toService":"{{to}}","state":"{{state}}"}""", Encoding.UTF8, "application/json")
            };
            // Seed requests carry the same bearer token as the client, so the renames belong to
            // the caller the client queries as.
            post.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "token-a");
            (await _http.SendAsync(post)).EnsureSuccessStatusCode();
        }

        var page = await _client.GetGridServiceRenamesAsync(gridId, 1, true, null, 1, CancellationToken.None);

        var rename = Assert.Single(page.Items);
        // Of the three renames, the filters leave two in total, and the page holds one of them:
        // the rename to c, at version 2.
        Assert.Equal(("c", "rejected", 2L), (rename.ToService, rename.State, rename.Version));
        Assert.Equal(2, page.TotalCount);
    }

    [Fact]
    public async Task GetGridServiceRenames_ProblemReplyBecomesApiExceptionOfProblemDetails()
    {
        var gridId = Guid.NewGuid();

        // A grid with nothing posted to it gets a 403 problem reply, which the client raises as
        // ApiException<ProblemDetails> with its status and detail.
        var error = await Assert.ThrowsAsync<ApiException<ProblemDetails>>(
            () => _client.GetGridServiceRenamesAsync(gridId, null, null, null, null, CancellationToken.None));

        Assert.Equal(403, error.StatusCode);
        Assert.Equal($"The caller has no relationship to grid {gridId}.", error.Result.Detail);
    }
}
