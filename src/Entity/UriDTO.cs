/*
 * JSON reply of the address lookup, read with System.Text.Json by property name: a numeric code, a
 * message, and a data object holding a list of URL strings.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrileDex.Entity
{
    class UriDTO
    {
        [JsonPropertyName("code")]
        public long Code { get; set; }

        [JsonPropertyName("data")]
        public UriData Data { get; set; }

        [JsonPropertyName("msg")]
        public string Msg { get; set; }
    }

    public class UriData
    {
        [JsonPropertyName("urls")]
        public List<string> Urls { get; set; }
    }
}
