/*
 * Describes one report parameter in the web API's shape; the lower-case property names serialize
 * as written. GetPDFData fills only name, type and value and copies those three into its request
 * body.
 */
using System.Collections.Generic;

namespace BriroTia.DTOs;

public class CrystalReportResultset
{
  public string parameterType { get; set; } = null!;
  /// <summary>
  /// Each inner array is one value, so a single DocKey@ value is a list holding one one-element
  /// array.
  /// </summary>
  public IEnumerable<string[]> value { get; set; } = null!;
  public Defaultvaluesdescription defaultValuesDescription { get; set; } = null!;
  public string length { get; set; } = null!;
  public string isOptionalPrompt { get; set; } = null!;
  public string description { get; set; } = null!;
  public string allowNullValue { get; set; } = null!;
  public string isShownOnPanel { get; set; } = null!;
  public string type { get; set; } = null!;
  public string editMask { get; set; } = null!;
  public string minimumValue { get; set; } = null!;
  public object[] initialValues { get; set; } = null!;
  public string isEditableOnPanel { get; set; } = null!;
  public string valueRangeKind { get; set; } = null!;
  public string allowMultiValue { get; set; } = null!;
  public string name { get; set; } = null!;
  public object[] defaultValues { get; set; } = null!;
  public object[] currentvalues { get; set; } = null!;
  public string maximumValue { get; set; } = null!;
  public string allowCustomCurrentValues { get; set; } = null!;
}
