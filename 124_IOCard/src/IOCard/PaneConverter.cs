/*
 * Two explicitly numbered values: Primary is zero and Secondary is one.
 */
namespace PRIRORA.IOCard
{
  public enum PaneConverter
  {
    Primary = 0,
    Secondary = 1
  }
}
