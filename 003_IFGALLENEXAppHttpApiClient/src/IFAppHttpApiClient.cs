namespace IF.GALLENEX.App.Http.Api.Client
{
#pragma warning disable 1591 // Disable warnings for missing XML documentation in generated code

	using System = global::System;
	using Microsoft = global::Microsoft;
	using Newtonsoft = global::Newtonsoft;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TraceLogRowViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public TraceLogRowViewModel(string content, string hostName, global::System.Nullable<LogLevel> level, string nodeId, global::System.Nullable<global::System.DateTimeOffset> startTime, string title)
        {
            Level = level;
            Title = title;
            Content = content;
            StartTime = startTime;
            HostName = hostName;
            NodeId = nodeId;
        }

        [Newtonsoft.Json.JsonProperty("level", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public global::System.Nullable<LogLevel> Level { get; }

        [Newtonsoft.Json.JsonProperty("title", Required = Newtonsoft.Json.Required.Always)]
        public string Title { get; }

        [Newtonsoft.Json.JsonProperty("content", Required = Newtonsoft.Json.Required.Always)]
        public string Content { get; }

        [Newtonsoft.Json.JsonProperty("startTime", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> StartTime { get; }

        [Newtonsoft.Json.JsonProperty("hostName", Required = Newtonsoft.Json.Required.Always)]
        public string HostName { get; }

        [Newtonsoft.Json.JsonProperty("nodeId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TraceRowViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public TraceRowViewModel(string duration, global::System.Nullable<double> durationMilliseconds, global::System.Collections.Generic.ICollection<OperationError> errors, string hostName, string layer, string nodeId, string serviceName, string spanId, string spanName, global::System.Nullable<OperationStage> stage, global::System.Nullable<global::System.DateTimeOffset> startTime, global::System.Collections.Generic.ICollection<Tag> tags, string title, string traceId)
        {
            TraceId = traceId;
            Title = title;
            ServiceName = serviceName;
            Layer = layer;
            SpanId = spanId;
            StartTime = startTime;
            Duration = duration;
            DurationMilliseconds = durationMilliseconds;
            SpanName = spanName;
            HostName = hostName;
            Stage = stage;
            Errors = errors;
            Tags = tags;
            NodeId = nodeId;
        }

        [Newtonsoft.Json.JsonProperty("traceId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TraceId { get; }

        [Newtonsoft.Json.JsonProperty("title", Required = Newtonsoft.Json.Required.Always)]
        public string Title { get; }

        [Newtonsoft.Json.JsonProperty("serviceName", Required = Newtonsoft.Json.Required.Always)]
        public string ServiceName { get; }

        [Newtonsoft.Json.JsonProperty("layer", Required = Newtonsoft.Json.Required.Always)]
        public string Layer { get; }

        [Newtonsoft.Json.JsonProperty("spanId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SpanId { get; }

        [Newtonsoft.Json.JsonProperty("startTime", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> StartTime { get; }

        [Newtonsoft.Json.JsonProperty("duration", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Duration { get; }

        [Newtonsoft.Json.JsonProperty("durationMilliseconds", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<double> DurationMilliseconds { get; }

        [Newtonsoft.Json.JsonProperty("spanName", Required = Newtonsoft.Json.Required.Always)]
        public string SpanName { get; }

        [Newtonsoft.Json.JsonProperty("hostName", Required = Newtonsoft.Json.Required.Always)]
        public string HostName { get; }

        [Newtonsoft.Json.JsonProperty("stage", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public global::System.Nullable<OperationStage> Stage { get; }

        [Newtonsoft.Json.JsonProperty("errors", Required = Newtonsoft.Json.Required.Always)]
        public global::System.Collections.Generic.ICollection<OperationError> Errors { get; }

        [Newtonsoft.Json.JsonProperty("tags", Required = Newtonsoft.Json.Required.Always)]
        public global::System.Collections.Generic.ICollection<Tag> Tags { get; }

        [Newtonsoft.Json.JsonProperty("nodeId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NodeId { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TrackClipViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public TrackClipViewModel(global::System.Nullable<global::System.Guid> clipSecondaryId, global::System.Nullable<global::System.DateTimeOffset> rangeEnd, global::System.Nullable<global::System.DateTimeOffset> rangeStart, global::System.Nullable<int> sequence)
        {
            ClipSecondaryId = clipSecondaryId;
            Sequence = sequence;
            RangeStart = rangeStart;
            RangeEnd = rangeEnd;
        }

        [Newtonsoft.Json.JsonProperty("clipSecondaryId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.Guid> ClipSecondaryId { get; }

        [Newtonsoft.Json.JsonProperty("sequence", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> Sequence { get; }

        [Newtonsoft.Json.JsonProperty("rangeStart", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> RangeStart { get; }

        [Newtonsoft.Json.JsonProperty("rangeEnd", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> RangeEnd { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TrackViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public TrackViewModel(global::System.Collections.Generic.ICollection<TrackClipViewModel> clips, global::System.Nullable<global::System.DateTimeOffset> createdAt, string createdByDisplayName, global::System.Nullable<global::System.Guid> gridSecondaryId, string name, string record, global::System.Nullable<global::System.DateTimeOffset> recordUpdatedAt, global::System.Nullable<global::System.Guid> trackSecondaryId)
        {
            TrackSecondaryId = trackSecondaryId;
            GridSecondaryId = gridSecondaryId;
            Name = name;
            CreatedAt = createdAt;
            CreatedByDisplayName = createdByDisplayName;
            Record = record;
            RecordUpdatedAt = recordUpdatedAt;
            Clips = clips;
        }

        [Newtonsoft.Json.JsonProperty("trackSecondaryId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.Guid> TrackSecondaryId { get; }

        [Newtonsoft.Json.JsonProperty("gridSecondaryId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.Guid> GridSecondaryId { get; }

        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }

        [Newtonsoft.Json.JsonProperty("createdAt", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> CreatedAt { get; }

        [Newtonsoft.Json.JsonProperty("createdByDisplayName", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CreatedByDisplayName { get; }

        [Newtonsoft.Json.JsonProperty("record", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Record { get; }

        [Newtonsoft.Json.JsonProperty("recordUpdatedAt", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> RecordUpdatedAt { get; }

        [Newtonsoft.Json.JsonProperty("clips", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Collections.Generic.ICollection<TrackClipViewModel> Clips { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class TrendAnalysisViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public TrendAnalysisViewModel(global::System.Nullable<global::System.DateTimeOffset> midPoint, global::System.Nullable<global::System.DateTimeOffset> since, global::System.Nullable<int> totalServicesAnalyzed, global::System.Collections.Generic.ICollection<ServiceTrendViewModel> trends)
        {
            Trends = trends;
            TotalServicesAnalyzed = totalServicesAnalyzed;
            Since = since;
            MidPoint = midPoint;
        }

        [Newtonsoft.Json.JsonProperty("trends", Required = Newtonsoft.Json.Required.Always)]
        public global::System.Collections.Generic.ICollection<ServiceTrendViewModel> Trends { get; }

        [Newtonsoft.Json.JsonProperty("totalServicesAnalyzed", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> TotalServicesAnalyzed { get; }

        [Newtonsoft.Json.JsonProperty("since", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> Since { get; }

        [Newtonsoft.Json.JsonProperty("midPoint", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> MidPoint { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UnwrapApiKeyModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public UnwrapApiKeyModel(string key)
        {
            Key = key;
        }

        [Newtonsoft.Json.JsonProperty("key", Required = Newtonsoft.Json.Required.Always)]
        public string Key { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UnwrappedApiKeyViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public UnwrappedApiKeyViewModel(string token)
        {
            Token = token;
        }

        [Newtonsoft.Json.JsonProperty("token", Required = Newtonsoft.Json.Required.Always)]
        public string Token { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UpdateGridLimitsModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public UpdateGridLimitsModel(global::System.Nullable<int> maxRequestsPerDay, global::System.Nullable<long> maxTokensPerDay, global::System.Nullable<int> maxTokensPerRequest)
        {
            MaxRequestsPerDay = maxRequestsPerDay;
            MaxTokensPerDay = maxTokensPerDay;
            MaxTokensPerRequest = maxTokensPerRequest;
        }

        [Newtonsoft.Json.JsonProperty("maxRequestsPerDay", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> MaxRequestsPerDay { get; }

        [Newtonsoft.Json.JsonProperty("maxTokensPerDay", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<long> MaxTokensPerDay { get; }

        [Newtonsoft.Json.JsonProperty("maxTokensPerRequest", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> MaxTokensPerRequest { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UpdateRichClientPreferencesInputModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public UpdateRichClientPreferencesInputModel(global::System.Collections.Generic.IDictionary<string, string> preferences)
        {
            Preferences = preferences;
        }

        [Newtonsoft.Json.JsonProperty("preferences", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Collections.Generic.IDictionary<string, string> Preferences { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UpdateRichClientPreferencesResultViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public UpdateRichClientPreferencesResultViewModel(string errorMessage, global::System.Nullable<bool> success, global::System.Nullable<int> updatedCount)
        {
            Success = success;
            ErrorMessage = errorMessage;
            UpdatedCount = updatedCount;
        }

        [Newtonsoft.Json.JsonProperty("success", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<bool> Success { get; }

        [Newtonsoft.Json.JsonProperty("errorMessage", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ErrorMessage { get; }

        [Newtonsoft.Json.JsonProperty("updatedCount", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> UpdatedCount { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UsageLimitsViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public UsageLimitsViewModel(global::System.Nullable<int> maxRequestsPerDay, global::System.Nullable<long> maxTokensPerDay, global::System.Nullable<int> maxTokensPerRequest)
        {
            MaxRequestsPerDay = maxRequestsPerDay;
            MaxTokensPerDay = maxTokensPerDay;
            MaxTokensPerRequest = maxTokensPerRequest;
        }

        [Newtonsoft.Json.JsonProperty("maxRequestsPerDay", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> MaxRequestsPerDay { get; }

        [Newtonsoft.Json.JsonProperty("maxTokensPerDay", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<long> MaxTokensPerDay { get; }

        [Newtonsoft.Json.JsonProperty("maxTokensPerRequest", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> MaxTokensPerRequest { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UsageStatusViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public UsageStatusViewModel(global::System.Nullable<int> cacheHits, global::System.Nullable<int> dailyRequests, global::System.Nullable<long> dailyTokens, UsageLimitsViewModel limits, global::System.Nullable<int> remainingRequests, global::System.Nullable<long> remainingTokens, global::System.Nullable<global::System.DateTimeOffset> resetsAt, string userId)
        {
            UserId = userId;
            DailyRequests = dailyRequests;
            DailyTokens = dailyTokens;
            CacheHits = cacheHits;
            Limits = limits;
            ResetsAt = resetsAt;
            RemainingRequests = remainingRequests;
            RemainingTokens = remainingTokens;
        }

        [Newtonsoft.Json.JsonProperty("userId", Required = Newtonsoft.Json.Required.Always)]
        public string UserId { get; }

        [Newtonsoft.Json.JsonProperty("dailyRequests", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> DailyRequests { get; }

        [Newtonsoft.Json.JsonProperty("dailyTokens", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<long> DailyTokens { get; }

        [Newtonsoft.Json.JsonProperty("cacheHits", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> CacheHits { get; }

        [Newtonsoft.Json.JsonProperty("limits", Required = Newtonsoft.Json.Required.Always)]
        public UsageLimitsViewModel Limits { get; }

        [Newtonsoft.Json.JsonProperty("resetsAt", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> ResetsAt { get; }

        [Newtonsoft.Json.JsonProperty("remainingRequests", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> RemainingRequests { get; }

        [Newtonsoft.Json.JsonProperty("remainingTokens", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<long> RemainingTokens { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UsageSummaryViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public UsageSummaryViewModel(global::System.Collections.Generic.ICollection<DailyUsageSummaryViewModel> dailyBreakdown, global::System.Nullable<global::System.DateTimeOffset> from, global::System.Nullable<global::System.DateTimeOffset> to, global::System.Nullable<int> totalCacheHits, global::System.Nullable<int> totalRequests, global::System.Nullable<long> totalTokens, global::System.Nullable<int> uniqueUsers, global::System.Collections.Generic.ICollection<UserUsageSummaryViewModel> userBreakdown)
        {
            TotalRequests = totalRequests;
            TotalTokens = totalTokens;
            TotalCacheHits = totalCacheHits;
            UniqueUsers = uniqueUsers;
            From = from;
            To = to;
            DailyBreakdown = dailyBreakdown;
            UserBreakdown = userBreakdown;
        }

        [Newtonsoft.Json.JsonProperty("totalRequests", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> TotalRequests { get; }

        [Newtonsoft.Json.JsonProperty("totalTokens", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<long> TotalTokens { get; }

        [Newtonsoft.Json.JsonProperty("totalCacheHits", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> TotalCacheHits { get; }

        [Newtonsoft.Json.JsonProperty("uniqueUsers", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> UniqueUsers { get; }

        [Newtonsoft.Json.JsonProperty("from", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> From { get; }

        [Newtonsoft.Json.JsonProperty("to", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> To { get; }

        [Newtonsoft.Json.JsonProperty("dailyBreakdown", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Collections.Generic.ICollection<DailyUsageSummaryViewModel> DailyBreakdown { get; }

        [Newtonsoft.Json.JsonProperty("userBreakdown", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Collections.Generic.ICollection<UserUsageSummaryViewModel> UserBreakdown { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UserEnergyDetailViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public UserEnergyDetailViewModel(global::System.Nullable<bool> canExhaust, global::System.Nullable<int> energyLevel, global::System.Collections.Generic.ICollection<UserEnergyGridViewModel> grids, global::System.Nullable<bool> isUnlimited, global::System.Nullable<global::System.DateTimeOffset> rechargesAt, global::System.Nullable<UserEnergySourceLabel> source, global::System.Nullable<EnergyState> state, string tierName, global::System.Nullable<bool> truncated)
        {
            EnergyLevel = energyLevel;
            State = state;
            Source = source;
            TierName = tierName;
            RechargesAt = rechargesAt;
            CanExhaust = canExhaust;
            IsUnlimited = isUnlimited;
            Grids = grids;
            Truncated = truncated;
        }

        [Newtonsoft.Json.JsonProperty("energyLevel", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> EnergyLevel { get; }

        [Newtonsoft.Json.JsonProperty("state", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public global::System.Nullable<EnergyState> State { get; }

        [Newtonsoft.Json.JsonProperty("source", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public global::System.Nullable<UserEnergySourceLabel> Source { get; }

        [Newtonsoft.Json.JsonProperty("tierName", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TierName { get; }

        [Newtonsoft.Json.JsonProperty("rechargesAt", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.DateTimeOffset> RechargesAt { get; }

        [Newtonsoft.Json.JsonProperty("canExhaust", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<bool> CanExhaust { get; }

        [Newtonsoft.Json.JsonProperty("isUnlimited", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<bool> IsUnlimited { get; }

        [Newtonsoft.Json.JsonProperty("grids", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Collections.Generic.ICollection<UserEnergyGridViewModel> Grids { get; }

        [Newtonsoft.Json.JsonProperty("truncated", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<bool> Truncated { get; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class UserEnergyGridViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public UserEnergyGridViewModel(global::System.Nullable<int> energyPercent, global::System.Nullable<EnergyState> energyState, string environmentName, string gridName, global::System.Nullable<global::System.Guid> gridSecondaryId, global::System.Nullable<UserEnergySourceLabel> source)
        {
            GridSecondaryId = gridSecondaryId;
            GridName = gridName;
            EnvironmentName = environmentName;
            EnergyPercent = energyPercent;
            Source = source;
            EnergyState = energyState;
        }

        [Newtonsoft.Json.JsonProperty("gridSecondaryId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<global::System.Guid> GridSecondaryId { get; }

        [Newtonsoft.Json.JsonProperty("gridName", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string GridName { get; }

        [Newtonsoft.Json.JsonProperty("environmentName", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string EnvironmentName { get; }

        [Newtonsoft.Json.JsonProperty("energyPercent", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public global::System.Nullable<int> EnergyPercent { get; }

        [Newtonsoft.Json.JsonProperty("source", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public global::System.Nullable<UserEnergySourceLabel> Source { get; }

        [Newtonsoft.Json.JsonProperty("energyState", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public global::System.Nullable<EnergyState> EnergyState { get; }
    }

}
