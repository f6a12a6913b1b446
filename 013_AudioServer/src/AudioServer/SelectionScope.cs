/*
 * Disables the activity whenever the formatter's values are set or its UpdateWindow path changes,
 * so both events end in the same DisableActivity call.
 */
using System;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
   internal class SelectionScope : PaneInvoker
   {
      public SelectionScope ( string name, AssignerRegularity regularity, int index,
                              int subIndex, PathFormatter formatter)
         : base(name, regularity, index,
                subIndex, formatter)
      {
         formatter.valuesSet += OnValuesSet;
         formatter.UpdateWindow.previousPath += OnPathChanged;

      }
      private void OnPathChanged(object sender, EventArgs e)
      {
         DisableActivity();
      }

      private void OnValuesSet( PathFormatter formatter)
      {
         DisableActivity();
      }
   }
}
