/*
 * Listens for TCP connections on every local interface and hands each accepted client to a new
 * thread. That thread runs a ClientHandler, logs any exception and closes the socket. Stop clears
 * the listener field before stopping it, so the accept loop sees the field as null and ends
 * quietly instead of surfacing the resulting exception.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BriroTia;

internal class Server
{
  private readonly int port;
  private TcpListener? listener;

  public Server(int port)
  {
    this.port = port;
  }

  public void Start()
  {
    listener = new TcpListener(IPAddress.Any, port);
    listener.Start();
    var acceptLoopThread = new Thread(AcceptLoop);
    acceptLoopThread.Start();
  }

  public void Stop()
  {
    var stopping = listener;
    listener = null;
    stopping?.Stop();
  }
  private void AcceptLoop()
  {
    try
    {
      while (true)
      {
        var client = listener!.AcceptTcpClient();
        var thread = new Thread(() => HandleClient(client));
        thread.Start();
      }
    }
    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.Interrupted)
    {
      return;
    }
    catch (Exception) when (listener == null) // stopped before the loop came back to accept
    {
      return;
    }
  }

  private void HandleClient(TcpClient client)
  {
    try
    {
      var handler = new ClientHandler(client);
      handler.Handle();
    }
    catch (Exception ex)
    {
      Log.Error(ex.ToString());
    }
    finally
    {
      client.Close();
    }
  }
}
