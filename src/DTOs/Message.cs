/*
 * Language-tagged error text; the JSON keys lang and value map to these properties.
 */
using System.Text.Json.Serialization;

namespace BriroTia.DTOs;

public class Message
{
  [JsonPropertyName("lang")]
  public string Lang { get; set; } = null!;
  [JsonPropertyName("value")]
  public string Value { get; set; } = null!;

  public override string ToString()
  {
    return "Language: " + Lang + " - Value: " + Value;
  }
}
