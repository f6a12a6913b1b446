namespace AudioServer
{
    using System;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AssignerLib;
    using PRIRORA.DawControl;
    using PRIRORA.DawControl.Assigner;
    using PRIRORA.DawControl.Assigner.DawAssignerFunctions;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Path label for a DAW meter strip. It shows "DAW&lt;port&gt;,&lt;channel&gt;" when the strip
    /// is mapped and "----" when it is not.
    /// </summary>
    internal class IconOptions : LabelDawAssignerFunction
    {
        public IconOptions(FunctionId functionId, string[] names, DawControlMessage message, int count, bool flag = false)
            : base(functionId, names, message, count, DisplayAs.DisplayAsPathLabel, flag)
        {
            // We need to monitor the DAW ports, in case one of the DAW meter ports is unassigned,
            // in which case we need to notify the client of this change to the path label.
            // We cannot rely on the assigner to do this, as we are disabled if the DAW meter port goes away.
            ServerTable.InsertEmulator.DawControlConfigBlock.activeColor += DawPortAssignmentChanged;
        }

        private void DawPortAssignmentChanged(object sender, EventArgs e)
        {
            DawPortEventArgs dawPortEventArgs = e as DawPortEventArgs;
            if (dawPortEventArgs != null)
            {
                int port = dawPortEventArgs.Port;
                int portNum = DawPortChanMapping.GetPortNum(Regularity, Regular);

                // We only care about changes more low-numered than DAW meter port we control. This is needed
                // in installations with more than one DAW installed. Any higher-numbered ports and we are
                // deletec from the assigner, so know we've been deassigned, and won't be sending any messages to
                // the client.
                if (port <= portNum)
                {
                    // Notify the client of this change.
                    UpdateOnDefaultValueChange();
                }
            }
            else
            {
                // Any event type other than DawPortEventArgs is unexpected here.
                PriroraAssert.Assert(false);
            }
        }

        protected override ValueEventArgs GetDefaultValue()
        {
            int startPort, startChannel;
            string displayString;

            if (ServerTable.InsertEmulator.DawControlConfigBlock.FormatBuilder(Regular, out startPort, out startChannel))
            {
                displayString = String.Format("DAW{0},{1}", startPort, startChannel);
            }
            else
            {
                displayString = "----";
            }

            return GetDisplayValue(displayString);
        }

        protected override ValueEventArgs GetDisplayValue(string displayString)
        {
            return new NameDisplayValueEventArgs(NameEditStatus.Default, displayString, NameEditStatus.Default, displayString);
        }
    }
}
