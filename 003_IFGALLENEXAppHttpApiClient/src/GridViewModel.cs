using Newtonsoft.Json;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridViewModel 
    {
        [JsonConstructor]
        public GridViewModel(string environmentName, System.Guid? environmentSecondaryId, string layoutSource, string name, Scope? scope)
        {
            EnvironmentSecondaryId = environmentSecondaryId;
            EnvironmentName = environmentName;
            Name = name;
            Scope = scope;
            LayoutSource = layoutSource;
        }
        

        [JsonProperty("environmentSecondaryId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? EnvironmentSecondaryId { get; }
        
        [JsonProperty("environmentName", Required = Required.Always)]
        public string EnvironmentName { get; }
        
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; }
        
        [JsonProperty("scope", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Scope? Scope { get; }
        
        [JsonProperty("layoutSource", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string LayoutSource { get; }
    }

}
