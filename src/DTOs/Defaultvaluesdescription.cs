/*
 * Has no members; it only types the defaultValuesDescription property.
 */
namespace BriroTia.DTOs;

public class Defaultvaluesdescription
{
}
