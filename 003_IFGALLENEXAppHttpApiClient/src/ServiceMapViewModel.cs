namespace IF.GALLENEX.App.Http.Api.Client{
    using System = global::System;
    
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceMapViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute()]
        public ServiceMapViewModel(System.Collections.Generic.ICollection<ServiceNodeViewModel> services, System.DateTimeOffset? since, int? totalServices)
        {
            Services = services;
            TotalServices = totalServices;
            Since = since;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("services", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<ServiceNodeViewModel> Services { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("totalServices", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TotalServices { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("since", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? Since { get; }
    
    }

}
