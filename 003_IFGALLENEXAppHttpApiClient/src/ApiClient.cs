namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DashboardTileViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public DashboardTileViewModel(System.Nullable<System.Guid> chartSecondaryId, System.Nullable<int> gridCols, System.Nullable<int> gridMinCols, System.Nullable<int> gridMinRows, System.Nullable<int> gridRows, System.Nullable<int> gridX, System.Nullable<int> gridY, string rawHtml, string staticTileId, string title)
        {
            ChartSecondaryId = chartSecondaryId;
            RawHtml = rawHtml;
            StaticTileId = staticTileId;
            Title = title;
            GridX = gridX;
            GridY = gridY;
            GridCols = gridCols;
            GridRows = gridRows;
            GridMinCols = gridMinCols;
            GridMinRows = gridMinRows;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("chartSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> ChartSecondaryId { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("rawHtml", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RawHtml { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("staticTileId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string StaticTileId { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("title", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Title { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("gridX", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> GridX { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("gridY", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> GridY { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("gridCols", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> GridCols { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("gridRows", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> GridRows { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("gridMinCols", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> GridMinCols { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("gridMinRows", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> GridMinRows { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DashboardViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public DashboardViewModel(System.Collections.Generic.ICollection<DashboardTileViewModel> items, string title, System.Nullable<int> totalCount)
        {
            Title = title;
            Items = items;
            TotalCount = totalCount;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("title", Required = Newtonsoft.Json.Required.Always)]
        public string Title { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("items", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<DashboardTileViewModel> Items { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> TotalCount { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DataBoundaryListViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public DataBoundaryListViewModel(System.Collections.Generic.ICollection<DataBoundaryRowViewModel> items, System.Nullable<int> totalCount)
        {
            Items = items;
            TotalCount = totalCount;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("items", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<DataBoundaryRowViewModel> Items { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> TotalCount { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DataBoundaryRowViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public DataBoundaryRowViewModel(string name, System.Nullable<System.Guid> secondaryId)
        {
            SecondaryId = secondaryId;
            Name = name;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("secondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> SecondaryId { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DataViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public DataViewModel(System.Collections.Generic.ICollection<ResultViewModel> result)
        {
            Result = result;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("result", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<ResultViewModel> Result { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DeploymentChangesViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public DeploymentChangesViewModel(System.Nullable<System.DateTimeOffset> baselineSince, System.Collections.Generic.ICollection<ChangeViewModel> changes, System.Nullable<bool> overflow, System.Nullable<System.DateTimeOffset> since, System.Nullable<int> spansAnalyzed)
        {
            Changes = changes;
            Since = since;
            BaselineSince = baselineSince;
            Overflow = overflow;
            SpansAnalyzed = spansAnalyzed;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("changes", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<ChangeViewModel> Changes { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("since", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> Since { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("baselineSince", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> BaselineSince { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("overflow", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Overflow { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("spansAnalyzed", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> SpansAnalyzed { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DiagnosisIssueViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public DiagnosisIssueViewModel(System.Nullable<int> affectedTraces, System.Nullable<int> errorCount, System.Nullable<System.DateTimeOffset> firstSeen, System.Nullable<System.DateTimeOffset> lastSeen, string sampleSpanId, string sampleTraceId, string serviceName, string severity, string stackTrace, string summary)
        {
            Severity = severity;
            ServiceName = serviceName;
            Summary = summary;
            ErrorCount = errorCount;
            AffectedTraces = affectedTraces;
            FirstSeen = firstSeen;
            LastSeen = lastSeen;
            SampleTraceId = sampleTraceId;
            SampleSpanId = sampleSpanId;
            StackTrace = stackTrace;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("severity", Required = Newtonsoft.Json.Required.Always)]
        public string Severity { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("serviceName", Required = Newtonsoft.Json.Required.Always)]
        public string ServiceName { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("summary", Required = Newtonsoft.Json.Required.Always)]
        public string Summary { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("errorCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> ErrorCount { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("affectedTraces", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> AffectedTraces { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("firstSeen", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> FirstSeen { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("lastSeen", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> LastSeen { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sampleTraceId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SampleTraceId { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sampleSpanId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SampleSpanId { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("stackTrace", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string StackTrace { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DiagnosisViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public DiagnosisViewModel(string healthStatus, System.Collections.Generic.ICollection<DiagnosisIssueViewModel> issues, System.Nullable<System.DateTimeOffset> since, System.Nullable<int> totalAffectedServices, System.Nullable<int> totalErrors)
        {
            Issues = issues;
            HealthStatus = healthStatus;
            TotalErrors = totalErrors;
            TotalAffectedServices = totalAffectedServices;
            Since = since;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("issues", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<DiagnosisIssueViewModel> Issues { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("healthStatus", Required = Newtonsoft.Json.Required.Always)]
        public string HealthStatus { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("totalErrors", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> TotalErrors { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("totalAffectedServices", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> TotalAffectedServices { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("since", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> Since { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DownstreamCallViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public DownstreamCallViewModel(System.Nullable<double> avgMs, System.Nullable<int> callCount, string nodeId, string serviceName, System.Nullable<double> totalMs)
        {
            ServiceName = serviceName;
            NodeId = nodeId;
            CallCount = callCount;
            TotalMs = totalMs;
            AvgMs = avgMs;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("serviceName", Required = Newtonsoft.Json.Required.Always)]
        public string ServiceName { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("callCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> CallCount { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("totalMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> TotalMs { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("avgMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> AvgMs { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EffectivePermissionViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public EffectivePermissionViewModel(System.Nullable<bool> canRemove, string role, PermissionSourceViewModel source, string userDisplayName, string userEmail, System.Nullable<System.Guid> userSecondaryId)
        {
            UserSecondaryId = userSecondaryId;
            UserEmail = userEmail;
            UserDisplayName = userDisplayName;
            Role = role;
            Source = source;
            CanRemove = canRemove;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("userSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> UserSecondaryId { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("userEmail", Required = Newtonsoft.Json.Required.Always)]
        public string UserEmail { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("userDisplayName", Required = Newtonsoft.Json.Required.Always)]
        public string UserDisplayName { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("role", Required = Newtonsoft.Json.Required.Always)]
        public string Role { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("source", Required = Newtonsoft.Json.Required.Always)]
        public PermissionSourceViewModel Source { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("canRemove", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> CanRemove { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EffectivePermissionsListViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public EffectivePermissionsListViewModel(System.Collections.Generic.ICollection<EffectivePermissionViewModel> items, System.Nullable<int> totalCount)
        {
            Items = items;
            TotalCount = totalCount;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("items", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<EffectivePermissionViewModel> Items { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> TotalCount { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EncryptionInfoViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public EncryptionInfoViewModel(System.Nullable<int> keyVersion, System.Collections.Generic.ICollection<string> symmetricKeys)
        {
            SymmetricKeys = symmetricKeys;
            KeyVersion = keyVersion;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("symmetricKeys", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<string> SymmetricKeys { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("keyVersion", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> KeyVersion { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EndpointLatencyViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public EndpointLatencyViewModel(System.Nullable<double> avgLatencyMs, string endpointName, System.Nullable<double> errorRate, System.Nullable<double> p95LatencyMs, System.Nullable<double> p99LatencyMs, System.Nullable<int> requestCount)
        {
            EndpointName = endpointName;
            RequestCount = requestCount;
            AvgLatencyMs = avgLatencyMs;
            P95LatencyMs = p95LatencyMs;
            P99LatencyMs = p99LatencyMs;
            ErrorRate = errorRate;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("endpointName", Required = Newtonsoft.Json.Required.Always)]
        public string EndpointName { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("requestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> RequestCount { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("avgLatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> AvgLatencyMs { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("p95LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> P95LatencyMs { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("p99LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> P99LatencyMs { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("errorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> ErrorRate { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EndpointListViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public EndpointListViewModel(System.Collections.Generic.ICollection<EndpointViewModel> items, string nextLink, System.Nullable<int> totalCount)
        {
            Items = items;
            NextLink = nextLink;
            TotalCount = totalCount;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("items", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<EndpointViewModel> Items { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("nextLink", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NextLink { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> TotalCount { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EndpointViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public EndpointViewModel(System.Nullable<double> avgLatencyMs, System.Nullable<double> errorRate, string method, string name, string nodeId, System.Nullable<double> p95LatencyMs, System.Nullable<double> p99LatencyMs, System.Nullable<long> requestCount, string route, string serviceName)
        {
            Name = name;
            Method = method;
            Route = route;
            ServiceName = serviceName;
            NodeId = nodeId;
            RequestCount = requestCount;
            ErrorRate = errorRate;
            AvgLatencyMs = avgLatencyMs;
            P95LatencyMs = p95LatencyMs;
            P99LatencyMs = p99LatencyMs;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("method", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Method { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("route", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Route { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("serviceName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ServiceName { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("nodeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("requestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<long> RequestCount { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("errorRate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> ErrorRate { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("avgLatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> AvgLatencyMs { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("p95LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> P95LatencyMs { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("p99LatencyMs", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<double> P99LatencyMs { get; }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnergyInfoViewModel
    {
        [Newtonsoft.Json.JsonConstructorAttribute]
        public EnergyInfoViewModel(System.Nullable<int> level, System.Nullable<System.DateTimeOffset> resetsAt, System.Nullable<EnergyState> state)
        {
            State = state;
            Level = level;
            ResetsAt = resetsAt;
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("state", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public System.Nullable<EnergyState> State { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("level", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> Level { get; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("resetsAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> ResetsAt { get; }
    }
}
