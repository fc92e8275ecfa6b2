namespace IF.GALLENEX.App.Http.Api.Client {
    using System = global::System;

    /// <summary>
    /// Grid config for the connection.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridMetricConnectionViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public GridMetricConnectionViewModel(System.Nullable<bool> dedicated, System.Nullable<bool> ignoreTlsErrors, System.Uri ingestUri, string password, System.Nullable<bool> tls, System.Uri uri, string userName)
        {
            Dedicated = dedicated;
            Uri = uri;
            IngestUri = ingestUri;
            Tls = tls;
            IgnoreTlsErrors = ignoreTlsErrors;
            UserName = userName;
            Password = password;
        }

        /// <summary>
        /// Dedicated metric connection for storage
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dedicated", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Dedicated { get; }

        /// <summary>
        /// URI of the metric endpoint
        /// </summary>
        [Newtonsoft.Json.JsonProperty("uri", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Uri Uri { get; }

        /// <summary>
        /// URI for ingesting data
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ingestUri", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Uri IngestUri { get; }

        /// <summary>
        /// Whether to use TLS to connect
        /// </summary>
        [Newtonsoft.Json.JsonProperty("tls", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> Tls { get; }

        /// <summary>
        /// Whether to ignore TLS errors
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ignoreTlsErrors", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> IgnoreTlsErrors { get; }

        /// <summary>
        /// Username to authenticate with
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string UserName { get; }

        /// <summary>
        /// Password to authenticate with
        /// </summary>
        [Newtonsoft.Json.JsonProperty("password", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Password { get; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridPickerItemViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public GridPickerItemViewModel(string description, string environmentName, System.Nullable<System.Guid> environmentSecondaryId, string name, System.Nullable<Scope> scope, System.Nullable<System.Guid> secondaryId, System.Nullable<bool> showBanner)
        {
            SecondaryId = secondaryId;
            EnvironmentSecondaryId = environmentSecondaryId;
            EnvironmentName = environmentName;
            Name = name;
            Scope = scope;
            Description = description;
            ShowBanner = showBanner;
        }

        /// <summary>
        /// Unique ID of the grid
        /// </summary>
        [Newtonsoft.Json.JsonProperty("secondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> SecondaryId { get; }

        /// <summary>
        /// Associated environment's secondary ID
        /// </summary>
        [Newtonsoft.Json.JsonProperty("environmentSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> EnvironmentSecondaryId { get; }

        /// <summary>
        /// Name of associated environment
        /// </summary>
        [Newtonsoft.Json.JsonProperty("environmentName", Required = Newtonsoft.Json.Required.Always)]
        public string EnvironmentName { get; }

        /// <summary>
        /// Name of the grid template
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }

        /// <summary>
        /// Environment type or purpose
        /// </summary>
        [Newtonsoft.Json.JsonProperty("scope", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public System.Nullable<Scope> Scope { get; }

        /// <summary>
        /// Description of the template's purpose
        /// </summary>
        [Newtonsoft.Json.JsonProperty("description", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Description { get; }

        /// <summary>
        /// Whether to show a banner
        /// </summary>
        [Newtonsoft.Json.JsonProperty("showBanner", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<bool> ShowBanner { get; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridPickerListViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public GridPickerListViewModel(System.Collections.Generic.ICollection<GridPickerItemViewModel> items, System.Nullable<int> totalCount)
        {
            Items = items;
            TotalCount = totalCount;
        }

        /// <summary>
        /// Items being returned
        /// </summary>
        [Newtonsoft.Json.JsonProperty("items", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<GridPickerItemViewModel> Items { get; }

        /// <summary>
        /// Total results available
        /// </summary>
        [Newtonsoft.Json.JsonProperty("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> TotalCount { get; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridTemplateCreateModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public GridTemplateCreateModel(string hubExchange, System.Nullable<int> maxRequestsPerDay, System.Nullable<long> maxTokensPerDay, System.Nullable<int> maxTokensPerRequest, string metricStorageDatabaseName, int metricStorageRetentionHours, string name, int qualityTier, string shortTermStorageDatabaseName, int shortTermStorageLogRetentionHours, int shortTermStorageTraceRetentionHours, int throttleCount, int throttleItemTtlSeconds)
        {
            Name = name;
            QualityTier = qualityTier;
            HubExchange = hubExchange;
            MetricStorageDatabaseName = metricStorageDatabaseName;
            ShortTermStorageDatabaseName = shortTermStorageDatabaseName;
            MetricStorageRetentionHours = metricStorageRetentionHours;
            ShortTermStorageTraceRetentionHours = shortTermStorageTraceRetentionHours;
            ShortTermStorageLogRetentionHours = shortTermStorageLogRetentionHours;
            ThrottleCount = throttleCount;
            ThrottleItemTtlSeconds = throttleItemTtlSeconds;
            MaxRequestsPerDay = maxRequestsPerDay;
            MaxTokensPerDay = maxTokensPerDay;
            MaxTokensPerRequest = maxTokensPerRequest;
        }

        /// <summary>
        /// The name of the template
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }

        /// <summary>
        /// The quality tier of the template
        /// </summary>
        [Newtonsoft.Json.JsonProperty("qualityTier", Required = Newtonsoft.Json.Required.Always)]
        public int QualityTier { get; }

        /// <summary>
        /// The name of the hub exchange to use
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hubExchange", Required = Newtonsoft.Json.Required.Always)]
        public string HubExchange { get; }

        /// <summary>
        /// The name of the metric storage database
        /// </summary>
        [Newtonsoft.Json.JsonProperty("metricStorageDatabaseName", Required = Newtonsoft.Json.Required.Always)]
        public string MetricStorageDatabaseName { get; }

        /// <summary>
        /// The name of the short-term storage database
        /// </summary>
        [Newtonsoft.Json.JsonProperty("shortTermStorageDatabaseName", Required = Newtonsoft.Json.Required.Always)]
        public string ShortTermStorageDatabaseName { get; }

        /// <summary>
        /// The amount of metric storage retention in hours
        /// </summary>
        [Newtonsoft.Json.JsonProperty("metricStorageRetentionHours", Required = Newtonsoft.Json.Required.Always)]
        public int MetricStorageRetentionHours { get; }

        /// <summary>
        /// The amount of short term trace retention in hours
        /// </summary>
        [Newtonsoft.Json.JsonProperty("shortTermStorageTraceRetentionHours", Required = Newtonsoft.Json.Required.Always)]
        public int ShortTermStorageTraceRetentionHours { get; }

        /// <summary>
        /// The amount of short term log retentioin in hours
        /// </summary>
        [Newtonsoft.Json.JsonProperty("shortTermStorageLogRetentionHours", Required = Newtonsoft.Json.Required.Always)]
        public int ShortTermStorageLogRetentionHours { get; }

        /// <summary>
        /// The number of throttle items to use
        /// </summary>
        [Newtonsoft.Json.JsonProperty("throttleCount", Required = Newtonsoft.Json.Required.Always)]
        public int ThrottleCount { get; }

        /// <summary>
        /// The amount of seconds throttle items live for
        /// </summary>
        [Newtonsoft.Json.JsonProperty("throttleItemTtlSeconds", Required = Newtonsoft.Json.Required.Always)]
        public int ThrottleItemTtlSeconds { get; }

        /// <summary>
        /// Max requests agent can make to the platform in a day
        /// </summary>
        [Newtonsoft.Json.JsonProperty("maxRequestsPerDay", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> MaxRequestsPerDay { get; }

        /// <summary>
        /// Max tokens agent can use in a single day
        /// </summary>
        [Newtonsoft.Json.JsonProperty("maxTokensPerDay", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<long> MaxTokensPerDay { get; }

        /// <summary>
        /// Max tokens any one request can use
        /// </summary>
        [Newtonsoft.Json.JsonProperty("maxTokensPerRequest", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> MaxTokensPerRequest { get; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridTemplateEditModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public GridTemplateEditModel(string hubExchange, System.Nullable<int> maxRequestsPerDay, System.Nullable<long> maxTokensPerDay, System.Nullable<int> maxTokensPerRequest, string metricStorageDatabaseName, int metricStorageRetentionHours, string name, int qualityTier, string shortTermStorageDatabaseName, int shortTermStorageLogRetentionHours, int shortTermStorageTraceRetentionHours, int throttleCount, int throttleItemTtlSeconds)
        {
            Name = name;
            QualityTier = qualityTier;
            HubExchange = hubExchange;
            MetricStorageDatabaseName = metricStorageDatabaseName;
            ShortTermStorageDatabaseName = shortTermStorageDatabaseName;
            MetricStorageRetentionHours = metricStorageRetentionHours;
            ShortTermStorageTraceRetentionHours = shortTermStorageTraceRetentionHours;
            ShortTermStorageLogRetentionHours = shortTermStorageLogRetentionHours;
            ThrottleCount = throttleCount;
            ThrottleItemTtlSeconds = throttleItemTtlSeconds;
            MaxRequestsPerDay = maxRequestsPerDay;
            MaxTokensPerDay = maxTokensPerDay;
            MaxTokensPerRequest = maxTokensPerRequest;
        }

        /// <summary>
        /// The name of the template
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }

        /// <summary>
        /// The quality tier of the template
        /// </summary>
        [Newtonsoft.Json.JsonProperty("qualityTier", Required = Newtonsoft.Json.Required.Always)]
        public int QualityTier { get; }

        /// <summary>
        /// The name of the hub exchange to use
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hubExchange", Required = Newtonsoft.Json.Required.Always)]
        public string HubExchange { get; }

        /// <summary>
        /// The name of the metric storage database
        /// </summary>
        [Newtonsoft.Json.JsonProperty("metricStorageDatabaseName", Required = Newtonsoft.Json.Required.Always)]
        public string MetricStorageDatabaseName { get; }

        /// <summary>
        /// The name of the short-term storage database
        /// </summary>
        [Newtonsoft.Json.JsonProperty("shortTermStorageDatabaseName", Required = Newtonsoft.Json.Required.Always)]
        public string ShortTermStorageDatabaseName { get; }

        /// <summary>
        /// The amount of metric storage retention in hours
        /// </summary>
        [Newtonsoft.Json.JsonProperty("metricStorageRetentionHours", Required = Newtonsoft.Json.Required.Always)]
        public int MetricStorageRetentionHours { get; }

        /// <summary>
        /// The amount of short term trace retention in hours
        /// </summary>
        [Newtonsoft.Json.JsonProperty("shortTermStorageTraceRetentionHours", Required = Newtonsoft.Json.Required.Always)]
        public int ShortTermStorageTraceRetentionHours { get; }

        /// <summary>
        /// The amount of short term log retentioin in hours
        /// </summary>
        [Newtonsoft.Json.JsonProperty("shortTermStorageLogRetentionHours", Required = Newtonsoft.Json.Required.Always)]
        public int ShortTermStorageLogRetentionHours { get; }

        /// <summary>
        /// The number of throttle items to use
        /// </summary>
        [Newtonsoft.Json.JsonProperty("throttleCount", Required = Newtonsoft.Json.Required.Always)]
        public int ThrottleCount { get; }

        /// <summary>
        /// The amount of seconds throttle items live for
        /// </summary>
        [Newtonsoft.Json.JsonProperty("throttleItemTtlSeconds", Required = Newtonsoft.Json.Required.Always)]
        public int ThrottleItemTtlSeconds { get; }

        /// <summary>
        /// Max requests agent can make to the platform in a day
        /// </summary>
        [Newtonsoft.Json.JsonProperty("maxRequestsPerDay", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> MaxRequestsPerDay { get; }

        /// <summary>
        /// Max tokens agent can use in a single day
        /// </summary>
        [Newtonsoft.Json.JsonProperty("maxTokensPerDay", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<long> MaxTokensPerDay { get; }

        /// <summary>
        /// Max tokens any one request can use
        /// </summary>
        [Newtonsoft.Json.JsonProperty("maxTokensPerRequest", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> MaxTokensPerRequest { get; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridTemplateRowViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public GridTemplateRowViewModel(string hubExchange, string metricStorageDatabaseName, System.Nullable<int> metricStorageRetentionHours, string name, System.Nullable<int> qualityTier, System.Nullable<System.Guid> secondaryId, string shortTermStorageDatabaseName, System.Nullable<int> shortTermStorageLogRetentionHours, System.Nullable<int> shortTermStorageTraceRetentionHours, System.Nullable<int> throttleCount, System.Nullable<int> throttleItemTtlSeconds)
        {
            SecondaryId = secondaryId;
            Name = name;
            QualityTier = qualityTier;
            HubExchange = hubExchange;
            MetricStorageDatabaseName = metricStorageDatabaseName;
            ShortTermStorageDatabaseName = shortTermStorageDatabaseName;
            MetricStorageRetentionHours = metricStorageRetentionHours;
            ShortTermStorageTraceRetentionHours = shortTermStorageTraceRetentionHours;
            ShortTermStorageLogRetentionHours = shortTermStorageLogRetentionHours;
            ThrottleCount = throttleCount;
            ThrottleItemTtlSeconds = throttleItemTtlSeconds;
        }

        /// <summary>
        /// The grid template models identifier
        /// </summary>
        [Newtonsoft.Json.JsonProperty("secondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.Guid> SecondaryId { get; }

        /// <summary>
        /// The name of the grid
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }

        /// <summary>
        /// The quality tier of the grid
        /// </summary>
        [Newtonsoft.Json.JsonProperty("qualityTier", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> QualityTier { get; }

        /// <summary>
        /// The hub exchange to use for the grid
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hubExchange", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string HubExchange { get; }

        /// <summary>
        /// The metric storage database name
        /// </summary>
        [Newtonsoft.Json.JsonProperty("metricStorageDatabaseName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MetricStorageDatabaseName { get; }

        /// <summary>
        /// The short term storage database
        /// </summary>
        [Newtonsoft.Json.JsonProperty("shortTermStorageDatabaseName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ShortTermStorageDatabaseName { get; }

        /// <summary>
        /// The amount of hours metrics will stay in long term storage
        /// </summary>
        [Newtonsoft.Json.JsonProperty("metricStorageRetentionHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> MetricStorageRetentionHours { get; }

        /// <summary>
        /// The amount of hours traces will be stored for
        /// </summary>
        [Newtonsoft.Json.JsonProperty("shortTermStorageTraceRetentionHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> ShortTermStorageTraceRetentionHours { get; }

        /// <summary>
        /// The amount of hours short term logs will be stored for
        /// </summary>
        [Newtonsoft.Json.JsonProperty("shortTermStorageLogRetentionHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> ShortTermStorageLogRetentionHours { get; }

        /// <summary>
        /// The amount of throttle items to allow
        /// </summary>
        [Newtonsoft.Json.JsonProperty("throttleCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> ThrottleCount { get; }

        /// <summary>
        /// The amounts of seconds throttle items will stay in cache for
        /// </summary>
        [Newtonsoft.Json.JsonProperty("throttleItemTtlSeconds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<int> ThrottleItemTtlSeconds { get; }
    }
}
