// Stand-in for the SAP Business One API gateway, which these machines lack. It serves what
// WebApiRequest.GetPDFData calls: POST /login and POST /rs/v1/ExportPDFData?DocCode=<layout>,
// answering the latter with the base64 of a one-page PDF that it writes itself.
// Start: dotnet run --project stubs/ApiGateway -- <port> <company database> <user name> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ApiGateway;

public static class Gateway
{
  public static void Main(string[] args)
  {
    Start(int.Parse(args[0]), args[1], args[2], args[3]);
    Console.WriteLine("SAP API gateway stand-in listening on http://localhost:" + args[0] + "/");
    Thread.Sleep(Timeout.Infinite);
  }

  public static HttpListener Start(int port, string companyDB, string userName, string password)
  {
    var listener = new HttpListener();
    listener.Prefixes.Add("http://localhost:" + port + "/");
    listener.Start();
    var sessions = new HashSet<string>();
    Task.Run(async () =>
    {
      while (listener.IsListening)
      {
        var context = await listener.GetContextAsync();
        try
        {
          Handle(context, sessions, companyDB, userName, password);
        }
        catch (Exception ex)
        {
          Respond(context, 400, ex.Message);
        }
      }
    });
    return listener;
  }

  private static void Handle(HttpListenerContext context, HashSet<string> sessions, string companyDB, string userName, string password)
  {
    var request = context.Request;
    var body = new StreamReader(request.InputStream).ReadToEnd();
    if (request.HttpMethod == "POST" && request.Url!.AbsolutePath == "/login")
    {
      var login = JsonDocument.Parse(body).RootElement;
      if (login.GetProperty("CompanyDB").GetString() != companyDB || login.GetProperty("UserName").GetString() != userName
          || login.GetProperty("Password").GetString() != password)
      {
        Respond(context, 401, "{\"code\":401,\"message\":{\"lang\":\"en-us\",\"value\":\"Wrong company database, user name or password.\"}}");
        return;
      }
      var session = Guid.NewGuid().ToString();
      sessions.Add(session);
      context.Response.AddHeader("Set-Cookie", "SESSION=" + session + "; HttpOnly");
      Respond(context, 200, "{\"Version\":\"1000000\",\"SessionTimeout\":30}");
    }
    else if (request.HttpMethod == "POST" && request.Url!.AbsolutePath == "/rs/v1/ExportPDFData")
    {
      if (!sessions.Contains(request.Cookies["SESSION"]?.Value ?? ""))
      {
        Respond(context, 401, "Not logged in.");
        return;
      }
      var parameters = JsonDocument.Parse(body).RootElement.EnumerateArray()
          .Select(p => (Name: p.GetProperty("name").GetString(), Values: p.GetProperty("value").EnumerateArray().SelectMany(v => v.EnumerateArray()).Select(v => v.GetString()).ToList()))
          .ToList();
      if (parameters.Any(p => p.Values.Contains(null)))
      {
        Respond(context, 400, "Error code name:MissingParameterValues");
        return;
      }
      var lines = parameters.Select(p => p.Name + " " + string.Join(", ", p.Values)).Prepend(request.QueryString["DocCode"]);
      Respond(context, 200, Convert.ToBase64String(Pdf(lines!)));
    }
    else
    {
      Respond(context, 404, "Not found.");
    }
  }

  private static void Respond(HttpListenerContext context, int status, string body)
  {
    context.Response.StatusCode = status;
    var bytes = Encoding.UTF8.GetBytes(body);
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
  }

  // One page of Helvetica text, a line each; Latin-1, so offsets in characters are offsets in bytes.
  private static byte[] Pdf(IEnumerable<string> lines)
  {
    var text = new StringBuilder("BT /F1 12 Tf 14 TL 72 800 Td");
    foreach (var line in lines)
      text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
    text.Append(" ET");
    string[] objects =
    [
      "<< /Type /Catalog /Pages 2 0 R >>",
      "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
      "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
      "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
      "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream"
    ];
    var pdf = new StringBuilder("%PDF-1.4\n");
    var offsets = new List<int>();
    for (var i = 0; i < objects.Length; i++)
    {
      offsets.Add(pdf.Length);
      pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
    }
    var xref = pdf.Length;
    pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
    foreach (var offset in offsets)
      pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
    pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
    return Encoding.Latin1.GetBytes(pdf.ToString());
  }
}
