namespace IF.GALLENEX.App.Http.Api.Client {

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
	public class RulingRowViewModel
	{
	    [Newtonsoft.Json.JsonConstructorAttribute]
	    public RulingRowViewModel(AuthorViewModel author, string basis, System.Nullable<System.DateTimeOffset> createdAt, string decision, string fromNodeId, System.Nullable<System.Guid> gridSecondaryId, System.Nullable<bool> isCurrent, System.Nullable<bool> isWithdrawn, string kind, string nodeId, string note, System.Nullable<System.Guid> proposalSecondaryId, AuthorViewModel proposedBy, string proposedPrincipalKind, System.Nullable<System.DateTimeOffset> rangeEnd, System.Nullable<System.DateTimeOffset> rangeStart, string resolution, string resolvedNodeId, System.Nullable<System.Guid> rulingSecondaryId, string state, System.Nullable<System.DateTimeOffset> supersededAt, System.Nullable<System.Guid> supersededBySecondaryId, System.Nullable<System.Guid> supersedesSecondaryId, string toNodeId, System.Nullable<System.Guid> trackSecondaryId, string verdict, System.Nullable<int> version, System.Nullable<System.DateTimeOffset> withdrawnAt, AnchorViewModel witnessedAt)
	    {
	        RulingSecondaryId = rulingSecondaryId;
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
	        Author = author;
	        CreatedAt = createdAt;
	        ProposalSecondaryId = proposalSecondaryId;
	        ProposedBy = proposedBy;
	        ProposedPrincipalKind = proposedPrincipalKind;
	        SupersedesSecondaryId = supersedesSecondaryId;
	        SupersededBySecondaryId = supersededBySecondaryId;
	        SupersededAt = supersededAt;
	        State = state;
	        IsCurrent = isCurrent;
	        IsWithdrawn = isWithdrawn;
	        WithdrawnAt = withdrawnAt;
	        Version = version;
	    }
	    
	    [Newtonsoft.Json.JsonPropertyAttribute("rulingSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.Guid> RulingSecondaryId { get; }

	    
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

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("author", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public AuthorViewModel Author { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("createdAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.DateTimeOffset> CreatedAt { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("proposalSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.Guid> ProposalSecondaryId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("proposedBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public AuthorViewModel ProposedBy { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("proposedPrincipalKind", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string ProposedPrincipalKind { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("supersedesSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.Guid> SupersedesSecondaryId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("supersededBySecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.Guid> SupersededBySecondaryId { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("supersededAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.DateTimeOffset> SupersededAt { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("state", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string State { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("isCurrent", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<bool> IsCurrent { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("isWithdrawn", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<bool> IsWithdrawn { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("withdrawnAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<System.DateTimeOffset> WithdrawnAt { get; }

	    
	    [Newtonsoft.Json.JsonPropertyAttribute("version", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public System.Nullable<int> Version { get; }

	}

}
