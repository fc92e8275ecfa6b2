namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;
    using Newtonsoft = global::Newtonsoft;
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class SetGridPositionInputModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public SetGridPositionInputModel(string nodeId, long? offsetMs, PositionRangeInputModel range, System.Guid? takeSecondaryId, System.Guid? trackSecondaryId)
        {
            NodeId = nodeId;
            TakeSecondaryId = takeSecondaryId;
            OffsetMs = offsetMs;
            TrackSecondaryId = trackSecondaryId;
            Range = range;
        }

        [Newtonsoft.Json.JsonProperty("nodeId", Required = Newtonsoft.Json.Required.Always)]
        public string NodeId { get; }

        [Newtonsoft.Json.JsonProperty("takeSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? TakeSecondaryId { get; }

        [Newtonsoft.Json.JsonProperty("offsetMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? OffsetMs { get; }

        [Newtonsoft.Json.JsonProperty("trackSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? TrackSecondaryId { get; }

        [Newtonsoft.Json.JsonProperty("range", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public PositionRangeInputModel Range { get; }
    }
}
