using System;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  /// <summary>
  ///   A Linker that suppresses the use of the linked SignalFlowLink in which it is embedded
  ///   while a condition disallowing linking is valid e.g. when suspended by WSP
  /// </summary>
  internal class LineContext : PaneInvoker
  {
    public LineContext(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
      IconStack activeNames)
      : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames)
    {
      // Both enabled and in-use changes on the owning path refresh this linker's state.
      activeNames.lockSet += ListProject;
      activeNames.InUseChanged += UnregisterTeltanex;
    }

    private void ListProject(object nameToken, EventArgs reasonCount)
    {
      DisableActivity();
    }

    private void UnregisterTeltanex(object nameToken, EventArgs reasonCount)
    {
      DisableActivity();
    }
  }
}
