using System;
using Newtonsoft.Json;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UserTierBreakdownViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public UserTierBreakdownViewModel(System.Nullable<long> heavyTokens, System.Nullable<long> lightTokens, System.Nullable<long> mediumTokens)
        {
            HeavyTokens = heavyTokens;
            MediumTokens = mediumTokens;
            LightTokens = lightTokens;
        }
    
        [Newtonsoft.Json.JsonProperty("heavyTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<long> HeavyTokens { get; }
    
        [Newtonsoft.Json.JsonProperty("mediumTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<long> MediumTokens { get; }
    
        [Newtonsoft.Json.JsonProperty("lightTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<long> LightTokens { get; }
    }
}
