namespace IF.GALLENEX.App.Http.Api.Client{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceInstanceViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceInstanceViewModel(System.DateTimeOffset? firstSeenAt, bool? firstSeenAtRangeStart, string instanceId, System.DateTimeOffset? lastSeenAt, string nodeId, string serviceName, long? spanCount, string state)
        {
            ServiceName = serviceName;
            NodeId = nodeId;
            InstanceId = instanceId;
            State = state;
            FirstSeenAt = firstSeenAt;
            LastSeenAt = lastSeenAt;
            FirstSeenAtRangeStart = firstSeenAtRangeStart;
            SpanCount = spanCount;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("serviceName", Required = Newtonsoft.Json.Required.Always)]
        public string ServiceName { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("instanceId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string InstanceId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("state", Required = Newtonsoft.Json.Required.Always)]
        public string State { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("firstSeenAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? FirstSeenAt { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("lastSeenAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? LastSeenAt { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("firstSeenAtRangeStart", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? FirstSeenAtRangeStart { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("spanCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? SpanCount { get; }
    
    }

}
