namespace IF.GALLENEX.App.Http.Api.Client{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceDetailViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceDetailViewModel(double? avgLatencyMs, System.Collections.Generic.ICollection<NodeReferenceViewModel> consumerNodes, System.Collections.Generic.ICollection<string> consumers, System.Collections.Generic.ICollection<string> dependencies, System.Collections.Generic.ICollection<NodeReferenceViewModel> dependencyNodes, System.Collections.Generic.ICollection<DownstreamCallViewModel> downstream, int? errorCount, double? errorRate, string nodeId, bool? overflow, double? p95LatencyMs, double? p99LatencyMs, int? requestCount, string serviceName, System.DateTimeOffset? since, int? spansAnalyzed, string status, System.Collections.Generic.ICollection<ServiceEndpointViewModel> topEndpoints, System.Collections.Generic.ICollection<TopErrorViewModel> topErrors)
        {
            ServiceName = serviceName;
            Status = status;
            RequestCount = requestCount;
            ErrorCount = errorCount;
            ErrorRate = errorRate;
            AvgLatencyMs = avgLatencyMs;
            P95LatencyMs = p95LatencyMs;
            P99LatencyMs = p99LatencyMs;
            TopErrors = topErrors;
            TopEndpoints = topEndpoints;
            Dependencies = dependencies;
            Consumers = consumers;
            Since = since;
            Overflow = overflow;
            SpansAnalyzed = spansAnalyzed;
            NodeId = nodeId;
            DependencyNodes = dependencyNodes;
            ConsumerNodes = consumerNodes;
            Downstream = downstream;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("serviceName", Required = Newtonsoft.Json.Required.Always)]
        public string ServiceName { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("status", Required = Newtonsoft.Json.Required.Always)]
        public string Status { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("requestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RequestCount { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("errorCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ErrorCount { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("errorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ErrorRate { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("avgLatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? AvgLatencyMs { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("p95LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? P95LatencyMs { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("p99LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? P99LatencyMs { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("topErrors", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<TopErrorViewModel> TopErrors { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("topEndpoints", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<ServiceEndpointViewModel> TopEndpoints { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("dependencies", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<string> Dependencies { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("consumers", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<string> Consumers { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("since", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? Since { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("overflow", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Overflow { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("spansAnalyzed", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SpansAnalyzed { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("dependencyNodes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<NodeReferenceViewModel> DependencyNodes { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("consumerNodes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<NodeReferenceViewModel> ConsumerNodes { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("downstream", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<DownstreamCallViewModel> Downstream { get; }
    
    }

}
