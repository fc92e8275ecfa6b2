namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;
    using Newtonsoft = global::Newtonsoft;
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class SessionMessageViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public SessionMessageViewModel(string content, string role, System.DateTimeOffset? timestamp, System.Collections.Generic.ICollection<ToolInvocationViewModel> toolInvocations, TokenUsageViewModel usage)
        {
            Role = role;
            Content = content;
            Timestamp = timestamp;
            Usage = usage;
            ToolInvocations = toolInvocations;
        }

        [Newtonsoft.Json.JsonProperty("role", Required = Newtonsoft.Json.Required.Always)]
        public string Role { get; }

        [Newtonsoft.Json.JsonProperty("content", Required = Newtonsoft.Json.Required.Always)]
        public string Content { get; }

        [Newtonsoft.Json.JsonProperty("timestamp", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? Timestamp { get; }

        [Newtonsoft.Json.JsonProperty("usage", Required = Newtonsoft.Json.Required.Always)]
        public TokenUsageViewModel Usage { get; }

        [Newtonsoft.Json.JsonProperty("toolInvocations", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<ToolInvocationViewModel> ToolInvocations { get; }
    }
}
