/*
 * Combines a base path and a subfolder, creating the folder on construction. ToString returns that
 * combined path, which callers use as their base folder.
 */
using System.IO;

namespace BriroTia.Data.DI.PDF;

class PdfStorage
{
  private readonly string? path;
  private readonly string? directory;
  private string? fullPath;

  public PdfStorage(string? path, string? directory)
  {
    this.path = path;
    this.directory = directory;

    if (path != null && directory != null)
      this.fullPath = Path.Combine(path, directory);

    if (!Directory.Exists(this.fullPath))
      Directory.CreateDirectory(this.fullPath);
  }

  public override string ToString()
  {
    return this.fullPath;
  }
}
