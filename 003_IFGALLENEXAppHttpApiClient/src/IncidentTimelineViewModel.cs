using Newtonsoft.Json;
using System.Collections.Generic;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class IncidentTimelineViewModel 
    {
        [JsonConstructor]
        public IncidentTimelineViewModel(System.Collections.Generic.ICollection<TimelineEventViewModel> events, bool? overflow, System.DateTimeOffset? since, int? spansAnalyzed, int? totalEventsFound)
        {
            Events = events;
            TotalEventsFound = totalEventsFound;
            Since = since;
            Overflow = overflow;
            SpansAnalyzed = spansAnalyzed;
        }
        

        [JsonProperty("events", Required = Required.Always)]
        public System.Collections.Generic.ICollection<TimelineEventViewModel> Events { get; }
        
        [JsonProperty("totalEventsFound", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? TotalEventsFound { get; }
        
        [JsonProperty("since", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset? Since { get; }
        
        [JsonProperty("overflow", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Overflow { get; }
        
        [JsonProperty("spansAnalyzed", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SpansAnalyzed { get; }
    }

}
