namespace IF.GALLENEX.App.Http.Api.Client
{
    /// <summary>
    /// Result of accepting an invitation.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AcceptInvitationResponseViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AcceptInvitationResponseViewModel(System.Nullable<System.Guid> environmentSecondaryId, string errorMessage, System.Nullable<bool> success, System.Nullable<System.Guid> tenantSecondaryId)
        {
            Success = success;
            TenantSecondaryId = tenantSecondaryId;
            EnvironmentSecondaryId = environmentSecondaryId;
            ErrorMessage = errorMessage;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("success", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Success { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("tenantSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> TenantSecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("environmentSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> EnvironmentSecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("errorMessage", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ErrorMessage { get; }
    }

    /// <summary>
    /// Create an AI model inside one of the tenant's data boundaries.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AiModelCreateModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AiModelCreateModel(string apiKey, System.Nullable<System.Guid> dataBoundarySecondaryId, System.Nullable<bool> dedicated, string deploymentName, System.Nullable<bool> ignoreTlsErrors, string modelVersion, System.Nullable<bool> tls, string uri)
        {
            DataBoundarySecondaryId = dataBoundarySecondaryId;
            Dedicated = dedicated;
            Uri = uri;
            Tls = tls;
            IgnoreTlsErrors = ignoreTlsErrors;
            ApiKey = apiKey;
            DeploymentName = deploymentName;
            ModelVersion = modelVersion;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("dataBoundarySecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> DataBoundarySecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("dedicated", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Dedicated { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("uri", Required = Newtonsoft.Json.Required.Always)]
        public string Uri { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("tls", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Tls { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("ignoreTlsErrors", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> IgnoreTlsErrors { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("apiKey", Required = Newtonsoft.Json.Required.Always)]
        public string ApiKey { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("deploymentName", Required = Newtonsoft.Json.Required.Always)]
        public string DeploymentName { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("modelVersion", Required = Newtonsoft.Json.Required.Always)]
        public string ModelVersion { get; }
    }

    /// <summary>
    /// Edit payload for an AI model. The data boundary the model
    /// belongs to is not part of the edit.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AiModelEditModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AiModelEditModel(string apiKey, System.Nullable<bool> dedicated, string deploymentName, System.Nullable<bool> ignoreTlsErrors, string modelVersion, System.Nullable<bool> tls, string uri)
        {
            Dedicated = dedicated;
            Uri = uri;
            Tls = tls;
            IgnoreTlsErrors = ignoreTlsErrors;
            ApiKey = apiKey;
            DeploymentName = deploymentName;
            ModelVersion = modelVersion;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("dedicated", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Dedicated { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("uri", Required = Newtonsoft.Json.Required.Always)]
        public string Uri { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("tls", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Tls { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("ignoreTlsErrors", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> IgnoreTlsErrors { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("apiKey", Required = Newtonsoft.Json.Required.Always)]
        public string ApiKey { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("deploymentName", Required = Newtonsoft.Json.Required.Always)]
        public string DeploymentName { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("modelVersion", Required = Newtonsoft.Json.Required.Always)]
        public string ModelVersion { get; }
    }

    /// <summary>
    /// Paginated view of the tenant's AI model inventory.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AiModelListViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AiModelListViewModel(System.Collections.Generic.ICollection<AiModelRowViewModel> items, System.Nullable<int> totalCount)
        {
            Items = items;
            TotalCount = totalCount;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("items", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<AiModelRowViewModel> Items { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> TotalCount { get; }
    }

    /// <summary>
    /// Slim row shape for the list endpoint. Avoids returning the
    /// api key on every list call.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AiModelRowViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AiModelRowViewModel(string dataBoundaryName, string deploymentName, string modelVersion, System.Nullable<System.Guid> secondaryId, string uri)
        {
            SecondaryId = secondaryId;
            DataBoundaryName = dataBoundaryName;
            Uri = uri;
            DeploymentName = deploymentName;
            ModelVersion = modelVersion;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("secondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> SecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("dataBoundaryName", Required = Newtonsoft.Json.Required.Always)]
        public string DataBoundaryName { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("uri", Required = Newtonsoft.Json.Required.Always)]
        public string Uri { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("deploymentName", Required = Newtonsoft.Json.Required.Always)]
        public string DeploymentName { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("modelVersion", Required = Newtonsoft.Json.Required.Always)]
        public string ModelVersion { get; }
    }

    /// <summary>
    /// Full AI model record returned by the detail endpoint.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AiModelViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AiModelViewModel(string apiKey, string dataBoundaryName, System.Nullable<System.Guid> dataBoundarySecondaryId, System.Nullable<bool> dedicated, string deploymentName, System.Nullable<bool> ignoreTlsErrors, string modelVersion, System.Nullable<System.Guid> secondaryId, System.Nullable<bool> tls, string uri)
        {
            SecondaryId = secondaryId;
            DataBoundarySecondaryId = dataBoundarySecondaryId;
            DataBoundaryName = dataBoundaryName;
            Dedicated = dedicated;
            Uri = uri;
            Tls = tls;
            IgnoreTlsErrors = ignoreTlsErrors;
            ApiKey = apiKey;
            DeploymentName = deploymentName;
            ModelVersion = modelVersion;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("secondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> SecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("dataBoundarySecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> DataBoundarySecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("dataBoundaryName", Required = Newtonsoft.Json.Required.Always)]
        public string DataBoundaryName { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("dedicated", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Dedicated { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("uri", Required = Newtonsoft.Json.Required.Always)]
        public string Uri { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("tls", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Tls { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("ignoreTlsErrors", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> IgnoreTlsErrors { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("apiKey", Required = Newtonsoft.Json.Required.Always)]
        public string ApiKey { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("deploymentName", Required = Newtonsoft.Json.Required.Always)]
        public string DeploymentName { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("modelVersion", Required = Newtonsoft.Json.Required.Always)]
        public string ModelVersion { get; }
    }

    /// <summary>
    /// Alert summary for the dashboard - "what needs attention".
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AlertSummaryViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AlertSummaryViewModel(System.Collections.Generic.ICollection<AlertViewModel> alerts, System.Nullable<int> criticalCount, string note, System.Nullable<bool> overflow, System.Nullable<System.DateTimeOffset> since, System.Nullable<int> spansAnalyzed, string systemStatus, System.Nullable<int> totalAlerts, System.Nullable<int> warningCount)
        {
            TotalAlerts = totalAlerts;
            CriticalCount = criticalCount;
            WarningCount = warningCount;
            SystemStatus = systemStatus;
            Alerts = alerts;
            Note = note;
            Since = since;
            Overflow = overflow;
            SpansAnalyzed = spansAnalyzed;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("totalAlerts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> TotalAlerts { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("criticalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> CriticalCount { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("warningCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> WarningCount { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("systemStatus", Required = Newtonsoft.Json.Required.Always)]
        public string SystemStatus { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("alerts", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<AlertViewModel> Alerts { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("note", Required = Newtonsoft.Json.Required.Always)]
        public string Note { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("since", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> Since { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("overflow", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Overflow { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("spansAnalyzed", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> SpansAnalyzed { get; }
    }

    /// <summary>
    /// Single alert item.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AlertViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AlertViewModel(string condition, string scope, string severity)
        {
            Severity = severity;
            Scope = scope;
            Condition = condition;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("severity", Required = Newtonsoft.Json.Required.Always)]
        public string Severity { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("scope", Required = Newtonsoft.Json.Required.Always)]
        public string Scope { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("condition", Required = Newtonsoft.Json.Required.Always)]
        public string Condition { get; }
    }

    /// <summary>
    /// Input for an invariant's anchor: a `nodeId` or a `takeSecondaryId`,
    /// plus an optional offset.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AnchorInputModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AnchorInputModel(string nodeId, System.Nullable<long> offsetMs, System.Nullable<System.Guid> takeSecondaryId)
        {
            NodeId = nodeId;
            TakeSecondaryId = takeSecondaryId;
            OffsetMs = offsetMs;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("takeSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> TakeSecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("offsetMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<long> OffsetMs { get; }
    }

    /// <summary>
    /// Anchor for an invariant: a node or take, and the offset to test from.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AnchorViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AnchorViewModel(string nodeId, System.Nullable<long> offsetMs, System.Nullable<System.Guid> takeSecondaryId)
        {
            NodeId = nodeId;
            TakeSecondaryId = takeSecondaryId;
            OffsetMs = offsetMs;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("takeSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> TakeSecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("offsetMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<long> OffsetMs { get; }
    }

    /// <summary>
    /// Returned management API key for an environment.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class ApiKeyViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public ApiKeyViewModel(System.Nullable<bool> isExpired, string key, string name, System.Nullable<System.DateTimeOffset> validTo)
        {
            Key = key;
            Name = name;
            ValidTo = validTo;
            IsExpired = isExpired;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("key", Required = Newtonsoft.Json.Required.Always)]
        public string Key { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("validTo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> ValidTo { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("isExpired", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> IsExpired { get; }
    }

    /// <summary>
    /// Model for applying a promotion code to the authenticated tenant's subscription.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class ApplyPromotionCodeToSubscriptionModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public ApplyPromotionCodeToSubscriptionModel(string promotionCode)
        {
            PromotionCode = promotionCode;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("promotionCode", Required = Newtonsoft.Json.Required.Always)]
        public string PromotionCode { get; }
    }

    /// <summary>
    /// Result metadata for applying a promotion code.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class ApplyPromotionCodeToSubscriptionViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public ApplyPromotionCodeToSubscriptionViewModel()
        {
        }
    }

    /// <summary>
    /// A single graph.assertion audit row.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AssertionAuditEntryViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AssertionAuditEntryViewModel(AuthorViewModel actor, string assertionKind, System.Nullable<System.Guid> auditSecondaryId, string changeKind, string nodeId, System.Nullable<System.DateTimeOffset> occurredAt, string principalKind, System.Nullable<System.Guid> proposalSecondaryId, string resolvedNodeId, string summary, System.Nullable<System.Guid> supersedesSecondaryId, System.Nullable<System.Guid> targetSecondaryId)
        {
            AuditSecondaryId = auditSecondaryId;
            OccurredAt = occurredAt;
            AssertionKind = assertionKind;
            ChangeKind = changeKind;
            Actor = actor;
            PrincipalKind = principalKind;
            TargetSecondaryId = targetSecondaryId;
            NodeId = nodeId;
            ResolvedNodeId = resolvedNodeId;
            SupersedesSecondaryId = supersedesSecondaryId;
            ProposalSecondaryId = proposalSecondaryId;
            Summary = summary;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("auditSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> AuditSecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("occurredAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> OccurredAt { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("assertionKind", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AssertionKind { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("changeKind", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ChangeKind { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("actor", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AuthorViewModel Actor { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("principalKind", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrincipalKind { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("targetSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> TargetSecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("resolvedNodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ResolvedNodeId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("supersedesSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> SupersedesSecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("proposalSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> ProposalSecondaryId { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("summary", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Summary { get; }
    }

    /// <summary>
    /// One page of assertion-audit rows with an optional link to the next page.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AssertionAuditPageViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AssertionAuditPageViewModel(System.Collections.Generic.ICollection<AssertionAuditEntryViewModel> items, string nextLink, System.Nullable<long> totalCount)
        {
            Items = items;
            NextLink = nextLink;
            TotalCount = totalCount;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("items", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<AssertionAuditEntryViewModel> Items { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("nextLink", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NextLink { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<long> TotalCount { get; }
    }

    /// <summary>
    /// Assistant identity and tier ladder.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AssistantInfoViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AssistantInfoViewModel(System.Nullable<System.Guid> id, string name, AssistantTiersViewModel tiers)
        {
            Id = id;
            Name = name;
            Tiers = tiers;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("id", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> Id { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("tiers", Required = Newtonsoft.Json.Required.Always)]
        public AssistantTiersViewModel Tiers { get; }
    }

    /// <summary>
    /// Assistant's view of the current tenant's energy state.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class AssistantStatusViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public AssistantStatusViewModel(System.Nullable<bool> canExhaust, System.Nullable<int> energyLevel, System.Nullable<System.DateTimeOffset> rechargesAt, System.Nullable<EnergySource> source, System.Nullable<EnergyState> state, string tierName)
        {
            EnergyLevel = energyLevel;
            State = state;
            Source = source;
            RechargesAt = rechargesAt;
            CanExhaust = canExhaust;
            TierName = tierName;
        }

        [Newtonsoft.Json.JsonPropertyAttribute("energyLevel", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> EnergyLevel { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("state", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverterAttribute(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public System.Nullable<EnergyState> State { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("source", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverterAttribute(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public System.Nullable<EnergySource> Source { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("rechargesAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> RechargesAt { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("canExhaust", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> CanExhaust { get; }

        [Newtonsoft.Json.JsonPropertyAttribute("tierName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TierName { get; }
    }

}
