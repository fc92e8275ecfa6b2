// Stand-in for the HTTP API service that 003 IF.GALLENEX.App.Http.Api.Client calls: starts HttpApiStandIn on
// 127.0.0.1, port from the first argument (default 5080).
var prefix = $"http://127.0.0.1:{(args.Length > 0 ? args[0] : "5080")}/";
using var standIn = new HttpApi.HttpApiStandIn(prefix);
Console.WriteLine("HTTP API stand-in listening on " + prefix);
await Task.Delay(Timeout.Infinite);
