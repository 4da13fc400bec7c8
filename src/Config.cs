/*
 * Process-wide settings: the listening port and the per-tenant configurations, held in a static
 * instance.
 */
using System.Collections.Generic;

namespace BriroTia;

internal class Config
{
  public static Config Instance = null!;
  public int ListenPort { get; set; }
  public List<TenantConfig> TenantConfig { get; set; } = null!;
}
