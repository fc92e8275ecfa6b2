using System = global::System;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ChatResponseViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public ChatResponseViewModel(string content, int? energyCost, int? energyLevel, System.DateTimeOffset? energyResetsAt, EnergyState? energyState, string model, System.Collections.Generic.ICollection<ToolCallViewModel> pendingToolCalls, long? processingTimeMs, string sessionId, string spoken, string status, string thinking, System.Collections.Generic.ICollection<ToolInvocationViewModel> toolInvocations, TokenUsageViewModel usage)
        {
            Content = content;
            SessionId = sessionId;
            Usage = usage;
            ToolInvocations = toolInvocations;
            ProcessingTimeMs = processingTimeMs;
            Model = model;
            Thinking = thinking;
            Spoken = spoken;
            Status = status;
            PendingToolCalls = pendingToolCalls;
            EnergyState = energyState;
            EnergyLevel = energyLevel;
            EnergyCost = energyCost;
            EnergyResetsAt = energyResetsAt;
        }
    
        [Newtonsoft.Json.JsonProperty("content", Required = Newtonsoft.Json.Required.Always)]
        public string Content { get; }
    
        [Newtonsoft.Json.JsonProperty("sessionId", Required = Newtonsoft.Json.Required.Always)]
        public string SessionId { get; }
    
        [Newtonsoft.Json.JsonProperty("usage", Required = Newtonsoft.Json.Required.Always)]
        public TokenUsageViewModel Usage { get; }
    
        [Newtonsoft.Json.JsonProperty("toolInvocations", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<ToolInvocationViewModel> ToolInvocations { get; }
    
        [Newtonsoft.Json.JsonProperty("processingTimeMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? ProcessingTimeMs { get; }
    
        [Newtonsoft.Json.JsonProperty("model", Required = Newtonsoft.Json.Required.Always)]
        public string Model { get; }
    
        [Newtonsoft.Json.JsonProperty("thinking", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Thinking { get; }
    
        [Newtonsoft.Json.JsonProperty("spoken", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Spoken { get; }
    
        [Newtonsoft.Json.JsonProperty("status", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Status { get; }
    
        [Newtonsoft.Json.JsonProperty("pendingToolCalls", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ToolCallViewModel> PendingToolCalls { get; }
    
        [Newtonsoft.Json.JsonProperty("energyState", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public EnergyState? EnergyState { get; }
    
        [Newtonsoft.Json.JsonProperty("energyLevel", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? EnergyLevel { get; }
    
        [Newtonsoft.Json.JsonProperty("energyCost", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? EnergyCost { get; }
    
        [Newtonsoft.Json.JsonProperty("energyResetsAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? EnergyResetsAt { get; }

    }

}
