namespace IF.GALLENEX.App.Http.Api.Client
{
    #pragma warning disable 108 // Disable "CS0108 '{derivedDto}.ToJson()' hides inherited member '{dtoBase}.ToJson()'. Use the new keyword if hiding was intended."
    #pragma warning disable 114 // Disable "CS0114 '{derivedDto}.RaisePropertyChanged(String)' hides inherited member 'dtoBase.RaisePropertyChanged(String)'. To make the current member override that implementation, add the override keyword. Otherwise add the new keyword."
    #pragma warning disable 472 // Disable "CS0472 The result of the expression is always 'false' since a value of type 'Int32' is never equal to 'null' of type 'Int32?'
    #pragma warning disable 1573 // Disable "CS1573: Parameter '...' has no matching param tag in the XML comment for ...
    #pragma warning disable 1591 // Disable "CS1591 Missing XML comment for publicly visible type or member '...'"

    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IAPMClient : IF.Api.Http.Abstractions.IVersionedApiClient
    {
        System.Threading.Tasks.Task<TrackViewModel> CreateTrackAsync(System.Guid gridSecondaryId, CreateTrackInputModel body);

        System.Threading.Tasks.Task<TrackViewModel> CreateTrackAsync(System.Guid gridSecondaryId, CreateTrackInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<GridTracksViewModel> GetGridTracksAsync(System.Guid gridSecondaryId, bool? mineOnly);

        System.Threading.Tasks.Task<GridTracksViewModel> GetGridTracksAsync(System.Guid gridSecondaryId, bool? mineOnly, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<TrackViewModel> GetTrackAsync(System.Guid trackSecondaryId);

        System.Threading.Tasks.Task<TrackViewModel> GetTrackAsync(System.Guid trackSecondaryId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<TrackViewModel> RenameTrackAsync(System.Guid trackSecondaryId, RenameTrackInputModel body);

        System.Threading.Tasks.Task<TrackViewModel> RenameTrackAsync(System.Guid trackSecondaryId, RenameTrackInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task SetTrackRecordAsync(System.Guid trackSecondaryId, SetTrackRecordInputModel body);

        System.Threading.Tasks.Task SetTrackRecordAsync(System.Guid trackSecondaryId, SetTrackRecordInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<TraceRowViewModel> GetTraceAsync(System.Guid gridSecondaryId, string spanId);

        System.Threading.Tasks.Task<TraceRowViewModel> GetTraceAsync(System.Guid gridSecondaryId, string spanId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<TraceListViewModel> GetTracesAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string cursor, int? limit, TraceListFilterModel body);

        System.Threading.Tasks.Task<TraceListViewModel> GetTracesAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string cursor, int? limit, TraceListFilterModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<TraceFilterListViewModel> GetTraceFiltersAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<TraceFilterListViewModel> GetTraceFiltersAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<SpanListViewModel> GetTraceSpansAsync(System.Guid gridSecondaryId, string traceId);

        System.Threading.Tasks.Task<SpanListViewModel> GetTraceSpansAsync(System.Guid gridSecondaryId, string traceId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<TraceLogListViewModel> GetTraceLogsAsync(System.Guid gridSecondaryId, string traceId);

        System.Threading.Tasks.Task<TraceLogListViewModel> GetTraceLogsAsync(System.Guid gridSecondaryId, string traceId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<TraceErrorListViewModel> GetTraceErrorsAsync(System.Guid gridSecondaryId, string traceId);

        System.Threading.Tasks.Task<TraceErrorListViewModel> GetTraceErrorsAsync(System.Guid gridSecondaryId, string traceId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<SpanTagListViewModel> GetTraceSpanTagsAsync(System.Guid gridSecondaryId, string spanId);

        System.Threading.Tasks.Task<SpanTagListViewModel> GetTraceSpanTagsAsync(System.Guid gridSecondaryId, string spanId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<SpanEventListViewModel> GetTraceSpanEventsAsync(System.Guid gridSecondaryId, string spanId);

        System.Threading.Tasks.Task<SpanEventListViewModel> GetTraceSpanEventsAsync(System.Guid gridSecondaryId, string spanId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ServiceVersionListViewModel> GetGridServiceVersionsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string service, bool? current, string sort, string cursor, int? limit);

        System.Threading.Tasks.Task<ServiceVersionListViewModel> GetGridServiceVersionsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string service, bool? current, string sort, string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ServiceInstanceListViewModel> GetGridServiceInstancesAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.DateTimeOffset? activeFrom, string service, string cursor, int? limit);

        System.Threading.Tasks.Task<ServiceInstanceListViewModel> GetGridServiceInstancesAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.DateTimeOffset? activeFrom, string service, string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<AssertionAuditPageViewModel> GetGridAssertionAuditsAsync(System.Guid gridSecondaryId, string nodeId, System.Collections.Generic.IEnumerable<string> changeKind, System.Guid? actorUserSecondaryId, System.Guid? targetSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string sort, string cursor, int? limit);

        System.Threading.Tasks.Task<AssertionAuditPageViewModel> GetGridAssertionAuditsAsync(System.Guid gridSecondaryId, string nodeId, System.Collections.Generic.IEnumerable<string> changeKind, System.Guid? actorUserSecondaryId, System.Guid? targetSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string sort, string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingViewModel> ConfirmRenameAsync(System.Guid gridSecondaryId, System.Guid proposalSecondaryId, string idempotency_Key);

        System.Threading.Tasks.Task<RulingViewModel> ConfirmRenameAsync(System.Guid gridSecondaryId, System.Guid proposalSecondaryId, string idempotency_Key, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingViewModel> RejectRenameAsync(System.Guid gridSecondaryId, System.Guid proposalSecondaryId, string idempotency_Key, RulingActionReasonInputModel body);

        System.Threading.Tasks.Task<RulingViewModel> RejectRenameAsync(System.Guid gridSecondaryId, System.Guid proposalSecondaryId, string idempotency_Key, RulingActionReasonInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RenameHistoryPageViewModel> GetGridRenameHistoryAsync(System.Guid gridSecondaryId, string nodeId, string cursor, int? limit);

        System.Threading.Tasks.Task<RenameHistoryPageViewModel> GetGridRenameHistoryAsync(System.Guid gridSecondaryId, string nodeId, string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingViewModel> CreateRulingAsync(System.Guid gridSecondaryId, string idempotency_Key, CreateRulingInputModel body);

        System.Threading.Tasks.Task<RulingViewModel> CreateRulingAsync(System.Guid gridSecondaryId, string idempotency_Key, CreateRulingInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingPageViewModel> GetGridRulingsAsync(System.Guid gridSecondaryId, string nodeId, string kind, System.Collections.Generic.IEnumerable<string> verdict, System.Collections.Generic.IEnumerable<string> state, System.Guid? trackSecondaryId, bool? includeSuperseded, bool? includeWithdrawn, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string sort, string cursor, int? limit);

        System.Threading.Tasks.Task<RulingPageViewModel> GetGridRulingsAsync(System.Guid gridSecondaryId, string nodeId, string kind, System.Collections.Generic.IEnumerable<string> verdict, System.Collections.Generic.IEnumerable<string> state, System.Guid? trackSecondaryId, bool? includeSuperseded, bool? includeWithdrawn, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string sort, string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingViewModel> GetRulingAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId);

        System.Threading.Tasks.Task<RulingViewModel> GetRulingAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingViewModel> PutRulingNoteAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, RulingNoteInputModel body);

        System.Threading.Tasks.Task<RulingViewModel> PutRulingNoteAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, RulingNoteInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingViewModel> WithdrawRulingAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, string idempotency_Key, RulingActionReasonInputModel body);

        System.Threading.Tasks.Task<RulingViewModel> WithdrawRulingAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, string idempotency_Key, RulingActionReasonInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingViewModel> ReinstateRulingAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, string idempotency_Key, RulingActionReasonInputModel body);

        System.Threading.Tasks.Task<RulingViewModel> ReinstateRulingAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, string idempotency_Key, RulingActionReasonInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingViewModel> SupersedeRulingAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, string idempotency_Key, SupersedeRulingInputModel body);

        System.Threading.Tasks.Task<RulingViewModel> SupersedeRulingAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, string idempotency_Key, SupersedeRulingInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingViewModel> UndoRenameAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, string idempotency_Key, RulingActionReasonInputModel body);

        System.Threading.Tasks.Task<RulingViewModel> UndoRenameAsync(System.Guid gridSecondaryId, System.Guid rulingSecondaryId, string idempotency_Key, RulingActionReasonInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingProposalViewModel> CreateRulingProposalAsync(System.Guid gridSecondaryId, string idempotency_Key, CreateRulingInputModel body);

        System.Threading.Tasks.Task<RulingProposalViewModel> CreateRulingProposalAsync(System.Guid gridSecondaryId, string idempotency_Key, CreateRulingInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingProposalPageViewModel> GetGridRulingProposalsAsync(System.Guid gridSecondaryId, string nodeId, string kind, System.Collections.Generic.IEnumerable<string> verdict, System.Collections.Generic.IEnumerable<string> status, System.Guid? trackSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string cursor, int? limit);

        System.Threading.Tasks.Task<RulingProposalPageViewModel> GetGridRulingProposalsAsync(System.Guid gridSecondaryId, string nodeId, string kind, System.Collections.Generic.IEnumerable<string> verdict, System.Collections.Generic.IEnumerable<string> status, System.Guid? trackSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingProposalViewModel> GetRulingProposalAsync(System.Guid gridSecondaryId, System.Guid proposalSecondaryId);

        System.Threading.Tasks.Task<RulingProposalViewModel> GetRulingProposalAsync(System.Guid gridSecondaryId, System.Guid proposalSecondaryId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingViewModel> AcceptRulingProposalAsync(System.Guid gridSecondaryId, System.Guid proposalSecondaryId, string idempotency_Key);

        System.Threading.Tasks.Task<RulingViewModel> AcceptRulingProposalAsync(System.Guid gridSecondaryId, System.Guid proposalSecondaryId, string idempotency_Key, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RulingProposalViewModel> DeclineRulingProposalAsync(System.Guid gridSecondaryId, System.Guid proposalSecondaryId, string idempotency_Key, RulingActionReasonInputModel body);

        System.Threading.Tasks.Task<RulingProposalViewModel> DeclineRulingProposalAsync(System.Guid gridSecondaryId, System.Guid proposalSecondaryId, string idempotency_Key, RulingActionReasonInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ServiceRenamePageViewModel> GetGridServiceRenamesAsync(System.Guid gridSecondaryId, long? sinceVersion, bool? includeRejected, string cursor, int? limit);

        System.Threading.Tasks.Task<ServiceRenamePageViewModel> GetGridServiceRenamesAsync(System.Guid gridSecondaryId, long? sinceVersion, bool? includeRejected, string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<MomentViewModel> GetGridMomentAsync(System.Guid gridSecondaryId, System.DateTimeOffset? at, string window, System.Collections.Generic.IEnumerable<string> include);

        System.Threading.Tasks.Task<MomentViewModel> GetGridMomentAsync(System.Guid gridSecondaryId, System.DateTimeOffset? at, string window, System.Collections.Generic.IEnumerable<string> include, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<GridMetricListViewModel> GetGridMetricsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string cursor, int? limit);

        System.Threading.Tasks.Task<GridMetricListViewModel> GetGridMetricsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        [System.Obsolete]
        System.Threading.Tasks.Task<LogRowViewModel> GetLogAsync(System.Guid gridSecondaryId, string spanId);

        [System.Obsolete]
        System.Threading.Tasks.Task<LogRowViewModel> GetLogAsync(System.Guid gridSecondaryId, string spanId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<LogRowViewModel> GetLogLineAsync(System.Guid gridSecondaryId, string id);

        System.Threading.Tasks.Task<LogRowViewModel> GetLogLineAsync(System.Guid gridSecondaryId, string id, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<LogListViewModel> GetLogsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string cursor, int? limit, LogListFilterModel body);

        System.Threading.Tasks.Task<LogListViewModel> GetLogsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string cursor, int? limit, LogListFilterModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<LogHistogramViewModel> GetLogHistogramAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, int? buckets, LogListFilterModel body);

        System.Threading.Tasks.Task<LogHistogramViewModel> GetLogHistogramAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, int? buckets, LogListFilterModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<LogFilterListViewModel> GetLogFiltersAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<LogFilterListViewModel> GetLogFiltersAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<GridGraphViewModel> GetGridGraphAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Collections.Generic.IEnumerable<string> state, System.Collections.Generic.IEnumerable<string> name, string sort, int? limit, System.Collections.Generic.IEnumerable<string> include);

        System.Threading.Tasks.Task<GridGraphViewModel> GetGridGraphAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Collections.Generic.IEnumerable<string> state, System.Collections.Generic.IEnumerable<string> name, string sort, int? limit, System.Collections.Generic.IEnumerable<string> include, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<EndpointListViewModel> GetGridEndpointsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string service, string sort, string cursor, int? limit);

        System.Threading.Tasks.Task<EndpointListViewModel> GetGridEndpointsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string service, string sort, string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<SystemHealthViewModel> GetSystemHealthAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<SystemHealthViewModel> GetSystemHealthAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<AlertSummaryViewModel> GetAlertSummaryAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<AlertSummaryViewModel> GetAlertSummaryAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<DiagnosisViewModel> GetDiagnosisAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<DiagnosisViewModel> GetDiagnosisAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<PressurePointsViewModel> GetPressurePointsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<PressurePointsViewModel> GetPressurePointsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<TrendAnalysisViewModel> GetTrendAnalysisAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<TrendAnalysisViewModel> GetTrendAnalysisAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ServiceMapViewModel> GetServiceMapAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<ServiceMapViewModel> GetServiceMapAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<IncidentTimelineViewModel> GetIncidentTimelineAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<IncidentTimelineViewModel> GetIncidentTimelineAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ServiceDetailViewModel> GetServiceDetailAsync(System.Guid gridSecondaryId, string serviceName, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<ServiceDetailViewModel> GetServiceDetailAsync(System.Guid gridSecondaryId, string serviceName, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<SlowestEndpointsViewModel> GetSlowestEndpointsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string service, string route);

        System.Threading.Tasks.Task<SlowestEndpointsViewModel> GetSlowestEndpointsAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string service, string route, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<DeploymentChangesViewModel> GetDeploymentChangesAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd);

        System.Threading.Tasks.Task<DeploymentChangesViewModel> GetDeploymentChangesAsync(System.Guid gridSecondaryId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ComparisonViewModel> GetComparisonAsync(System.Guid gridSecondaryId, System.DateTimeOffset? currentStart, System.DateTimeOffset? currentEnd, System.DateTimeOffset? baselineStart, System.DateTimeOffset? baselineEnd);

        System.Threading.Tasks.Task<ComparisonViewModel> GetComparisonAsync(System.Guid gridSecondaryId, System.DateTimeOffset? currentStart, System.DateTimeOffset? currentEnd, System.DateTimeOffset? baselineStart, System.DateTimeOffset? baselineEnd, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ClipViewModel> CreateClipAsync(System.Guid gridSecondaryId, CreateClipInputModel body);

        System.Threading.Tasks.Task<ClipViewModel> CreateClipAsync(System.Guid gridSecondaryId, CreateClipInputModel body, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<GridClipsViewModel> GetGridClipsAsync(System.Guid gridSecondaryId);

        System.Threading.Tasks.Task<GridClipsViewModel> GetGridClipsAsync(System.Guid gridSecondaryId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ClipViewModel> GetClipAsync(System.Guid clipSecondaryId, System.Guid? richClientSecondaryId);

        System.Threading.Tasks.Task<ClipViewModel> GetClipAsync(System.Guid clipSecondaryId, System.Guid? richClientSecondaryId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ChartRowViewModel> GetChartAsync(System.Guid gridSecondaryId, System.Guid chartSecondaryId);

        System.Threading.Tasks.Task<ChartRowViewModel> GetChartAsync(System.Guid gridSecondaryId, System.Guid chartSecondaryId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<FileResponse> RenderChartAsync(System.Guid gridSecondaryId, System.Guid chartId, int? width, int? height, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string theme, int? lastNMinutes, string timeZone);

        System.Threading.Tasks.Task<FileResponse> RenderChartAsync(System.Guid gridSecondaryId, System.Guid chartId, int? width, int? height, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, string theme, int? lastNMinutes, string timeZone, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<RangeDataViewModel> GetRangeDataAsync(System.Guid gridSecondaryId, System.Guid chartId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, int? step, int? stepMultiplier, string service, string route, string method);

        System.Threading.Tasks.Task<RangeDataViewModel> GetRangeDataAsync(System.Guid gridSecondaryId, System.Guid chartId, System.DateTimeOffset? rangeStart, System.DateTimeOffset? rangeEnd, int? step, int? stepMultiplier, string service, string route, string method, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<DashboardViewModel> GetDashboardAsync(System.Guid gridSecondaryId, System.Guid dashboardSecondaryId);

        System.Threading.Tasks.Task<DashboardViewModel> GetDashboardAsync(System.Guid gridSecondaryId, System.Guid dashboardSecondaryId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ServiceAliasPageViewModel> GetGridServiceAliasesAsync(System.Guid gridSecondaryId, string cursor, int? limit);

        System.Threading.Tasks.Task<ServiceAliasPageViewModel> GetGridServiceAliasesAsync(System.Guid gridSecondaryId, string cursor, int? limit, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<ConfirmServiceAliasesResultViewModel> ConfirmGridServiceAliasesAsync(System.Guid gridSecondaryId, ConfirmServiceAliasesRequest body);

        System.Threading.Tasks.Task<ConfirmServiceAliasesResultViewModel> ConfirmGridServiceAliasesAsync(System.Guid gridSecondaryId, ConfirmServiceAliasesRequest body, System.Threading.CancellationToken cancellationToken);
    }
}

#pragma warning restore 1591
#pragma warning restore 1573
#pragma warning restore 472
#pragma warning restore 114
#pragma warning restore 108
