using System.Buffers.Text;
using System.Runtime.InteropServices;
using System.Text;
using IF.Auth.Abstractions;
using IF.Auth.Provider.EntraId.AuthenticationSchemes;
using IF.Auth.Provider.EntraId.B2C;
using IF.Auth.Provider.EntraId.Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.Identity.Client;

namespace IF.Auth.Provider.EntraId.Tests;

// Starts the sign-in stand-in (stubs/SignIn) on a free loopback port and trusts its certificate in this process.
public sealed class SignInStandIn : IDisposable
{
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    public WebApplication App { get; }

    public string B2C(string policy) => $"{App.Urls.First()}/tfp/{B2CScheme.TenantName}.onmicrosoft.com/{policy}";

    public string Common => $"{App.Urls.First()}/{CommonScheme.TenantName}";

    // .NET reads SSL_CERT_FILE from the native environment when it first loads the trusted roots (Kestrel's start does).
    public SignInStandIn()
    {
        // This is set before Start because the trusted roots are read when Kestrel starts;
        // overwrite 1 replaces any earlier value.
        setenv("SSL_CERT_FILE", Path.Combine(AppContext.BaseDirectory, "signin.pem"), 1);
        // Port 0 lets Kestrel pick a free port, and B2C and Common build their authorities from
        // the first address in App.Urls.
        App = SignIn.SignInAuthority.Start("https://127.0.0.1:0", AppContext.BaseDirectory);
    }

    public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
}

public class ProviderTests(SignInStandIn signIn) : IClassFixture<SignInStandIn>
{
    private const string RedirectUri = "http://localhost/signed-in";

    // Does what the browser does: opens the authorize page and hands back where it redirects to.
    private class Browser : IAuthChallengeHandler
    {
        /// <summary>
        /// Counts challenges, so the cache test can show that the second token call did not sign in
        /// again.
        /// </summary>
        public int Calls;

        public async Task<Uri> HandleChallengeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            Calls++;
            // Redirects are not followed, so the Location header pointing at the redirect URI with
            // the sign-in result is returned rather than requested.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            return (await http.GetAsync(authorizationUri, cancellationToken)).Headers.Location;
        }
    }

    private class NoLogin : AccessTokenProvider
    {
        /// <summary>
        /// A client with an empty account cache whose login returns null, so GetAccessTokenAsync
        /// has no account to use and throws.
        /// </summary>
        public NoLogin() => Application = PublicClientApplicationBuilder.Create(B2CScheme.ClientId).Build();

        protected override Task<string> LoginAsync(CancellationToken cancellationToken = default) => Task.FromResult<string>(null);
    }

    /// <summary>
    /// Base64url-decodes the middle, payload segment of the JWT into JSON text; the signature is
    /// not checked.
    /// </summary>
    private static string Claims(string token) => Encoding.UTF8.GetString(Base64Url.DecodeFromChars(token.Split('.')[1]));

    [Fact]
    public async Task Interactive_B2C_sign_in_gives_a_token_for_the_client_and_scopes()
    {
        var claims = Claims(await new InteractiveB2CAccessTokenProvider(B2CScheme.ClientId, signIn.B2C(B2CScheme.PolicySignUpSignIn),
            RedirectUri, B2CScheme.Scopes, new Browser()).GetAccessTokenAsync());
        Assert.Contains($"\"aud\":\"{B2CScheme.ClientId}\"", claims);
        Assert.Contains(B2CScheme.Scopes[3], claims);
        Assert.Contains($"\"tfp\":\"{B2CScheme.PolicySignUpSignIn}\"", claims);
    }

    [Fact]
    public async Task Second_call_takes_the_token_from_the_cache_without_a_second_login()
    {
        var browser = new Browser();
        var provider = new InteractiveB2CAccessTokenProvider(B2CScheme.ClientId, signIn.B2C(B2CScheme.PolicySignIn), RedirectUri, B2CScheme.Scopes, browser);
        Assert.Equal(await provider.GetAccessTokenAsync(), await provider.GetAccessTokenAsync());
        // One challenge for two calls shows that the second token came from the cache.
        Assert.Equal(1, browser.Calls);
    }

    [Fact]
    public async Task Resource_owner_sign_in_gives_a_token_for_the_user()
    {
        var provider = new ResourceOwnerAccessTokenProvider(B2CScheme.ClientId, signIn.B2C(B2CScheme.PolicySignInROPC), B2CScheme.Scopes)
            { UserName = "ann@example.test", Password = "secret" };
        Assert.Contains("\"preferred_username\":\"ann@example.test\"", Claims(await provider.GetAccessTokenAsync()));
    }

    [Fact]
    public async Task Common_interactive_sign_in_reaches_the_given_authority()
    {
        var claims = Claims(await new InteractiveCommonTokenProvider(CommonScheme.ClientId, RedirectUri, CommonScheme.Scopes, new Browser(),
            signIn.Common).GetAccessTokenAsync());
        Assert.Contains($"\"aud\":\"{CommonScheme.ClientId}\"", claims);
        Assert.Contains(CommonScheme.Scopes[3], claims);
    }

    [Fact]
    public async Task A_login_that_leaves_no_account_throws()
    {
        var error = await Assert.ThrowsAsync<Exception>(() => new NoLogin().GetAccessTokenAsync());
        Assert.StartsWith("Failed to get logged in accounts", error.Message);
    }
}
