using System;
using Newtonsoft.Json;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class AssistantEditModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public AssistantEditModel(System.Nullable<System.Guid> aiModelHeavySecondaryId, System.Nullable<System.Guid> aiModelLightSecondaryId, System.Nullable<System.Guid> aiModelMediumSecondaryId, System.Nullable<System.Guid> environmentSecondaryId, string name, string productExternalId, System.Nullable<System.Guid> speechSecondaryId)
        {
            EnvironmentSecondaryId = environmentSecondaryId;
            Name = name;
            ProductExternalId = productExternalId;
            AiModelHeavySecondaryId = aiModelHeavySecondaryId;
            AiModelMediumSecondaryId = aiModelMediumSecondaryId;
            AiModelLightSecondaryId = aiModelLightSecondaryId;
            SpeechSecondaryId = speechSecondaryId;
        }
    
        [Newtonsoft.Json.JsonProperty("environmentSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> EnvironmentSecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }
    
        [Newtonsoft.Json.JsonProperty("productExternalId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ProductExternalId { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelHeavySecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> AiModelHeavySecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelMediumSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> AiModelMediumSecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("aiModelLightSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> AiModelLightSecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("speechSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> SpeechSecondaryId { get; }
    }
}
