// Stand-in for Ghostscript.NET and the Windows printer that PdfPrint drives: "printing" copies the
// file named after -f into printers/<name>/ under the current directory, for -sOutputFile=%printer%<name>.
using System;
using System.IO;

namespace Ghostscript.NET
{
  internal class GhostscriptVersionInfo
  {
    public GhostscriptVersionInfo(string dllPath)
    {
    }
  }
}

namespace Ghostscript.NET.Processor
{
  internal class GhostscriptProcessor : IDisposable
  {
    private const string PrinterSwitch = "-sOutputFile=%printer%";

    public GhostscriptProcessor(GhostscriptVersionInfo version, bool fromMemory)
    {
    }

    public void StartProcessing(string[] args, object? stdIO)
    {
      var file = args[Array.IndexOf(args, "-f") + 1];
      var printer = Array.Find(args, a => a.StartsWith(PrinterSwitch))!.Substring(PrinterSwitch.Length);
      var folder = Directory.CreateDirectory(Path.Combine("printers", printer)).FullName;
      File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
    }

    public void Dispose()
    {
    }
  }
}
