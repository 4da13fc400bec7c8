/*
 * Report parameter payload: an error flag and one entry per parameter.
 */
namespace BriroTia.DTOs;

public class CrystalReport
{
  public bool error { get; set; }
  public CrystalReportResultset[] resultSet { get; set; } = null!;
}
