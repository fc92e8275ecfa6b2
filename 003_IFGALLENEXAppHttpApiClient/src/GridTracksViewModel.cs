using Newtonsoft.Json;
using System.Collections.Generic;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridTracksViewModel 
    {
        [JsonConstructor]
        public GridTracksViewModel(System.Collections.Generic.ICollection<TrackViewModel> tracks)
        {
            Tracks = tracks;
        }
        

        [JsonProperty("tracks", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<TrackViewModel> Tracks { get; }
    }

}
