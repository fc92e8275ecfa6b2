namespace IF.GALLENEX.App.Http.Api.Client{
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceInstanceListViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceInstanceListViewModel(System.Collections.Generic.ICollection<ServiceInstanceViewModel> items, string nextLink, int? totalCount)
        {
            Items = items;
            TotalCount = totalCount;
            NextLink = nextLink;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("items", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<ServiceInstanceViewModel> Items { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TotalCount { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("nextLink", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NextLink { get; }
    
    }

}
