namespace IF.GALLENEX.App.Http.Api.Client{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceEndpointViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceEndpointViewModel(double? avgLatencyMs, double? dbCallsPerRequest, int? errorCount, double? errorRate, double? externalCallsPerRequest, string name, double? p95LatencyMs, double? p99LatencyMs, int? requestCount)
        {
            Name = name;
            RequestCount = requestCount;
            AvgLatencyMs = avgLatencyMs;
            ErrorCount = errorCount;
            ErrorRate = errorRate;
            P95LatencyMs = p95LatencyMs;
            P99LatencyMs = p99LatencyMs;
            DbCallsPerRequest = dbCallsPerRequest;
            ExternalCallsPerRequest = externalCallsPerRequest;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("requestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RequestCount { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("avgLatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? AvgLatencyMs { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("errorCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ErrorCount { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("errorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ErrorRate { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("p95LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? P95LatencyMs { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("p99LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? P99LatencyMs { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("dbCallsPerRequest", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? DbCallsPerRequest { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("externalCallsPerRequest", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ExternalCallsPerRequest { get; }
    
    }

}
