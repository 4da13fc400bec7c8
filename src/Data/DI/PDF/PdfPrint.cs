/*
 * Prints a PDF on a named Windows printer by running Ghostscript in-process. It loads the 64-bit
 * or 32-bit DLL from the Libs folder beside the executable to match the process bitness.
 */
using System;
using System.Collections.Generic;
using Ghostscript.NET;
using Ghostscript.NET.Processor;

namespace BriroTia.Data.DI.PDF;

static class PdfPrint
{
  public static void Print(string printerName, string pdfPath)
  {
    var libPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Libs", "gsdll64.dll");

    if (Environment.Is64BitProcess == false)
      libPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Libs", "gsdll32.dll");

    Log.Info("Verwendeter Ghostscript-Pfad: " + libPath);
    using (GhostscriptProcessor processor = new GhostscriptProcessor(new GhostscriptVersionInfo(libPath), true))
    {
      // -sOutputFile=%printer% plus the name sends mswinpr2 output to that printer; -dBATCH and
      // -dNOPAUSE end processing without prompts.
      List<string> switches =
      [
        "-empty",
        "-dPrinted",
        "-dBATCH",
        "-dNOPAUSE",
        "-dSAFER",
        "-dNumCopies=1",
        "-sDEVICE=mswinpr2",
        "-sOutputFile=%printer%" + printerName,
        "-f",
        pdfPath
      ];
      processor.StartProcessing(switches.ToArray(), null);
    }
  }
}
