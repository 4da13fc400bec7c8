using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BriroTia.DTOs;

/// <summary>
/// Serializes as {"name":"DocKey@","type":"xsd:decimal","value":[["123"]]}, with one inner array
/// per value.
/// </summary>
internal class PDFRequestParams
{
  // Serializing this way because else you would need one class for every type => A simple anon type wouldn't work bc of the different types
  public PDFRequestParams(string name, string type, IEnumerable<string[]> value)
  {
    Name = name;
    Type = type;
    Value = value;
  }
  [JsonPropertyName("name")]
  public string Name { get; set; }
  [JsonPropertyName("type")]
  public string Type { get; set; }
  [JsonPropertyName("value")]
  public IEnumerable<string[]> Value { get; set; }
}
