namespace IF.GALLENEX.App.Http.Api.Client {

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
	public class RulingProposalViewModel
	{
	    [Newtonsoft.Json.JsonConstructorAttribute]
	    public RulingProposalViewModel(string basis, System.Nullable<bool> canDecide, System.Nullable<System.DateTimeOffset> decidedAt, AuthorViewModel decidedBy, string decision, string declineReason, string fromNodeId, System.Nullable<System.Guid> gridSecondaryId, string kind, string nodeId, string note, string principalKind, System.Nullable<System.Guid> proposalSecondaryId, System.Nullable<System.DateTimeOffset> proposedAt, AuthorViewModel proposedBy, System.Nullable<System.DateTimeOffset> rangeEnd, System.Nullable<System.DateTimeOffset> rangeStart, string resolution, string resolvedNodeId, System.Nullable<System.Guid> rulingSecondaryId, string status, string toNodeId, System.Nullable<System.Guid> trackSecondaryId, string verdict, AnchorViewModel witnessedAt)
	    {
	        ProposalSecondaryId = proposalSecondaryId;
	        GridSecondaryId = gridSecondaryId;
	        Kind = kind;
	        NodeId = nodeId;
	        ResolvedNodeId = resolvedNodeId;
	        Resolution = resolution;
	        Verdict = verdict;
	        FromNodeId = fromNodeId;
	        ToNodeId = toNodeId;
	        Decision = decision;
	        Basis = basis;
	        TrackSecondaryId = trackSecondaryId;
	        RangeStart = rangeStart;
	        RangeEnd = rangeEnd;
	        WitnessedAt = witnessedAt;
	        Note = note;
	        ProposedBy = proposedBy;
	        PrincipalKind = principalKind;
	        ProposedAt = proposedAt;
	        Status = status;
	        DecidedBy = decidedBy;
	        DecidedAt = decidedAt;
	        DeclineReason = declineReason;
	        RulingSecondaryId = rulingSecondaryId;
	        CanDecide = canDecide;
	    }
	    
	    [Newtonsoft.Json.JsonPropertyAttribute("proposalSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.Guid> ProposalSecondaryId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("gridSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.Guid> GridSecondaryId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("kind", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string Kind { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string NodeId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("resolvedNodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string ResolvedNodeId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("resolution", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string Resolution { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("verdict", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string Verdict { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("fromNodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string FromNodeId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("toNodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string ToNodeId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("decision", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string Decision { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("basis", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string Basis { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("trackSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.Guid> TrackSecondaryId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("rangeStart", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.DateTimeOffset> RangeStart { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("rangeEnd", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.DateTimeOffset> RangeEnd { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("witnessedAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public AnchorViewModel WitnessedAt { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("note", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string Note { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("proposedBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public AuthorViewModel ProposedBy { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("principalKind", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string PrincipalKind { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("proposedAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.DateTimeOffset> ProposedAt { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("status", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string Status { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("decidedBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public AuthorViewModel DecidedBy { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("decidedAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.DateTimeOffset> DecidedAt { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("declineReason", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string DeclineReason { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("rulingSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.Guid> RulingSecondaryId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("canDecide", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<bool> CanDecide { get; }

	}

}
