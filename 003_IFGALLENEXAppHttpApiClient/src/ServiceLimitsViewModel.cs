namespace IF.GALLENEX.App.Http.Api.Client{
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceLimitsViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceLimitsViewModel(int? maxHistoryMessages, int? maxPromptLength, int? maxTokensLimit)
        {
            MaxPromptLength = maxPromptLength;
            MaxTokensLimit = maxTokensLimit;
            MaxHistoryMessages = maxHistoryMessages;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("maxPromptLength", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaxPromptLength { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("maxTokensLimit", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaxTokensLimit { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("maxHistoryMessages", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaxHistoryMessages { get; }
    
    }

}
