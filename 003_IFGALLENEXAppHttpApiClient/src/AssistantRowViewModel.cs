using System;
using Newtonsoft.Json;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class AssistantRowViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public AssistantRowViewModel(string aiModelHeavyName, string aiModelLightName, string aiModelMediumName, string environmentName, string name, string productExternalId, System.Nullable<System.Guid> secondaryId, string speechName)
        {
            SecondaryId = secondaryId;
            EnvironmentName = environmentName;
            Name = name;
            ProductExternalId = productExternalId;
            AiModelHeavyName = aiModelHeavyName;
            AiModelMediumName = aiModelMediumName;
            AiModelLightName = aiModelLightName;
            SpeechName = speechName;
        }
    
        [Newtonsoft.Json.JsonProperty("secondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> SecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("environmentName", Required = Newtonsoft.Json.Required.Always)]
        public string EnvironmentName { get; }
    
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }
    
        [Newtonsoft.Json.JsonProperty("productExternalId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ProductExternalId { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelHeavyName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        
        public string AiModelHeavyName { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelMediumName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        
        public string AiModelMediumName { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelLightName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        
        public string AiModelLightName { get; }
    
        [Newtonsoft.Json.JsonProperty("speechName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        
        public string SpeechName { get; }
    }
}
