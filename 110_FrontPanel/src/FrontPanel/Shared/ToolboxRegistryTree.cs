/*
 * An AssignerFunction named StripHighlight on one bank strip, starting at 0. Its input only raises
 * colorMap, passing itself, when a switch event reports SwitchInA; all other input is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
   public class ToolboxRegistryTree : AssignerFunction
   {
      public ToolboxRegistryTree(int bankIndex, int stripIndex)
         : base("StripHighlight", AssignerRegularity.BankStrip, bankIndex, stripIndex, DisplayAs.String, new IntValueEventArgs(0))
      {}

      public delegate void EditorTableRegistryTree(ToolboxRegistryTree func);
      
      public event EditorTableRegistryTree colorMap;

      protected override void Input(ValueEventArgs e)
      {
         if (e is SwitchValueEventArgs)
         {
            SwitchValueEventArgs ev = e as SwitchValueEventArgs;

            if (ev.SwitchValue == SwitchEventType.SwitchInA)
            {
               colorMap?.Invoke(this);
            }
         }
      }
   }
}
