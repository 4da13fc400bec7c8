/*
 * Serves one TCP connection. It reads the whole request until the peer ends its send side and
 * parses it as JSON into a Command. It then picks the tenant whose auth token matches and calls
 * the CommandHandler method named in the request by reflection, blocking until an async method
 * finishes.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace BriroTia;

internal class ClientHandler
{
  private readonly TcpClient tcpClient;

  public ClientHandler(TcpClient tcpClient)
  {
    this.tcpClient = tcpClient;
  }

  public void Handle()
  {
    var stream = tcpClient.GetStream();

    using var jsonStream = new System.IO.MemoryStream();
    var buffer = new byte[tcpClient.ReceiveBufferSize];
    var bytesRead = 0;
    while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
    {
      jsonStream.Write(buffer, 0, bytesRead);
    }

    var jsonString = Encoding.UTF8.GetString(jsonStream.ToArray());
    var cmd = JsonSerializer.Deserialize<Command>(jsonString)!;
    Log.Info("Received command: <" + cmd?.Method + ">");
    var tenantConfig = Config.Instance.TenantConfig.Find(c => c.AuthToken == cmd.AuthToken);
    if (tenantConfig == null)
    {
      Log.Error("Invalid auth token.");
      return;
    }

    var handler = new CommandHandler(tenantConfig);
    var method = handler.GetType().GetMethod(cmd.Method);
    if (method == null)
    {
      Log.Error("Method " + cmd.Method + " not found.");
      return;
    }

    // Sized to the method's parameter count; request values fill it from the start, and any slots
    // left over stay null.
    var args = new string[method.GetParameters().Length];
    cmd.Parameters.CopyTo(args, 0);
    if (method.Invoke(handler, args) is System.Threading.Tasks.Task task)
    {
      task.Wait();
    }
  }
}
