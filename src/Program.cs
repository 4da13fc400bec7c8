/*
 * Loads config.json beside the executable into the shared Config.Instance, runs a Server on its
 * listen port until Ctrl+C, then stops it.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace BriroTia;

internal static class Program
{
  public static void Main()
  {
    Config.Instance = JsonSerializer.Deserialize<Config>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json")))!;
    var server = new Server(Config.Instance.ListenPort);
    server.Start();
    using var stopped = new ManualResetEventSlim();
    Console.CancelKeyPress += (_, e) =>
    {
      // Keeps the process alive so Main can still call Stop.
      e.Cancel = true;
      stopped.Set();
    };
    stopped.Wait();
    server.Stop();
  }
}
