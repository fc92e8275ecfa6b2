using Newtonsoft.Json;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class InstanceInfoViewModel 
    {
        [JsonConstructor]
        public InstanceInfoViewModel(System.Guid? id, string name, string scope, System.Guid? targetId, string targetType)
        {
            Id = id;
            TargetId = targetId;
            TargetType = targetType;
            Name = name;
            Scope = scope;
        }
        

        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? Id { get; }
        
        [JsonProperty("targetId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? TargetId { get; }
        
        [JsonProperty("targetType", Required = Required.Always)]
        public string TargetType { get; }
        
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; }
        
        [JsonProperty("scope", Required = Required.Always)]
        public string Scope { get; }
    }

}
