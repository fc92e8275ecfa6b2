using System.Net;
using System.Net.Sockets;
using System.Reflection;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Tests;

/// <summary>Runs the LLM stand-in (stubs/LlmServer) inside the test process on a free loopback port.</summary>
public static class LlmStandIn
{
    private static readonly Lazy<string> Url = new(Start);

    public static string BaseUrl => Url.Value;

    private static string Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        new Thread(() => Assembly.Load("LlmServer").EntryPoint!.Invoke(null, [new[] { port.ToString() }])) { IsBackground = true }.Start();
        for (var i = 0; i < 100; i++, Thread.Sleep(50))
        {
            try { using var client = new TcpClient("127.0.0.1", port); return $"http://127.0.0.1:{port}/"; }
            catch (SocketException) { }
        }
        throw new TimeoutException("The LLM stand-in did not start.");
    }
}

/// <summary>A tool the stand-in can be asked to call ("call echo {\"text\":\"x\"}"); it answers "pong-x".</summary>
public sealed class EchoTool : ToolBase<EchoTool.Args>
{
    public sealed class Args
    {
        public string Text { get; set; } = "";
    }

    public override string Name => "echo";

    public override string Description => "Echoes the text back.";

    public override Task<ToolResult> ExecuteAsync(Args parameters, CancellationToken cancellationToken = default) =>
        Task.FromResult(ToolResult.Success("pong-" + parameters.Text));
}
