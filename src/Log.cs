/*
 * Writes Information, Warning and Error entries to the Windows event log under one fixed source
 * name; the static helpers wrap EventLog.WriteEntry.
 */
using System.Diagnostics;

namespace BriroTia;

internal class Log : EventLog
{
  private static void WriteEntry(string message, EventLogEntryType type)
  {
    EventLog.WriteEntry("LANVENEX.wms Print Service", message, type);
  }
  public static void Info(string message)
  {
    WriteEntry(message, EventLogEntryType.Information);
  }
  public static void Warning(string message)
  {
    WriteEntry(message, EventLogEntryType.Warning);
  }
  public static void Error(string message)
  {
    WriteEntry(message, EventLogEntryType.Error);
  }
}
