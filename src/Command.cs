/*
 * JSON request body: the tenant auth token, the target method name and its string arguments.
 */
namespace BriroTia;

internal class Command
{
  public string? AuthToken { get; set; }
  public string? Method { get; set; }
  public string[]? Parameters { get; set; }
}
