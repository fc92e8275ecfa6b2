namespace IF.GALLENEX.App.Http.Api.Client {

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
	public class SeatViewModel
	{
	    [Newtonsoft.Json.JsonConstructorAttribute]
	    public SeatViewModel(System.Nullable<System.DateTimeOffset> claimedAt, System.Nullable<System.DateTimeOffset> lastActiveAt, System.Nullable<bool> pinned, System.Nullable<System.Guid> seatSecondaryId, string status, string userDisplayName, string userEmail, System.Nullable<System.DateTimeOffset> validUntil)
	    {
	        SeatSecondaryId = seatSecondaryId;
	        UserDisplayName = userDisplayName;
	        UserEmail = userEmail;
	        Pinned = pinned;
	        ClaimedAt = claimedAt;
	        LastActiveAt = lastActiveAt;
	        ValidUntil = validUntil;
	        Status = status;
	    }
	    
	    [Newtonsoft.Json.JsonPropertyAttribute("seatSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.Guid> SeatSecondaryId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("userDisplayName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string UserDisplayName { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("userEmail", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string UserEmail { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("pinned", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<bool> Pinned { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("claimedAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.DateTimeOffset> ClaimedAt { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("lastActiveAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.DateTimeOffset> LastActiveAt { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("validUntil", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.DateTimeOffset> ValidUntil { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("status", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string Status { get; }

	}

}
