using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class AssistantListViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public AssistantListViewModel(System.Collections.Generic.ICollection<AssistantRowViewModel> items, System.Nullable<int> totalCount)
        {
            Items = items;
            TotalCount = totalCount;
        }
    
        [Newtonsoft.Json.JsonProperty("items", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<AssistantRowViewModel> Items { get; }
    
        [Newtonsoft.Json.JsonProperty("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> TotalCount { get; }
    }
}
