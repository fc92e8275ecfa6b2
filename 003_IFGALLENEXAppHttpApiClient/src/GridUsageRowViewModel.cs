using Newtonsoft.Json;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridUsageRowViewModel 
    {
        [JsonConstructor]
        public GridUsageRowViewModel(int? assistantMaxRequestsPerDay, long? assistantMaxTokensPerDay, int? assistantMaxTokensPerRequest, GridEnergyViewModel energy, EnergySourceBreakdownViewModel energySourceBreakdown, System.Guid? gridSecondaryId, string name, int? percentOfDailyTokenCap, TierBreakdownViewModel tierBreakdown, long? totalRequests, long? totalTokens)
        {
            GridSecondaryId = gridSecondaryId;
            Name = name;
            AssistantMaxRequestsPerDay = assistantMaxRequestsPerDay;
            AssistantMaxTokensPerDay = assistantMaxTokensPerDay;
            AssistantMaxTokensPerRequest = assistantMaxTokensPerRequest;
            TotalRequests = totalRequests;
            TotalTokens = totalTokens;
            TierBreakdown = tierBreakdown;
            EnergySourceBreakdown = energySourceBreakdown;
            PercentOfDailyTokenCap = percentOfDailyTokenCap;
            Energy = energy;
        }
        

        [JsonProperty("gridSecondaryId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? GridSecondaryId { get; }
        
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; }
        
        [JsonProperty("assistantMaxRequestsPerDay", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? AssistantMaxRequestsPerDay { get; }
        
        [JsonProperty("assistantMaxTokensPerDay", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long? AssistantMaxTokensPerDay { get; }
        
        [JsonProperty("assistantMaxTokensPerRequest", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? AssistantMaxTokensPerRequest { get; }
        
        [JsonProperty("totalRequests", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long? TotalRequests { get; }
        
        [JsonProperty("totalTokens", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long? TotalTokens { get; }
        
        [JsonProperty("tierBreakdown", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public TierBreakdownViewModel TierBreakdown { get; }
        
        [JsonProperty("energySourceBreakdown", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public EnergySourceBreakdownViewModel EnergySourceBreakdown { get; }
        
        [JsonProperty("percentOfDailyTokenCap", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? PercentOfDailyTokenCap { get; }
        
        [JsonProperty("energy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public GridEnergyViewModel Energy { get; }
    }

}
