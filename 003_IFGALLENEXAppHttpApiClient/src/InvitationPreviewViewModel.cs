using Newtonsoft.Json;
using System;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class InvitationPreviewViewModel 
    {
        [JsonConstructor]
        public InvitationPreviewViewModel(string errorMessage, System.DateTimeOffset? expiration, string inviterName, bool? isAccepted, bool? isExpired, string resourceName, string resourceType, string role)
        {
            ResourceName = resourceName;
            ResourceType = resourceType;
            InviterName = inviterName;
            Expiration = expiration;
            Role = role;
            IsExpired = isExpired;
            IsAccepted = isAccepted;
            ErrorMessage = errorMessage;
        }
        

        [JsonProperty("resourceName", Required = Required.Always)]
        public string ResourceName { get; }
        
        [JsonProperty("resourceType", Required = Required.Always)]
        public string ResourceType { get; }
        
        [JsonProperty("inviterName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string InviterName { get; }
        
        [JsonProperty("expiration", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(DateFormatConverter))]
        public System.DateTimeOffset? Expiration { get; }
        
        [JsonProperty("role", Required = Required.Always)]
        public string Role { get; }
        
        [JsonProperty("isExpired", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsExpired { get; }
        
        [JsonProperty("isAccepted", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsAccepted { get; }
        
        [JsonProperty("errorMessage", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; }
    }

}
