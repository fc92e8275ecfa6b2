namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class CurrentUserViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public CurrentUserViewModel(string displayName, System.DateTimeOffset? memberSince, System.Guid? userSecondaryId)
        {
            UserSecondaryId = userSecondaryId;
            DisplayName = displayName;
            MemberSince = memberSince;
        }
    
        [Newtonsoft.Json.JsonProperty("userSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? UserSecondaryId { get; }
    
        [Newtonsoft.Json.JsonProperty("displayName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DisplayName { get; }
    
        [Newtonsoft.Json.JsonProperty("memberSince", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? MemberSince { get; }

    }

}
