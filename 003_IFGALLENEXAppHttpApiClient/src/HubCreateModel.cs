using Newtonsoft.Json;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class HubCreateModel 
    {
        [JsonConstructor]
        public HubCreateModel(System.Guid? dataBoundarySecondaryId, bool? dedicated, bool? ignoreTlsErrors, string password, bool? tls, string uri, string userName, string virtualHost)
        {
            DataBoundarySecondaryId = dataBoundarySecondaryId;
            Dedicated = dedicated;
            Uri = uri;
            Tls = tls;
            IgnoreTlsErrors = ignoreTlsErrors;
            UserName = userName;
            Password = password;
            VirtualHost = virtualHost;
        }
        

        [JsonProperty("dataBoundarySecondaryId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? DataBoundarySecondaryId { get; }
        
        [JsonProperty("dedicated", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dedicated { get; }
        
        [JsonProperty("uri", Required = Required.Always)]
        public string Uri { get; }
        
        [JsonProperty("tls", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Tls { get; }
        
        [JsonProperty("ignoreTlsErrors", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IgnoreTlsErrors { get; }
        
        [JsonProperty("userName", Required = Required.Always)]
        public string UserName { get; }
        
        [JsonProperty("password", Required = Required.Always)]
        public string Password { get; }
        
        [JsonProperty("virtualHost", Required = Required.Always)]
        public string VirtualHost { get; }
    }

}
