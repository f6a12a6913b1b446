/*
 * Builds the long and short labels for a path-number function. For a slave regularity the label is
 * the path name and the regular number. For any other regularity the label shows a chassis and
 * slot, which are taken from the map viewer and refreshed whenever the map changes.
 */
using System;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.AudioServer.CentreSectionLib;

namespace AudioServer
{
    internal class FunctionList : DatabaseEventArgs
    {
        internal FunctionList(string name, AssignerRegularity regularity, int startLevel, int regular, string label, StoreManager storeManager)
            : base(name, regularity, startLevel, regular, label, storeManager, false)
        {

            // With a slave regularity no map viewer is attached, so the viewer field stays null
            // and OnMapChanged is never subscribed.
            if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                this.m_mapViewerControl = PathNumberMapViewer.PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);

                this.m_mapViewerControl.ValueChanged += this.OnMapChanged;
            }
        }

        /// <summary>
        /// Long form: a slave gives "Label 3", while any other gives "Label X:5", or "Label -:5"
        /// while the chassis code is 0. Chassis and slot start at 0 until the first map change.
        /// </summary>
        protected override string SplitIcon()
        {
            StringBuilder layerId = new StringBuilder();
            if (AssignerRegularityHelper.IsSlaveRegularity(this.Regularity))
            {
                layerId.Append(AssignerRegularityPathNameHelper.PathNameLabel(this.Regularity)).Append(" ").Append(this.Regular);
            }
            else
            {
                layerId.Append(AssignerRegularityPathNameHelper.PathNameLabel(this.Regularity)).Append(" ")
                    .Append(this.m_chassisCode == 0 ? "-" : Matrices.ExtractDialog(this.m_chassisCode))
                    .Append(":")
                    .Append(this.m_slotId);
            }

            return layerId.ToString();
        }

        /// <summary>
        /// Same as SplitIcon but with the short path name, and the non-slave form has no space
        /// before the chassis part.
        /// </summary>
        protected override string FormatWindow()
        {
            StringBuilder layerId = new StringBuilder();
            if (AssignerRegularityHelper.IsSlaveRegularity(this.Regularity))
            {
                layerId.Append(AssignerRegularityPathNameHelper.PathNameShortLabel(this.Regularity)).Append(" ").Append(this.Regular);
            }
            else
            {
                layerId.Append(AssignerRegularityPathNameHelper.PathNameShortLabel(this.Regularity))
                    .Append(this.m_chassisCode == 0 ? "-" : Matrices.ExtractDialog(this.m_chassisCode))
                    .Append(":")
                    .Append(this.m_slotId);
            }

            return layerId.ToString();
        }

        private void OnMapChanged(object sender, EventArgs e)
        {
            // A display number of -1 leaves chassis and slot at 0, so the labels then show "-:0".
            int nodeGuiIndex = this.m_mapViewerControl.DisplayNumbers[this.Regular];
            int chassisCode = 0;
            int slotId = 0;
            if (nodeGuiIndex != -1)
            {
                CentreSection.TheCentreSection.CheckWindow.TestToolbar(nodeGuiIndex, out chassisCode, out slotId);
            }

            // Outputs are refreshed only when the chassis or slot actually changes, so a map event
            // that changes nothing causes no redraw.
            if (chassisCode != this.m_chassisCode || slotId != this.m_slotId)
            {
                this.m_chassisCode = chassisCode;
                this.m_slotId = slotId;

                this.rootCaptionAndparentLock.RefreshOutputs();
            }
        }

        private readonly PathNumberMapViewer.PathNumMapViewerControl m_mapViewerControl;

        private int m_chassisCode;
        private int m_slotId;
    }
}
