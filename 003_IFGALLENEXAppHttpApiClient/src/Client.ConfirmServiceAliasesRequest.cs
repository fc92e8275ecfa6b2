using System = global::System;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ConfirmServiceAliasesRequest
    {
        [Newtonsoft.Json.JsonConstructor]
        public ConfirmServiceAliasesRequest(System.Collections.Generic.ICollection<ObservedAliasRequest> aliases)
        {
            Aliases = aliases;
        }
    
        [Newtonsoft.Json.JsonProperty("aliases", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<ObservedAliasRequest> Aliases { get; }


    }

}
