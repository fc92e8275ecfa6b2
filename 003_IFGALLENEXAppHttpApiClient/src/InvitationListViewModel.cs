using Newtonsoft.Json;
using System.Collections.Generic;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class InvitationListViewModel 
    {
        [JsonConstructor]
        public InvitationListViewModel(System.Collections.Generic.ICollection<InvitationRowViewModel> items, int? totalCount)
        {
            Items = items;
            TotalCount = totalCount;
        }
        

        [JsonProperty("items", Required = Required.Always)]
        public System.Collections.Generic.ICollection<InvitationRowViewModel> Items { get; }
        
        [JsonProperty("totalCount", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? TotalCount { get; }
    }

}
