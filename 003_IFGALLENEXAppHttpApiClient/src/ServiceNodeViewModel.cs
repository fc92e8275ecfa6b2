namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;
    using Newtonsoft = global::Newtonsoft;
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceNodeViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public ServiceNodeViewModel(double? avgLatencyMs, System.Collections.Generic.ICollection<NodeReferenceViewModel> consumerNodes, System.Collections.Generic.ICollection<string> consumers, System.Collections.Generic.ICollection<string> dependencies, System.Collections.Generic.ICollection<NodeReferenceViewModel> dependencyNodes, double? errorRate, string name, string nodeId, double? p95LatencyMs, double? p99LatencyMs, double? requestRate, string status)
        {
            Name = name;
            Status = status;
            RequestRate = requestRate;
            ErrorRate = errorRate;
            AvgLatencyMs = avgLatencyMs;
            P95LatencyMs = p95LatencyMs;
            P99LatencyMs = p99LatencyMs;
            Dependencies = dependencies;
            Consumers = consumers;
            NodeId = nodeId;
            DependencyNodes = dependencyNodes;
            ConsumerNodes = consumerNodes;
        }

        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }

        [Newtonsoft.Json.JsonProperty("status", Required = Newtonsoft.Json.Required.Always)]
        public string Status { get; }

        [Newtonsoft.Json.JsonProperty("requestRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? RequestRate { get; }

        [Newtonsoft.Json.JsonProperty("errorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ErrorRate { get; }

        [Newtonsoft.Json.JsonProperty("avgLatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? AvgLatencyMs { get; }

        [Newtonsoft.Json.JsonProperty("p95LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? P95LatencyMs { get; }

        [Newtonsoft.Json.JsonProperty("p99LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? P99LatencyMs { get; }

        [Newtonsoft.Json.JsonProperty("dependencies", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<string> Dependencies { get; }

        [Newtonsoft.Json.JsonProperty("consumers", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<string> Consumers { get; }

        [Newtonsoft.Json.JsonProperty("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }

        [Newtonsoft.Json.JsonProperty("dependencyNodes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<NodeReferenceViewModel> DependencyNodes { get; }

        [Newtonsoft.Json.JsonProperty("consumerNodes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<NodeReferenceViewModel> ConsumerNodes { get; }
    }
}
