namespace IF.GALLENEX.App.Http.Api.Client{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceComparisonViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceComparisonViewModel(double? baselineAvgLatencyMs, double? baselineErrorRate, int? baselineRequestCount, double? currentAvgLatencyMs, double? currentErrorRate, int? currentRequestCount, double? errorRateChange, double? latencyChange, string serviceName, bool? significantChange, double? throughputChange)
        {
            ServiceName = serviceName;
            CurrentErrorRate = currentErrorRate;
            BaselineErrorRate = baselineErrorRate;
            ErrorRateChange = errorRateChange;
            CurrentAvgLatencyMs = currentAvgLatencyMs;
            BaselineAvgLatencyMs = baselineAvgLatencyMs;
            LatencyChange = latencyChange;
            CurrentRequestCount = currentRequestCount;
            BaselineRequestCount = baselineRequestCount;
            ThroughputChange = throughputChange;
            SignificantChange = significantChange;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("serviceName", Required = Newtonsoft.Json.Required.Always)]
        public string ServiceName { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("currentErrorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? CurrentErrorRate { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("baselineErrorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? BaselineErrorRate { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("errorRateChange", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ErrorRateChange { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("currentAvgLatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? CurrentAvgLatencyMs { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("baselineAvgLatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? BaselineAvgLatencyMs { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("latencyChange", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? LatencyChange { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("currentRequestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? CurrentRequestCount { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("baselineRequestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? BaselineRequestCount { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("throughputChange", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ThroughputChange { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("significantChange", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? SignificantChange { get; }
    
    }

}
