using System = global::System;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class CreateRulingInputModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public CreateRulingInputModel(string basis, string decision, string fromNodeId, string kind, string nodeId, string note, System.DateTimeOffset? rangeEnd, System.DateTimeOffset? rangeStart, string toNodeId, System.Guid? trackSecondaryId, string verdict, AnchorInputModel witnessedAt)
        {
            Kind = kind;
            NodeId = nodeId;
            Verdict = verdict;
            FromNodeId = fromNodeId;
            ToNodeId = toNodeId;
            Decision = decision;
            Basis = basis;
            TrackSecondaryId = trackSecondaryId;
            RangeStart = rangeStart;
            RangeEnd = rangeEnd;
            WitnessedAt = witnessedAt;
            Note = note;
        }
    
        [Newtonsoft.Json.JsonProperty("kind", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Kind { get; }
    
        [Newtonsoft.Json.JsonProperty("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }
    
        [Newtonsoft.Json.JsonProperty("verdict", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Verdict { get; }
    
        [Newtonsoft.Json.JsonProperty("fromNodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FromNodeId { get; }
    
        [Newtonsoft.Json.JsonProperty("toNodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ToNodeId { get; }
    
        [Newtonsoft.Json.JsonProperty("decision", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Decision { get; }
    
        [Newtonsoft.Json.JsonProperty("basis", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Basis { get; }
    
        [Newtonsoft.Json.JsonProperty("trackSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? TrackSecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("rangeStart", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? RangeStart { get; }
    
        [Newtonsoft.Json.JsonProperty("rangeEnd", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? RangeEnd { get; }
    
        [Newtonsoft.Json.JsonProperty("witnessedAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AnchorInputModel WitnessedAt { get; }
    
        [Newtonsoft.Json.JsonProperty("note", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Note { get; }


    }

}
