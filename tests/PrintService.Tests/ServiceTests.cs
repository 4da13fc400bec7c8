using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using ApiGateway;
using BriroTia;
using Xunit;

namespace PrintService.Tests;

// Starts the real Server on a free loopback port, in a temp folder that is the current directory, and sends
// it commands over TCP as a client would; the CrystalPrint tests start the SAP gateway stand-in on another port.
public class ServiceTests : IDisposable
{
  /// <summary>
  /// Saved so Dispose can leave the temp folder before deleting it.
  /// </summary>
  private readonly string previousDirectory = Directory.GetCurrentDirectory();
  private readonly string root = Directory.CreateTempSubdirectory().FullName;
  private readonly StringWriter log = new();
  private readonly TenantConfig tenant;
  private readonly Server server;
  private readonly int port = FreePort();
  private readonly int gatewayPort = FreePort();

  public ServiceTests()
  {
    // The tenant's folders are relative paths, so they resolve under root only after this switch.
    Directory.SetCurrentDirectory(root);
    tenant = new TenantConfig
    {
      AuthToken = "token", PrintDirectory = "print", DpdPrintDirectory = "dpd", DpdPrintCustomerId = "C1", ArchiveDirectory = "archive",
      CompanyDB = "DB", SAPUserName = "user", SAPPassword = "secret", SAPApiGatewayURL = "http://localhost", SAPApiGatewayPort = gatewayPort.ToString()
    };
    Directory.CreateDirectory("print");
    Directory.CreateDirectory("dpd");
    Config.Instance = new Config { ListenPort = port, TenantConfig = new List<TenantConfig> { tenant } };
    // Logged errors reach the tests only through this writer. The synchronized wrapper serializes
    // writes that come from other threads.
    Console.SetOut(TextWriter.Synchronized(log));
    server = new Server(port);
    server.Start();
  }

  public void Dispose()
  {
    // The server stops before its folders are deleted.
    server.Stop();
    Directory.SetCurrentDirectory(previousDirectory);
    Directory.Delete(root, true);
  }

  private static int FreePort()
  {
    // Port 0 lets the OS choose a free port, which is released again on Stop for the server or
    // gateway to bind.
    var listener = new TcpListener(IPAddress.Loopback, 0);
    listener.Start();
    var port = ((IPEndPoint)listener.LocalEndpoint).Port;
    listener.Stop();
    return port;
  }

  // Sends one command, shuts down the sending side and waits until the service closes the connection.
  private void Send(string token, string method, params string[] parameters)
  {
    using var client = new TcpClient("127.0.0.1", port);
    var stream = client.GetStream();
    // The JSON carries the properties AuthToken, Method and Parameters.
    stream.Write(JsonSerializer.SerializeToUtf8Bytes(new { AuthToken = token, Method = method, Parameters = parameters }));
    client.Client.Shutdown(SocketShutdown.Send);
    // Read returns 0 only at end of stream, so this blocks until the service closes the
    // connection. It also fails if the service sends back any byte.
    Assert.Equal(0, stream.Read(new byte[1]));
  }

  /// <summary>
  /// A folder that was never created counts as empty, so Assert.Empty needs no existence check.
  /// </summary>
  private static string[] Files(string folder) => Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories) : [];

  [Fact]
  public void UnknownTokenOrMethodWritesNothingAndLogsError()
  {
    Send("wrong", "CoresuitePrint", "DELIVERY", "Print", "15", "LAY1", "Printer1", "42", "hello");
    Send("token", "Nothing", "DELIVERY");

    Assert.Contains("Invalid auth token.", log.ToString());
    Assert.Contains("Method Nothing not found.", log.ToString());
    // The recursive search still finds nothing, because the constructor creates the print and dpd
    // folders but no files in them.
    Assert.Empty(Files("."));
  }

  [Fact]
  public void CoresuitePrintWritesXmlJobIntoPrintDirectory()
  {
    Send("token", "CoresuitePrint", "DELIVERY", "Print", "15", "LAY1", "Printer1", "42", "hello");
    // With an empty free text, the job is expected to carry no FreeText param at all.
    Send("token", "CoresuitePrint", "DELIVERY", "Print", "15", "LAY1", "Printer1", "43", "");

    var job = XElement.Load(Assert.Single(Files("print"), f => f.Contains("DELIVERY-42-")));
    var type = job.Element("type")!;
    Assert.Equal(["Print", "15", "LAY1"], new[] { "mode", "formtype", "layoutid" }.Select(a => type.Attribute(a)!.Value));
    string Params(XElement element) => string.Join(";", element.Descendants("param").Select(p => p.Attribute("key")!.Value + "=" + p.Attribute("value")!.Value));
    Assert.Equal("PrintDef=Printer1;DocEntry=42;FreeText=hello", Params(job));
    Assert.Equal("PrintDef=Printer1;DocEntry=43", Params(XElement.Load(Assert.Single(Files("print"), f => f.Contains("DELIVERY-43-")))));
  }

  [Fact]
  public void DpdFilesHoldQuotedFieldsInDpdPrintDirectory()
  {
    // The name is Jo "Q" \ Ltd. The expected file shows each quote written as \" and the backslash
    // as \\.
    Send("token", "WriteDpdPrintFile", "Jo \"Q\" \\ Ltd", "Main St 1", "DE", "12345", "Berlin", "0034001", "2.5", "ORD7", "DEL9");
    // This method takes no delivery number. Its line instead holds "" in that field, with the same
    // "NP", "1" and tenant customer id C1 as the other file.
    Send("token", "WriteDeliSprintFile", "Ann", "Side St 2", "AT", "1010", "Wien", "0034002", "1", "ORD8");

    Assert.Equal(""""
      "NP";"Jo \"Q\" \\ Ltd";"Main St 1";"DE";"12345";"Berlin";"1";"0034001";"2.5";"ORD7";"DEL9";"C1"
      """",
        File.ReadAllText(Assert.Single(Files("dpd"), f => Path.GetFileName(f).StartsWith("0034001-"))));
    Assert.Equal(""""
      "NP";"Ann";"Side St 2";"AT";"1010";"Wien";"1";"0034002";"1";"ORD8";"";"C1"
      """",
        File.ReadAllText(Assert.Single(Files("dpd"), f => Path.GetFileName(f).StartsWith("0034002-"))));
  }

  [Fact]
  public void SsccWithSlashWritesNoFile()
  {
    // "Files(".")" covers all of root, so an SSCC holding a slash must produce no file anywhere,
    // inside dpd or outside it.
    Send("token", "WriteDpdPrintFile", "Ann", "Side St 2", "AT", "1010", "Wien", "../0034", "1", "ORD8", "DEL9");

    Assert.Empty(Files("."));
  }

  [Fact]
  public void CrystalPrintArchivesAndPrintsPdf()
  {
    // Disposing the returned HttpListener stops the gateway when the test ends.
    using var gateway = Gateway.Start(gatewayPort, "DB", "user", "secret");
    Send("token", "CrystalPrint", "DELIVERY", "Print", "15", "LAY1", "Printer1", "42", "hello");
    Send("token", "CrystalPrint", "DELIVERY", "Print", "15", "LAY1", "Printer1", "43", "hello");

    var pdfs = Files(Path.Combine("archive", "PDFs", "LAY1"));
    var pdf = Assert.Single(pdfs, f => File.ReadAllText(f, Encoding.Latin1).Contains("(DocKey@ 42)"));
    Assert.Single(pdfs, f => File.ReadAllText(f, Encoding.Latin1).Contains("(DocKey@ 43)"));
    Assert.Contains("(FreeText@ hello)", File.ReadAllText(pdf, Encoding.Latin1));
    Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Path.Combine("printers", "Printer1", Path.GetFileName(pdf))));
  }

  [Fact]
  public void CrystalPrintWithoutFreeTextOrWithWrongPasswordArchivesNoPdf()
  {
    using var gateway = Gateway.Start(gatewayPort, "DB", "user", "secret");
    Send("token", "CrystalPrint", "DELIVERY", "Print", "15", "LAY1", "Printer1", "42");
    // tenant is the same object held by Config.Instance, so the next command logs in with this
    // password and the gateway answers 401.
    tenant.SAPPassword = "wrong";
    Send("token", "CrystalPrint", "DELIVERY", "Print", "15", "LAY1", "Printer1", "42", "hello");

    Assert.Empty(Files("archive"));
    Assert.Empty(Files("printers"));
  }

  [Fact]
  public async Task CrystalPrintSendsNoRequestToGatewayWithUntrustedCertificate()
  {
    using var key = RSA.Create();
    // A self-signed certificate that no store on the machine holds, valid for one day.
    using var certificate = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
      .CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
    var gateway = TcpListener.Create(gatewayPort);
    gateway.Start();
    var received = Task.Run(() =>
    {
      using var connection = gateway.AcceptTcpClient();
      using var tls = new SslStream(connection.GetStream());
      try
      {
        tls.AuthenticateAsServer(certificate);
        // After a completed handshake, the first line would be the service's HTTP request line.
        return new StreamReader(tls).ReadLine();
      }
      catch (Exception) // the service refused the handshake
      {
        return null;
      }
    });
    // With an https URL, the service must open TLS to reach the gateway.
    tenant.SAPApiGatewayURL = "https://localhost";
    Send("token", "CrystalPrint", "DELIVERY", "Print", "15", "LAY1", "Printer1", "42", "hello");
    gateway.Stop();

    // Null means the handshake failed or no request line arrived.
    Assert.Null(await received);
  }
}
