// Stand-in for the Windows event log (System.Diagnostics.EventLog), which Linux lacks:
// each entry is one line on standard output with its source, type and message.
namespace System.Diagnostics;

internal class EventLog
{
  public static void WriteEntry(string source, string message, EventLogEntryType type)
  {
    Console.WriteLine(source + " [" + type + "] " + message);
  }
}

internal enum EventLogEntryType
{
  Error = 1,
  Warning = 2,
  Information = 4
}
