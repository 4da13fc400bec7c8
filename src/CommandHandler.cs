/*
 * Runs the print jobs a client may request, each against one tenant's configured directories and
 * credentials. CoresuitePrint writes an XML job file. CrystalPrint fetches a rendered PDF from the
 * web API, archives it and prints it. The other two methods write a one-line quoted text file.
 * Output names combine a caller value with a new GUID and pass CheckFileName before any write.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Threading.Tasks;
using BriroTia.Data.DI.PDF;
using BriroTia.Data.DI.API;

namespace BriroTia;

internal class CommandHandler
{
  private readonly TenantConfig config;
  public CommandHandler(TenantConfig config)
  {
    this.config = config;
  }

  /// <summary>
  /// The file name is type-docEntry-guid.xml. The job holds a type element with mode, formtype and
  /// layoutid attributes and a single params list of key/value param elements.
  /// </summary>
  public void CoresuitePrint(string type, string printMode, string formType, string layoutId, string printDef, string docEntry, string freeText)
  {
    var id = Guid.NewGuid().ToString();
    var printFileName = type + "-" + docEntry + "-" + id + ".xml";
    CheckFileName(printFileName);
    var printPath = System.IO.Path.Combine(config.PrintDirectory, printFileName);
    Log.Info("Writing " + type + " print command to: " + printPath);
    string? finalFreeText = null;

    if (!string.IsNullOrEmpty(freeText))
    {
      finalFreeText = freeText;
    }
    // Sized to the params actually present, so no null slot reaches the element: 2 for a null or
    // empty freeText, 3 otherwise.
    XElement[] paramEle = new XElement[finalFreeText != null ? 3 : 2];
    paramEle[0] = new XElement("param",
        new XAttribute("key", "PrintDef"),
        new XAttribute("value", printDef)
    );
    paramEle[1] = new XElement("param",
        new XAttribute("key", "DocEntry"),
        new XAttribute("value", docEntry)
    );
    if (finalFreeText != null)
    {
      paramEle[2] = new XElement("param",
        new XAttribute("key", "FreeText"),
        new XAttribute("value", finalFreeText)
      );
    }
    var xmlTree = new XElement("job",
                new XElement("type",
                    new XAttribute("mode", printMode),
                    new XAttribute("formtype", formType),
                    new XAttribute("layoutid", layoutId)
                ),
                new XElement("paramsets", new XElement("paramset", new XElement("params", paramEle))));
    xmlTree.Save(printPath);
    Log.Info("Done writing " + type + " print command to: " + printPath);
  }

  /// <summary>
  /// Passes docEntry, formType and freeText as the three report parameters, layoutId as the report
  /// code and printDef as the printer name. A null path from the export means nothing is printed.
  /// </summary>
  public async Task CrystalPrint(
      string type, string printMode, string formType, string layoutId, string printDef, string docEntry, string freeText)
  {
    string[] args = { docEntry, formType, freeText };
    var pdfDir = new PdfStorage(config.ArchiveDirectory, "PDFs");
    var request = new WebApiRequest(config.SAPApiGatewayURL, config.SAPApiGatewayPort, config.CompanyDB, config.SAPUserName, config.SAPPassword);
    var pdfPath = await request.GetPDFData(layoutId, args, pdfDir);

    if (pdfPath == null)
    {
      Log.Warning("Couldn't resolve PDF Request for " + docEntry + " with layout " + layoutId);
      await request.Disconnect();
      return;
    }

    PdfPrint.Print(printDef, pdfPath);
    Log.Info("Done writing " + type + " print command to: " + pdfPath);
    await request.Disconnect();
  }

  public void WriteDeliSprintFile(string name, string street, string country, string zipCode, string city, string sscc, string weight, string orderDocRef)
  {
    WriteDpdPrintFile(name, street, country, zipCode, city, sscc, weight, orderDocRef, "");
  }

  /// <summary>
  /// Writes twelve quoted fields joined by ';': the fixed NP, the address, a fixed 1, sscc, weight,
  /// order reference, delivery document number and the tenant's customer id. The file is named
  /// sscc-guid.txt.
  /// </summary>
  public void WriteDpdPrintFile(string name, string street, string country, string zipCode, string city, string sscc, string weight, string orderDocRef, string deliveryDocNum)
  {
    var id = Guid.NewGuid().ToString();
    var printFileName = sscc + "-" + id + ".txt";
    CheckFileName(printFileName);
    var printPath = System.IO.Path.Combine(config.DpdPrintDirectory, printFileName);
    Log.Info("Writing DPD Print file to: " + printPath);
    var sb = new StringBuilder();
    sb.Append(QuotedString("NP")).Append(';');
    sb.Append(QuotedString(name)).Append(';');
    sb.Append(QuotedString(street)).Append(';');
    sb.Append(QuotedString(country)).Append(';');
    sb.Append(QuotedString(zipCode)).Append(';');
    sb.Append(QuotedString(city)).Append(';');
    sb.Append(QuotedString("1")).Append(';');
    sb.Append(QuotedString(sscc)).Append(';');
    sb.Append(QuotedString(weight)).Append(';');
    sb.Append(QuotedString(orderDocRef)).Append(';');
    sb.Append(QuotedString(deliveryDocNum)).Append(';');
    sb.Append(QuotedString(config.DpdPrintCustomerId));
    var content = sb.ToString();
    System.IO.File.WriteAllText(printPath, content, Encoding.UTF8);
    Log.Info("Done writing DPD Print file.");
  }

  /// <summary>
  /// Names that contain any invalid file name character (path separators included), or that equal .
  /// or .., throw ArgumentException, so a caller value cannot move the file out of the target
  /// directory.
  /// </summary>
  private static void CheckFileName(string fileName)
  {
    if (fileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 || fileName == "." || fileName == "..")
      throw new ArgumentException("Invalid file name: " + fileName);
  }

  /// <summary>
  /// Backslashes are escaped before quotes so the added escapes are not doubled: a"b becomes
  /// "a\"b". Null gives an empty quoted field.
  /// </summary>
  private string QuotedString(string? str)
  {
    return str == null ? "\"\"" : "\"" + str.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
  }
}
