/*
 * A progress callback that takes a percentage, and a three-value bitness setting.
 */
namespace SystemStartSequencer
{
  public delegate void PackageSerializer(int percent);

  public enum ProjectSettings
  {
    categorySet,
    optionsID,
    propStoreHeader
  }
}
