namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;
    using Newtonsoft = global::Newtonsoft;
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceVersionViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public ServiceVersionViewModel(bool? current, double? errorRate, System.DateTimeOffset? firstSeenAt, bool? firstSeenAtRangeStart, System.DateTimeOffset? lastSeenAt, string nodeId, double? p95LatencyMs, double? p99LatencyMs, long? requestCount, string serviceName, string version)
        {
            ServiceName = serviceName;
            NodeId = nodeId;
            Version = version;
            FirstSeenAt = firstSeenAt;
            LastSeenAt = lastSeenAt;
            FirstSeenAtRangeStart = firstSeenAtRangeStart;
            Current = current;
            RequestCount = requestCount;
            ErrorRate = errorRate;
            P95LatencyMs = p95LatencyMs;
            P99LatencyMs = p99LatencyMs;
        }

        [Newtonsoft.Json.JsonProperty("serviceName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ServiceName { get; }

        [Newtonsoft.Json.JsonProperty("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }

        [Newtonsoft.Json.JsonProperty("version", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Version { get; }

        [Newtonsoft.Json.JsonProperty("firstSeenAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? FirstSeenAt { get; }

        [Newtonsoft.Json.JsonProperty("lastSeenAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? LastSeenAt { get; }

        [Newtonsoft.Json.JsonProperty("firstSeenAtRangeStart", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? FirstSeenAtRangeStart { get; }

        [Newtonsoft.Json.JsonProperty("current", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Current { get; }

        [Newtonsoft.Json.JsonProperty("requestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? RequestCount { get; }

        [Newtonsoft.Json.JsonProperty("errorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ErrorRate { get; }

        [Newtonsoft.Json.JsonProperty("p95LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? P95LatencyMs { get; }

        [Newtonsoft.Json.JsonProperty("p99LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? P99LatencyMs { get; }
    }
}
