/*
 * The listener is started on the redirect URI before the browser opens, so the redirect cannot
 * arrive before anything is listening. Cancellation stops the listener. The first request answers
 * with a short HTML page, and its full URL, including the query that carries the code, is
 * returned.
 */
using System.Diagnostics;
using System.Net;
using IF.Auth.Abstractions;
using Microsoft.Extensions.Logging;

namespace IF.GALLENEX.App.Avalonia.Services.Auth;

/// <summary>Opens the sign-in page in the system browser and waits on the loopback redirect URI for the
/// redirect that carries the code.</summary>
public sealed class DefaultBrowserChallengeHandler(ILogger<DefaultBrowserChallengeHandler> logger) : IAuthChallengeHandler
{
    public async Task<Uri> HandleChallengeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
    {
        using var listener = new HttpListener();
        listener.Prefixes.Add(redirectUri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/");
        listener.Start();
        // Stopping the listener on cancellation keeps GetContextAsync from waiting forever.
        using var stop = cancellationToken.Register(listener.Stop);

        logger.LogInformation("Opening the browser at {Authority}", authorizationUri.GetLeftPart(UriPartial.Path));
        // UseShellExecute opens the URL in the default browser instead of trying to run it as a
        // program.
        Process.Start(new ProcessStartInfo(authorizationUri.AbsoluteUri) { UseShellExecute = true });

        var context = await listener.GetContextAsync();
        var page = "<html><body>Signed in. You can close this tab and return to DeepCube Studio.</body></html>"u8.ToArray();
        context.Response.ContentType = "text/html";
        await context.Response.OutputStream.WriteAsync(page, cancellationToken);
        context.Response.Close();
        return context.Request.Url!;
    }
}
