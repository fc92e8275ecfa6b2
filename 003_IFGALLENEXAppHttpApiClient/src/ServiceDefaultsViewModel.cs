namespace IF.GALLENEX.App.Http.Api.Client{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceDefaultsViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceDefaultsViewModel(int? maxTokens, string model, int? sessionTimeoutMinutes, float? temperature)
        {
            Model = model;
            MaxTokens = maxTokens;
            Temperature = temperature;
            SessionTimeoutMinutes = sessionTimeoutMinutes;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("model", Required = Newtonsoft.Json.Required.Always)]
        public string Model { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("maxTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaxTokens { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("temperature", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public float? Temperature { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("sessionTimeoutMinutes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SessionTimeoutMinutes { get; }
    
    }

}
