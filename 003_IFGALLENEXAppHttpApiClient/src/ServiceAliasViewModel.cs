namespace IF.GALLENEX.App.Http.Api.Client{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceAliasViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceAliasViewModel(string address, int? confirmations, System.DateTimeOffset? firstConfirmed, System.DateTimeOffset? lastConfirmed, long? longestGapSeconds, string service)
        {
            Address = address;
            Service = service;
            FirstConfirmed = firstConfirmed;
            LastConfirmed = lastConfirmed;
            Confirmations = confirmations;
            LongestGapSeconds = longestGapSeconds;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("address", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Address { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("service", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Service { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("firstConfirmed", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? FirstConfirmed { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("lastConfirmed", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? LastConfirmed { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("confirmations", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Confirmations { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("longestGapSeconds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? LongestGapSeconds { get; }
    
    }

}
