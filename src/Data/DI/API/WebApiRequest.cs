/*
 * Talks to the report web API over HTTP. It logs in with a tenant's company database, user and
 * password, keeps the SESSION cookie the server returns, requests a report export as PDF and
 * writes the base64-decoded result to disk. Every instance shares one static HttpClientHandler
 * with automatic cookies off, so GetPDFData sends the session through a Cookie default header on
 * its own HttpClient. GetPDFData does its own login; Connect and ApiLogin form a separate login
 * path that stores the session in the static cookie container.
 */
using BriroTia.Data.DI.PDF;
using BriroTia.DTOs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace BriroTia.Data.DI.API;

class WebApiRequest
{
  private static readonly CookieContainer cookieContainer = new CookieContainer();
  /// <summary>
  /// Shared by all instances. Clients are built with disposeHandler false, so disposing one in
  /// Disconnect leaves the handler usable.
  /// </summary>
  private static readonly HttpClientHandler handler = new HttpClientHandler
  {
    ClientCertificateOptions = ClientCertificateOption.Manual,
    UseCookies = false,
  };

  private readonly string companyDB;
  private readonly string userName;
  private readonly string password;

  private readonly HttpClient httpClient;
  private readonly string mimeTypeJson = "application/json";

  public WebApiRequest(string webApiServerAddress, string webApiServerPort, string companyDB, string userName,
      string password)
  {
    this.companyDB = companyDB;
    this.userName = userName;
    this.password = password;

    // The trailing slash makes relative paths such as login and rs/v1/ExportPDFData resolve after
    // the port instead of replacing a last path segment.
    httpClient = new HttpClient(handler, false)
    {
      BaseAddress = new Uri(webApiServerAddress + ":" + webApiServerPort + "/")
    };
    httpClient.DefaultRequestHeaders.Accept.Clear();
    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mimeTypeJson));
    httpClient.DefaultRequestHeaders.Add("User-Agent", "PostmanRuntiome/7.42.20"); //Irgendein Headerkey @SAP anmelden
  }

  internal async Task Connect()
  {
    var httpContent = new StringContent(
        JsonSerializer.Serialize(new LoginCredentials
        {
          CompanyDB = companyDB,
          UserName = userName,
          Password = password
        }),
        System.Text.Encoding.UTF8,
        mimeTypeJson);

    var response = await httpClient.PostAsync("login", httpContent);
    await ApiLogin(response);
  }

  #region ApiLogin
  /// <summary>
  /// The else branch runs only when the body deserializes to null. Only the text before the first
  /// ';' of each Set-Cookie value is split on '=', so SESSION=abc; Path=/ yields abc, which is
  /// stored for the login URL's scheme and host.
  /// </summary>
  private static async Task ApiLogin(HttpResponseMessage response)
  {
    response.EnsureSuccessStatusCode(); //Update 02-04-2025: Sonst checkt er den Fail Code nicht

    var responseContent = await response.Content.ReadAsStringAsync();
    if (JsonSerializer.Deserialize<LoginSuccessResponse>(responseContent) != null)
    {
      if (response.Headers.TryGetValues("Set-Cookie", out var setCookieHeaders))
      {
        foreach (var cookieHeader in setCookieHeaders)
        {
          var cookies = cookieHeader.Split(';')[0].Split('=');
          if (cookies.Length == 2 && cookies[0] == "SESSION")
          {
            var sessionId = cookies[1];
            var requestUri = response.RequestMessage!.RequestUri!;
            cookieContainer.Add(new Uri($"{requestUri.Scheme}://{requestUri.Host}"), new Cookie(
                "SESSION",
                sessionId));
          }
        }
      }
    }
    else
    {
      var failResponse = JsonSerializer.Deserialize<LoginFailResponse>(responseContent);
      if (failResponse != null)
      {
        Log.Warning(string.Format("Login failed: {0}", failResponse.message));
        throw new UnauthorizedAccessException("Login failed"); //Update 02-04-2025: Der Login kann ja noch scheitern und dann bricht die Methode gar nicht ab?!
      }
    }
  }
  #endregion

  /// <summary>
  /// Disposes only this instance's client; this instance can send no more requests afterwards.
  /// </summary>
  internal async Task Disconnect()
  {
    this.httpClient.Dispose();
  }

  /// <summary>
  /// Sends an empty credentials object to LoadCR and returns its parameter list; a non-success
  /// status throws HttpRequestException.
  /// </summary>
  internal async Task<CrystalReport> GetCrystalReport(string docCode)
  {
    var httpContent = new StringContent(
        JsonSerializer.Serialize(new LoginCredentials()),
        System.Text.Encoding.UTF8,
        mimeTypeJson);

    var response = await httpClient.PostAsync("rs/v1/LoadCR?DocCode=" + docCode, httpContent);
    response.EnsureSuccessStatusCode();

    var content = await response.Content.ReadAsStringAsync();
    return JsonSerializer.Deserialize<CrystalReport>(content);
  }

  /// <summary>
  /// Returns the saved PDF path, or null when the export fails. args must hold the document key,
  /// object id and free text in that order, as CrystalPrint passes them; resultSet is sized from
  /// args.
  /// </summary>
  internal async Task<string?> GetPDFData(string docCode, string[] args, PdfStorage pdfDir)
  {
    var httpContent = new StringContent(
        JsonSerializer.Serialize(new LoginCredentials()
        {
          CompanyDB = companyDB,
          UserName = userName,
          Password = password
        }),
        System.Text.Encoding.UTF8,
        mimeTypeJson);

    var response = await httpClient.PostAsync("login", httpContent);

    response.EnsureSuccessStatusCode();

    var responseContent = await response.Content.ReadAsStringAsync();

    if (JsonSerializer.Deserialize<LoginSuccessResponse>(responseContent) != null)
    {
      // HttpHeaders matches names case-insensitively, so this finds the same headers that ApiLogin
      // reads as Set-Cookie.
      if (response.Headers.TryGetValues("set-cookie", out var setCookieHeaders))
      {
        bool cookieSet = false;
        foreach (var cookieHeader in setCookieHeaders)
        {
          var cookies = cookieHeader.Split(';')[0].Split('=');
          if (cookies.Length == 2 && cookies[0] == "SESSION")
          {
            var sessionId = cookies[1];

            if (!string.IsNullOrEmpty(sessionId) && !cookieSet)
            {
              httpClient.DefaultRequestHeaders.Add("Cookie", "SESSION=" + sessionId);
              cookieSet = true;
            }
          }
        }
      }
    }
    else
    {
      var failResponse = JsonSerializer.Deserialize<LoginFailResponse>(responseContent);
      if (failResponse != null)
      {
        Log.Warning(string.Format("Login failed: {0}", failResponse.message));
        throw new UnauthorizedAccessException("Login failed");
      }
    }

    var pdfParams = new List<PDFRequestParams>();
    var crp = new CrystalReport
    {
      error = false,
      resultSet = new CrystalReportResultset[args.Count()]
    };

    // With args 17, 13 and empty text, the body lists DocKey@ as xsd:decimal [["17"]], ObjectId@
    // as xsd:decimal [["13"]] and FreeText@ as xsd:string [[""]].
    var docKeys = new List<string[]> { new string[] { args[0] } };
    var objectIds = new List<string[]> { new string[] { args[1] } };
    var freeTexts = new List<string[]> { new string[] { args[2] } };
    crp.resultSet[0] = new CrystalReportResultset()
    {
      name = "DocKey@",
      type = "xsd:decimal",
      value = docKeys
    };
    crp.resultSet[1] = new CrystalReportResultset()
    {
      name = "ObjectId@",
      type = "xsd:decimal",
      value = objectIds
    };
    crp.resultSet[2] = new CrystalReportResultset()
    {
      name = "FreeText@",
      type = "xsd:string",
      value = freeTexts
    };

    for (var i = 0; i < args.Count(); i++)
    {
      pdfParams.Add(new PDFRequestParams(crp.resultSet[i].name, crp.resultSet[i].type, crp.resultSet[i].value));
    }

    httpContent = new StringContent(
        JsonSerializer.Serialize(pdfParams),
        System.Text.Encoding.UTF8,
        mimeTypeJson);

    response = await httpClient.PostAsync("rs/v1/ExportPDFData?DocCode=" + docCode, httpContent);

    responseContent = await response.Content.ReadAsStringAsync();
    // A non-success status and this exact error body both count as failure: the body is logged,
    // null is returned and no file is written.
    if (!response.IsSuccessStatusCode || responseContent == "Error code name:MissingParameterValues")
    {
      Log.Warning("Error while fetching PDF data: " + responseContent);
      return null;
    }
    Log.Info("PDFpath: " + pdfDir.ToString());
    return CreatePDF(responseContent, pdfDir, docCode, args);
  }

  /// <summary>
  /// The body must be base64 PDF bytes, otherwise FormatException is thrown. The file lands in
  /// storage/docCode/ and is named from local time, for example code ABC at 14:05:09 gives
  /// ABC_yyyy_MM_dd-14_05_09_guid.pdf.
  /// </summary>
  private string CreatePDF(string responseContent, PdfStorage pdfDir, string docCode, string[] args)
  {
    // docCode becomes both the folder and the name prefix, so path separators and . or .. are
    // rejected first.
    if (docCode == null || docCode.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || docCode == "." || docCode == "..")
      throw new ArgumentException("Invalid document code: " + docCode);

    var bytes = Convert.FromBase64String(responseContent);
    var fullFolderPath = Path.Combine(pdfDir.ToString(), docCode);

    if (!Directory.Exists(fullFolderPath))
    {
      Directory.CreateDirectory(fullFolderPath);
    }

    var now = DateTime.Now;
    var pdfName = docCode + "_" + now.ToString("yyyy_MM_dd-HH_mm_ss") + "_" + Guid.NewGuid() + ".pdf";
    var fullPath = Path.Combine(fullFolderPath, pdfName);
    File.WriteAllBytes(fullPath, bytes);

    return fullPath;
  }
}
