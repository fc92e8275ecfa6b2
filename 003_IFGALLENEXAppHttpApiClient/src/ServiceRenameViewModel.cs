namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;
    using Newtonsoft = global::Newtonsoft;
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceRenameViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public ServiceRenameViewModel(string basis, System.DateTimeOffset? confirmedAt, string fromNodeId, string fromService, System.Guid? rulingSecondaryId, string state, string toNodeId, string toService, System.DateTimeOffset? undoneAt, long? version)
        {
            FromService = fromService;
            ToService = toService;
            FromNodeId = fromNodeId;
            ToNodeId = toNodeId;
            State = state;
            Version = version;
            ConfirmedAt = confirmedAt;
            UndoneAt = undoneAt;
            Basis = basis;
            RulingSecondaryId = rulingSecondaryId;
        }

        [Newtonsoft.Json.JsonProperty("fromService", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FromService { get; }

        [Newtonsoft.Json.JsonProperty("toService", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ToService { get; }

        [Newtonsoft.Json.JsonProperty("fromNodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FromNodeId { get; }

        [Newtonsoft.Json.JsonProperty("toNodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ToNodeId { get; }

        [Newtonsoft.Json.JsonProperty("state", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string State { get; }

        [Newtonsoft.Json.JsonProperty("version", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? Version { get; }

        [Newtonsoft.Json.JsonProperty("confirmedAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? ConfirmedAt { get; }

        [Newtonsoft.Json.JsonProperty("undoneAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? UndoneAt { get; }

        [Newtonsoft.Json.JsonProperty("basis", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Basis { get; }

        [Newtonsoft.Json.JsonProperty("rulingSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? RulingSecondaryId { get; }
    }
}
