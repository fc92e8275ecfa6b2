namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;
    using Newtonsoft = global::Newtonsoft;
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceTrendViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public ServiceTrendViewModel(double? baselineAvgLatencyMs, double? baselineErrorRate, int? baselineRequestCount, double? currentAvgLatencyMs, double? currentErrorRate, int? currentRequestCount, double? errorChangePercent, string errorTrend, double? latencyChangePercent, string latencyTrend, string serviceName, double? throughputChangePercent, string throughputTrend)
        {
            ServiceName = serviceName;
            LatencyTrend = latencyTrend;
            ErrorTrend = errorTrend;
            ThroughputTrend = throughputTrend;
            CurrentAvgLatencyMs = currentAvgLatencyMs;
            BaselineAvgLatencyMs = baselineAvgLatencyMs;
            LatencyChangePercent = latencyChangePercent;
            CurrentErrorRate = currentErrorRate;
            BaselineErrorRate = baselineErrorRate;
            ErrorChangePercent = errorChangePercent;
            CurrentRequestCount = currentRequestCount;
            BaselineRequestCount = baselineRequestCount;
            ThroughputChangePercent = throughputChangePercent;
        }

        [Newtonsoft.Json.JsonProperty("serviceName", Required = Newtonsoft.Json.Required.Always)]
        public string ServiceName { get; }

        [Newtonsoft.Json.JsonProperty("latencyTrend", Required = Newtonsoft.Json.Required.Always)]
        public string LatencyTrend { get; }

        [Newtonsoft.Json.JsonProperty("errorTrend", Required = Newtonsoft.Json.Required.Always)]
        public string ErrorTrend { get; }

        [Newtonsoft.Json.JsonProperty("throughputTrend", Required = Newtonsoft.Json.Required.Always)]
        public string ThroughputTrend { get; }

        [Newtonsoft.Json.JsonProperty("currentAvgLatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? CurrentAvgLatencyMs { get; }

        [Newtonsoft.Json.JsonProperty("baselineAvgLatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? BaselineAvgLatencyMs { get; }

        [Newtonsoft.Json.JsonProperty("latencyChangePercent", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? LatencyChangePercent { get; }

        [Newtonsoft.Json.JsonProperty("currentErrorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? CurrentErrorRate { get; }

        [Newtonsoft.Json.JsonProperty("baselineErrorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? BaselineErrorRate { get; }

        [Newtonsoft.Json.JsonProperty("errorChangePercent", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ErrorChangePercent { get; }

        [Newtonsoft.Json.JsonProperty("currentRequestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? CurrentRequestCount { get; }

        [Newtonsoft.Json.JsonProperty("baselineRequestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? BaselineRequestCount { get; }

        [Newtonsoft.Json.JsonProperty("throughputChangePercent", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? ThroughputChangePercent { get; }
    }
}
