using System;
using Newtonsoft.Json;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class AssistantViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public AssistantViewModel(string aiModelHeavyName, System.Nullable<System.Guid> aiModelHeavySecondaryId, string aiModelLightName, System.Nullable<System.Guid> aiModelLightSecondaryId, string aiModelMediumName, System.Nullable<System.Guid> aiModelMediumSecondaryId, string environmentName, System.Nullable<System.Guid> environmentSecondaryId, string name, string productExternalId, System.Nullable<System.Guid> secondaryId, string speechName, System.Nullable<System.Guid> speechSecondaryId)
        {
            SecondaryId = secondaryId;
            EnvironmentSecondaryId = environmentSecondaryId;
            EnvironmentName = environmentName;
            Name = name;
            ProductExternalId = productExternalId;
            AiModelHeavySecondaryId = aiModelHeavySecondaryId;
            AiModelHeavyName = aiModelHeavyName;
            AiModelMediumSecondaryId = aiModelMediumSecondaryId;
            AiModelMediumName = aiModelMediumName;
            AiModelLightSecondaryId = aiModelLightSecondaryId;
            AiModelLightName = aiModelLightName;
            SpeechSecondaryId = speechSecondaryId;
            SpeechName = speechName;
        }
    
        [Newtonsoft.Json.JsonProperty("secondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> SecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("environmentSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> EnvironmentSecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("environmentName", Required = Newtonsoft.Json.Required.Always)]
        public string EnvironmentName { get; }
    
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }
    
        [Newtonsoft.Json.JsonProperty("productExternalId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ProductExternalId { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelHeavySecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> AiModelHeavySecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelHeavyName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        
        public string AiModelHeavyName { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelMediumSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> AiModelMediumSecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelMediumName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        
        public string AiModelMediumName { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelLightSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> AiModelLightSecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelLightName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        
        public string AiModelLightName { get; }
    
        [Newtonsoft.Json.JsonProperty("speechSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> SpeechSecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("speechName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        
        public string SpeechName { get; }
    }
}
