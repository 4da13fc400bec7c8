/*
 * Login request body, with JSON names pinned to CompanyDB, UserName and Password regardless of
 * naming policy.
 */
using System.Text.Json.Serialization;

namespace BriroTia.DTOs;

internal class LoginCredentials
{
  [JsonPropertyName("CompanyDB")]
  public string CompanyDB { get; set; } = null!;
  [JsonPropertyName("UserName")]
  public string UserName { get; set; } = null!;
  [JsonPropertyName("Password")]
  public string Password { get; set; } = null!;
}
