/*
 * Declares an internal contract with two read-only integer properties.
 */
namespace PRIRORA.AssignerGroups
{
  internal interface ActivatorCollection
  {
    int BatchBuild { get; }

    int EditClient { get; }
  }
}
