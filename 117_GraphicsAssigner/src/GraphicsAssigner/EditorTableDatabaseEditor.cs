/*
 * Declares an interface pairing a SelectSwitchManager with its switch list, an integer property
 * and a method yielding RegularAndRegularity entries.
 */
namespace GraphicsAssigner
{
  using System.Collections.Generic;

  using PRIRORA.NetworkTypes;
  using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

  internal interface EditorTableDatabaseEditor
  {
    List<RegularAndRegularity> JoinCondition();
    int SortStream { get; }
    SelectSwitchManager Manager { get; }
    List<DialogInfoDatabaseEditor> Switches { get; }
  }
}
