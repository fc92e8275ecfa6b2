namespace IF.GALLENEX.App.Http.Api.Client{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceAliasPageViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceAliasPageViewModel(System.Collections.Generic.ICollection<ServiceAliasViewModel> items, string nextLink, int? totalCount)
        {
            Items = items;
            NextLink = nextLink;
            TotalCount = totalCount;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("items", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ServiceAliasViewModel> Items { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("nextLink", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NextLink { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TotalCount { get; }
    
    }

}
