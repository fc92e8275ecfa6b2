namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;
    using Newtonsoft = global::Newtonsoft;
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class SessionViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public SessionViewModel(System.DateTimeOffset? createdAt, System.Guid? gridSecondaryId, int? messageCount, System.Collections.Generic.ICollection<SessionMessageViewModel> messages, string sessionId, long? totalTokens, System.DateTimeOffset? updatedAt, System.Guid? userSecondaryId)
        {
            SessionId = sessionId;
            UserSecondaryId = userSecondaryId;
            GridSecondaryId = gridSecondaryId;
            CreatedAt = createdAt;
            UpdatedAt = updatedAt;
            MessageCount = messageCount;
            TotalTokens = totalTokens;
            Messages = messages;
        }

        [Newtonsoft.Json.JsonProperty("sessionId", Required = Newtonsoft.Json.Required.Always)]
        public string SessionId { get; }

        [Newtonsoft.Json.JsonProperty("userSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? UserSecondaryId { get; }

        [Newtonsoft.Json.JsonProperty("gridSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? GridSecondaryId { get; }

        [Newtonsoft.Json.JsonProperty("createdAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? CreatedAt { get; }

        [Newtonsoft.Json.JsonProperty("updatedAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? UpdatedAt { get; }

        [Newtonsoft.Json.JsonProperty("messageCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MessageCount { get; }

        [Newtonsoft.Json.JsonProperty("totalTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? TotalTokens { get; }

        [Newtonsoft.Json.JsonProperty("messages", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<SessionMessageViewModel> Messages { get; }
    }
}
