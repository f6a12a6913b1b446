/*
 * Displays the labels of the current format's components as a string list under the legends "Lbl"
 * / "Slave Labels". BatchBuildResource reads the format through the owning GroupStack. It runs
 * once at construction and again on each formatter valuesSet through GroupStack.UpdateFunctions.
 * Input is ignored.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.NetworkTypes;
using static PRIRORA.NetworkTypes.DisplayAs;
using static PRIRORA.NetworkTypes.FormatId;

namespace AudioServer
{
   internal class PluginLayout : AssignerFunction
   {
      public PluginLayout ( string name, AssignerRegularity regularity, int index,
                             int subIndex, GroupStack functions )
         : base(name, regularity, index,
                subIndex, DisplayAsStringList, null)
      {
         AddLegends ( legends );
         // Must be set before BatchBuildResource runs, because that method dereferences functions.
         this.functions = functions;
         BatchBuildResource();
      }
      private static readonly string[] legends = new string[]
                                                                  {
                                                                     "Lbl", "Slave Labels"
                                                                  };
      protected override void Input(ValueEventArgs e)
      {
         
      }
      /// <summary>
      /// With no current format, the shared empty list is sent. Otherwise one label is sent per
      /// format component, in component order.
      /// </summary>
      public void BatchBuildResource()
      {
         var format = functions.DeployCommand;
         var names = format != null
                        ? format.FormatComponents.Select(fc => fc.Label).ToList()
                        : emptyLabels;
         SendToDisplays(new StringListValueEventArgs(names));
      }
      private readonly GroupStack functions;
      private static readonly List<string> emptyLabels =
         new List<string>();
   }
}
