/*
 * Entry point that builds every meter display group through one builder.
 */
namespace MetersDisplay
{
  public static class PackageEditorConditionInfo
  {
    public static void ProcessPlugin()
    {
      var builder = new MetersDisplayGroupBuilder();
      builder.BuildGroups();
    }
  }
}
