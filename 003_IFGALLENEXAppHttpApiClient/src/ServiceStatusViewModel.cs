namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;
    using Newtonsoft = global::Newtonsoft;
    
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ServiceStatusViewModel 
    {
        [Newtonsoft.Json.JsonConstructor]
        public ServiceStatusViewModel(System.Collections.Generic.ICollection<AvailableModelViewModel> availableModels, System.Collections.Generic.ICollection<AvailableToolViewModel> availableTools, ServiceDefaultsViewModel defaults, bool? isHealthy, ServiceLimitsViewModel limits, string version)
        {
            IsHealthy = isHealthy;
            Version = version;
            AvailableModels = availableModels;
            AvailableTools = availableTools;
            Defaults = defaults;
            Limits = limits;
        }

        [Newtonsoft.Json.JsonProperty("isHealthy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? IsHealthy { get; }

        [Newtonsoft.Json.JsonProperty("version", Required = Newtonsoft.Json.Required.Always)]
        public string Version { get; }

        [Newtonsoft.Json.JsonProperty("availableModels", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<AvailableModelViewModel> AvailableModels { get; }

        [Newtonsoft.Json.JsonProperty("availableTools", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<AvailableToolViewModel> AvailableTools { get; }

        [Newtonsoft.Json.JsonProperty("defaults", Required = Newtonsoft.Json.Required.Always)]
        public ServiceDefaultsViewModel Defaults { get; }

        [Newtonsoft.Json.JsonProperty("limits", Required = Newtonsoft.Json.Required.Always)]
        public ServiceLimitsViewModel Limits { get; }
    }
}
