namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ComparisonViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public ComparisonViewModel(System.DateTimeOffset? baselineSince, int? baselineSpansAnalyzed, System.Collections.Generic.ICollection<ServiceComparisonViewModel> comparisons, System.DateTimeOffset? currentSince, int? currentSpansAnalyzed, bool? overflow, int? totalServicesCompared)
        {
            Comparisons = comparisons;
            TotalServicesCompared = totalServicesCompared;
            CurrentSince = currentSince;
            BaselineSince = baselineSince;
            Overflow = overflow;
            CurrentSpansAnalyzed = currentSpansAnalyzed;
            BaselineSpansAnalyzed = baselineSpansAnalyzed;
        }
    
        [Newtonsoft.Json.JsonProperty("comparisons", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<ServiceComparisonViewModel> Comparisons { get; }
    
        [Newtonsoft.Json.JsonProperty("totalServicesCompared", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TotalServicesCompared { get; }
    
        [Newtonsoft.Json.JsonProperty("currentSince", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? CurrentSince { get; }
    
        [Newtonsoft.Json.JsonProperty("baselineSince", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? BaselineSince { get; }
    
        [Newtonsoft.Json.JsonProperty("overflow", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Overflow { get; }
    
        [Newtonsoft.Json.JsonProperty("currentSpansAnalyzed", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? CurrentSpansAnalyzed { get; }
    
        [Newtonsoft.Json.JsonProperty("baselineSpansAnalyzed", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? BaselineSpansAnalyzed { get; }

    }

}
