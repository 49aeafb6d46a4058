/*
 * Response envelope for a readings upload: a success flag, a message and a list of ReadingType
 * containers, with the JSON key $id mapped onto id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class UploadReadings
    {
        [JsonProperty("$id")]
        public long? id { get; set; }
        public bool success { get; set; }
        public string Message { get; set; }
        public List<ReadingType> Result { get; set; }
    }
}
