/*
 * Holds the three daily counts from the JSON response, mapped from its snake_case keys onto
 * integer properties by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace GartenbahnReport
{
    public class GartenbahnData
    {
        [JsonProperty("jeton_count")]
        public int VerkaufteJetons { get; set; }

        [JsonProperty("sold_blocks")]
        public int VerkaufteBloecke { get; set; }

        [JsonProperty("child_under_three")]
        public int KinderUnterDrei { get; set; }
    }
}
