/*
 * Error body of a failed login: a numeric code and a language-tagged message, formatted for logs.
 */
namespace BriroTia.DTOs;

public class LoginFailResponse
{
  public int code { get; set; }
  public Message message { get; set; } = null!;

  public override string ToString()
  {
    return string.Format("Code: {0} - Message: {1}", code, message);
  }
}
