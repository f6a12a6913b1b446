/*
 * Holds a single shared static integer and nothing else.
 */
namespace AudioEngine
{
  internal class ActionSite
  {
    public static int Value;

  }
}
