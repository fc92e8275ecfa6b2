namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnergySourceBreakdownViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public EnergySourceBreakdownViewModel(long? freeTierRequests, long? freeTierTokens, long? gridPoolRequests, long? gridPoolTokens, long? originRequests, long? originTokens, long? userSubscriptionRequests, long? userSubscriptionTokens)
        {
            UserSubscriptionTokens = userSubscriptionTokens;
            GridPoolTokens = gridPoolTokens;
            FreeTierTokens = freeTierTokens;
            OriginTokens = originTokens;
            UserSubscriptionRequests = userSubscriptionRequests;
            GridPoolRequests = gridPoolRequests;
            FreeTierRequests = freeTierRequests;
            OriginRequests = originRequests;
        }

        [Newtonsoft.Json.JsonProperty("userSubscriptionTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? UserSubscriptionTokens { get; }
        
        [Newtonsoft.Json.JsonProperty("gridPoolTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? GridPoolTokens { get; }
        
        [Newtonsoft.Json.JsonProperty("freeTierTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? FreeTierTokens { get; }
        
        [Newtonsoft.Json.JsonProperty("originTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? OriginTokens { get; }
        
        [Newtonsoft.Json.JsonProperty("userSubscriptionRequests", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? UserSubscriptionRequests { get; }
        
        [Newtonsoft.Json.JsonProperty("gridPoolRequests", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? GridPoolRequests { get; }
        
        [Newtonsoft.Json.JsonProperty("freeTierRequests", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? FreeTierRequests { get; }
        
        [Newtonsoft.Json.JsonProperty("originRequests", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? OriginRequests { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnterInstanceInputModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public EnterInstanceInputModel(System.Guid targetId)
        {
            TargetId = targetId;
        }

        [Newtonsoft.Json.JsonProperty("targetId", Required = Newtonsoft.Json.Required.Always)]
        public System.Guid TargetId { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnterInstanceViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public EnterInstanceViewModel(AssistantInfoViewModel assistant, BusInfoViewModel bus, EnergyInfoViewModel energy, InstanceInfoViewModel instance, System.Collections.Generic.ICollection<ParticipantInfoViewModel> participants)
        {
            Instance = instance;
            Assistant = assistant;
            Energy = energy;
            Bus = bus;
            Participants = participants;
        }

        [Newtonsoft.Json.JsonProperty("instance", Required = Newtonsoft.Json.Required.Always)]
        public InstanceInfoViewModel Instance { get; }
        
        [Newtonsoft.Json.JsonProperty("assistant", Required = Newtonsoft.Json.Required.Always)]
        public AssistantInfoViewModel Assistant { get; }
        
        [Newtonsoft.Json.JsonProperty("energy", Required = Newtonsoft.Json.Required.Always)]
        public EnergyInfoViewModel Energy { get; }
        
        [Newtonsoft.Json.JsonProperty("bus", Required = Newtonsoft.Json.Required.Always)]
        public BusInfoViewModel Bus { get; }
        
        [Newtonsoft.Json.JsonProperty("participants", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<ParticipantInfoViewModel> Participants { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnvironmentCreateModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public EnvironmentCreateModel(System.Guid? dataBoundarySecondaryId, string name, System.Guid? subscriptionSecondaryId)
        {
            Name = name;
            SubscriptionSecondaryId = subscriptionSecondaryId;
            DataBoundarySecondaryId = dataBoundarySecondaryId;
        }

        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }
        
        [Newtonsoft.Json.JsonProperty("subscriptionSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? SubscriptionSecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("dataBoundarySecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? DataBoundarySecondaryId { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnvironmentDashboardViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public EnvironmentDashboardViewModel(System.Collections.Generic.ICollection<DailyUsageSummaryViewModel> dailyTrend, string dataQualityNote, EnergySourceBreakdownViewModel energySourceBreakdown, string environmentName, System.Guid? environmentSecondaryId, System.DateTimeOffset? from, System.Collections.Generic.ICollection<GridUsageRowViewModel> grids, System.Collections.Generic.ICollection<SpaceUsageRowViewModel> spaces, System.Guid? tenantSecondaryId, TierBreakdownViewModel tierBreakdown, System.DateTimeOffset? to, System.Collections.Generic.ICollection<TenantUserUsageViewModel> topUsers, int? totalCacheHits, long? totalRequests, long? totalTokens, long? unattributedRequests, long? unattributedTokens, int? uniqueUsers)
        {
            EnvironmentSecondaryId = environmentSecondaryId;
            EnvironmentName = environmentName;
            TenantSecondaryId = tenantSecondaryId;
            From = from;
            To = to;
            TotalRequests = totalRequests;
            TotalTokens = totalTokens;
            TotalCacheHits = totalCacheHits;
            UniqueUsers = uniqueUsers;
            TierBreakdown = tierBreakdown;
            EnergySourceBreakdown = energySourceBreakdown;
            UnattributedTokens = unattributedTokens;
            UnattributedRequests = unattributedRequests;
            DataQualityNote = dataQualityNote;
            Grids = grids;
            Spaces = spaces;
            TopUsers = topUsers;
            DailyTrend = dailyTrend;
        }

        [Newtonsoft.Json.JsonProperty("environmentSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? EnvironmentSecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("environmentName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string EnvironmentName { get; }
        
        [Newtonsoft.Json.JsonProperty("tenantSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? TenantSecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("from", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? From { get; }
        
        [Newtonsoft.Json.JsonProperty("to", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? To { get; }
        
        [Newtonsoft.Json.JsonProperty("totalRequests", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? TotalRequests { get; }
        
        [Newtonsoft.Json.JsonProperty("totalTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? TotalTokens { get; }
        
        [Newtonsoft.Json.JsonProperty("totalCacheHits", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TotalCacheHits { get; }
        
        [Newtonsoft.Json.JsonProperty("uniqueUsers", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? UniqueUsers { get; }
        
        [Newtonsoft.Json.JsonProperty("tierBreakdown", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public TierBreakdownViewModel TierBreakdown { get; }
        
        [Newtonsoft.Json.JsonProperty("energySourceBreakdown", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public EnergySourceBreakdownViewModel EnergySourceBreakdown { get; }
        
        [Newtonsoft.Json.JsonProperty("unattributedTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? UnattributedTokens { get; }
        
        [Newtonsoft.Json.JsonProperty("unattributedRequests", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? UnattributedRequests { get; }
        
        [Newtonsoft.Json.JsonProperty("dataQualityNote", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DataQualityNote { get; }
        
        [Newtonsoft.Json.JsonProperty("grids", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<GridUsageRowViewModel> Grids { get; }
        
        [Newtonsoft.Json.JsonProperty("spaces", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SpaceUsageRowViewModel> Spaces { get; }
        
        [Newtonsoft.Json.JsonProperty("topUsers", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<TenantUserUsageViewModel> TopUsers { get; }
        
        [Newtonsoft.Json.JsonProperty("dailyTrend", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<DailyUsageSummaryViewModel> DailyTrend { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnvironmentEditModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public EnvironmentEditModel(System.Guid? dataBoundarySecondaryId, System.Guid? environmentSecondaryId, string name, System.Guid? subscriptionSecondaryId)
        {
            Name = name;
            EnvironmentSecondaryId = environmentSecondaryId;
            SubscriptionSecondaryId = subscriptionSecondaryId;
            DataBoundarySecondaryId = dataBoundarySecondaryId;
        }

        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }
        
        [Newtonsoft.Json.JsonProperty("environmentSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? EnvironmentSecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("subscriptionSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? SubscriptionSecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("dataBoundarySecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? DataBoundarySecondaryId { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnvironmentListViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public EnvironmentListViewModel(System.Collections.Generic.ICollection<EnvironmentRowViewModel> items, int? totalCount)
        {
            Items = items;
            TotalCount = totalCount;
        }

        [Newtonsoft.Json.JsonProperty("items", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<EnvironmentRowViewModel> Items { get; }
        
        [Newtonsoft.Json.JsonProperty("totalCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? TotalCount { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnvironmentRowViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public EnvironmentRowViewModel(string dataBoundaryName, System.Guid? dataBoundarySecondaryId, string name, System.Guid? secondaryId, string subscriptionName, System.Guid? subscriptionSecondaryId)
        {
            SecondaryId = secondaryId;
            SubscriptionSecondaryId = subscriptionSecondaryId;
            SubscriptionName = subscriptionName;
            Name = name;
            DataBoundarySecondaryId = dataBoundarySecondaryId;
            DataBoundaryName = dataBoundaryName;
        }

        [Newtonsoft.Json.JsonProperty("secondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? SecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("subscriptionSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? SubscriptionSecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("subscriptionName", Required = Newtonsoft.Json.Required.Always)]
        public string SubscriptionName { get; }
        
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }
        
        [Newtonsoft.Json.JsonProperty("dataBoundarySecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? DataBoundarySecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("dataBoundaryName", Required = Newtonsoft.Json.Required.Always)]
        public string DataBoundaryName { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnvironmentUsageViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public EnvironmentUsageViewModel(EnergySourceBreakdownViewModel energySourceBreakdown, System.Guid? environmentSecondaryId, int? gridCount, System.Collections.Generic.ICollection<GridUsageRowViewModel> grids, string name, int? spaceCount, System.Collections.Generic.ICollection<SpaceUsageRowViewModel> spaces, TierBreakdownViewModel tierBreakdown, long? totalRequests, long? totalTokens)
        {
            EnvironmentSecondaryId = environmentSecondaryId;
            Name = name;
            GridCount = gridCount;
            TotalRequests = totalRequests;
            TotalTokens = totalTokens;
            TierBreakdown = tierBreakdown;
            EnergySourceBreakdown = energySourceBreakdown;
            Grids = grids;
            SpaceCount = spaceCount;
            Spaces = spaces;
        }

        [Newtonsoft.Json.JsonProperty("environmentSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? EnvironmentSecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; }
        
        [Newtonsoft.Json.JsonProperty("gridCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? GridCount { get; }
        
        [Newtonsoft.Json.JsonProperty("totalRequests", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? TotalRequests { get; }
        
        [Newtonsoft.Json.JsonProperty("totalTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? TotalTokens { get; }
        
        [Newtonsoft.Json.JsonProperty("tierBreakdown", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public TierBreakdownViewModel TierBreakdown { get; }
        
        [Newtonsoft.Json.JsonProperty("energySourceBreakdown", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public EnergySourceBreakdownViewModel EnergySourceBreakdown { get; }
        
        [Newtonsoft.Json.JsonProperty("grids", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<GridUsageRowViewModel> Grids { get; }
        
        [Newtonsoft.Json.JsonProperty("spaceCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SpaceCount { get; }
        
        [Newtonsoft.Json.JsonProperty("spaces", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SpaceUsageRowViewModel> Spaces { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class EnvironmentViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public EnvironmentViewModel(string dataBoundaryName, System.Guid? dataBoundarySecondaryId, string name, System.Guid? secondaryId, string subscriptionName, System.Guid? subscriptionSecondaryId, System.Guid? tenantSecondaryId)
        {
            SecondaryId = secondaryId;
            SubscriptionSecondaryId = subscriptionSecondaryId;
            SubscriptionName = subscriptionName;
            Name = name;
            TenantSecondaryId = tenantSecondaryId;
            DataBoundarySecondaryId = dataBoundarySecondaryId;
            DataBoundaryName = dataBoundaryName;
        }

        [Newtonsoft.Json.JsonProperty("secondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? SecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("subscriptionSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? SubscriptionSecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("subscriptionName", Required = Newtonsoft.Json.Required.Always)]
        public string SubscriptionName { get; }
        
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; }
        
        [Newtonsoft.Json.JsonProperty("tenantSecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? TenantSecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("dataBoundarySecondaryId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? DataBoundarySecondaryId { get; }
        
        [Newtonsoft.Json.JsonProperty("dataBoundaryName", Required = Newtonsoft.Json.Required.Always)]
        public string DataBoundaryName { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class Facet 
    {
        [Newtonsoft.Json.JsonConstructor]
        public Facet(long? countSnapshot, string filter, string key, string option)
        {
            Key = key;
            Option = option;
            CountSnapshot = countSnapshot;
            Filter = filter;
        }

        [Newtonsoft.Json.JsonProperty("key", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Key { get; }
        
        [Newtonsoft.Json.JsonProperty("option", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Option { get; }
        
        [Newtonsoft.Json.JsonProperty("countSnapshot", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? CountSnapshot { get; }
        
        [Newtonsoft.Json.JsonProperty("filter", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Filter { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridApiKeyCreateModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public GridApiKeyCreateModel(string name, System.Collections.Generic.ICollection<string> scopes)
        {
            Name = name;
            Scopes = scopes;
        }

        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; }
        
        [Newtonsoft.Json.JsonProperty("scopes", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<string> Scopes { get; }
    }
}

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridApiKeyRotateModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public GridApiKeyRotateModel(string name, System.Collections.Generic.ICollection<string> scopes)
        {
            Name = name;
            Scopes = scopes;
        }

        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; }
        
        [Newtonsoft.Json.JsonProperty("scopes", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<string> Scopes { get; }
    }
}
