/*
 * User-setting assigner function shown as a text box. SaveNetwork wraps a list of number and name
 * pairs in TileNamesValueEventArgs and sends it to its displays, and input is ignored.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class ContextInvoker : AssignerFunction
    {
        public ContextInvoker(string nextPropStore)
            : base(nextPropStore, AssignerRegularity.UserSetting, displayAs: DisplayAs.TextBox)
        {
        }

        public void SaveNetwork(List<Tuple<int, string>> nextPropStore)
        {
            SendToDisplays(new TileNamesValueEventArgs(nextPropStore));
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
