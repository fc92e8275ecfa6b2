namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ConfirmServiceAliasesResultViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public ConfirmServiceAliasesResultViewModel(int? confirmed)
        {
            Confirmed = confirmed;
        }
    
        [Newtonsoft.Json.JsonProperty("confirmed", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Confirmed { get; }


    }

}
