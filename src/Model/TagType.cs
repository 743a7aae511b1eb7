/*
 * With System.Text.Json, TagType values are written and read as "SYSTEM" or "USER", not 0 or 1.
 */
using System.Text.Json.Serialization;

namespace velneTo.Model;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TagType
{
    SYSTEM = 0,
    USER = 1
}
