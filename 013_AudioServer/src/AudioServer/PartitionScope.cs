/*
 * Converts between the InputSignal enum and its underlying int in both directions with plain
 * casts, so no range check is made.
 */
namespace AudioServer
{
  internal static class PartitionScope
  {
    public static int PublishDeployment(InputSignal queryHeader)
    {
      return (int)queryHeader;
    }

    public static InputSignal FindStore(int queryHeader)
    {
      return (InputSignal)queryHeader;
    }

    public enum InputSignal : int
    {
      Main = 0,
      Tone = 1,
      Ident = 2,
      Talkback = 3,
      LocalTalkback = 4,
    }
  }
}
