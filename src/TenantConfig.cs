/*
 * Settings for one tenant: the auth token that selects it, output directories for the print jobs,
 * the archive folder for PDFs, and the login and address details for the web API.
 */
namespace BriroTia;

internal class TenantConfig
{
  public string AuthToken { get; set; } = null!;
  public string PrintDirectory { get; set; } = null!;
  public string DpdPrintDirectory { get; set; } = null!;
  public string DpdPrintCustomerId { get; set; } = null!;
  public string ArchiveDirectory { get; set; } = null!;
  public string CompanyDB { get; set; } = null!;
  public string SAPPassword { get; set; } = null!;
  public string SAPUserName { get; set; } = null!;
  public string SAPApiGatewayURL { get; set; } = null!;
  public string SAPApiGatewayPort { get; set; } = null!;
}
