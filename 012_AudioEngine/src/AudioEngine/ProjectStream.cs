/*
 * Holds one mutable public static int, ConnCounter, shared across the whole process.
 */
namespace AudioEngine
{
  internal class ProjectStream
  {
    public static int ConnCounter;
  }
}
