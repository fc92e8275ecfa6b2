namespace IF.GALLENEX.App.Http.Api.Client{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceHealthRowViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceHealthRowViewModel(double? avgLatencyMs, int? errorCount, double? errorRate, string name, int? requestCount, string status)
        {
            Name = name;
            Status = status;
            ErrorRate = errorRate;
            AvgLatencyMs = avgLatencyMs;
            RequestCount = requestCount;
            ErrorCount = errorCount;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("status", Required = Newtonsoft.Json.Required.Always)]
        public string Status { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("errorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ErrorRate { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("avgLatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? AvgLatencyMs { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("requestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RequestCount { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("errorCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ErrorCount { get; }
    
    }

}
