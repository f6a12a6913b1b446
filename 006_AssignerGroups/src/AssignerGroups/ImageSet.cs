/*
 * Contract with one event, a boolean query and one void action.
 */
namespace PRIRORA.AssignerGroups
{
  using System;

  internal interface ImageSet
  {
    event EventHandler activePropStore;

    bool OrderStub();
    void CleanPath();
  }
}
