/*
 * Body of a successful login: version and session timeout. Callers only check that it deserializes
 * to non-null.
 */
namespace BriroTia.DTOs;

public class LoginSuccessResponse
{
  public string Version { get; set; } = null!;
  public int SessionTimeout { get; set; }

  public override string ToString()
  {
    return string.Format("Version: {0} - Session-Timeout: {1}", Version, SessionTimeout);
  }
}
