using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner
{
    /// <summary>
    /// Display a path number in a Text panel.
    /// </summary>
    public class FunctionCollection : AssignerFunction
    {
        AssignerRegularity regularity;
        int regular;
        /* stores last path number that was processed by OnMapChanged */
        int displayNumber = -1;
        readonly string format; // display format template
        readonly string noPathText; // display this when no path assigned

        /// <summary>
        /// <para>Display a path number in a Text panel.</para>
        /// </summary>
        /// <param name="childHandler">UI configuration Id</param>
        /// <param name="sessionPosition">display format template</param>
        /// <param name="idInstance">warn user that no path is assigned.</param>
        public FunctionCollection(string childHandler, string sessionPosition, string idInstance)
            : base(childHandler, AssignerRegularity.MasterFader, 0, 0, DisplayAs.Led,
                new TextValueEventArgs(idInstance),  //s = 4 or 8 character - can change at runtime
                InputValidity.Long, OutputValidity.Short, DisplayUnits.Count, LedColourType.None, true)
        {
            format = sessionPosition;
            noPathText = idInstance;

            // when PRIRORA.RalneRen.PathNumberMapViewer assignments are changed,
            // reassign the path number control.
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        /// <summary>
        /// Input is ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            return; // Do nothing because output text can't be changed.
        }

        /// <summary>
        /// Select the AssignerGroup monitored by this control.
        /// Signal that AssignerGroup may have changed.
        /// </summary>
        /// <param name="childHandler">Select this AssignerGroup</param>
        /// <param name="sessionPosition">Select this control in the AssignerGroup</param>
        public void AttachImage(AssignerRegularity childHandler, int sessionPosition)
        {
            regularity = childHandler;
            regular = sessionPosition;
            UpdateDisplay();
        }

        /// <summary>
        /// PRIRORA.RalneRen.PathNumberMapViewer AssignerGroup has changed.
        /// </summary>
        /// <param name="sender">From PRIRORA Path Number Map</param>
        /// <param name="e">Path number assignment has changed</param>
        private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Map changes for other regularities cannot alter this number and are skipped.
            if (e.Regularity == regularity)
            {
                UpdateDisplay();
            }
        }

        private void UpdateDisplay()
        {
            int newNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);

            // Unchanged numbers are not resent, avoiding redundant display traffic.
            if (displayNumber == newNumber)
                return; // if Function has not changed then no of full display not necessary

            displayNumber = newNumber;

            // get the display number from the PRIRORA.RalneRen.PathNumberMapViewer.
            // Format the display number and pass it to the display.

            SendToDisplays(displayNumber != -1 ? 
                new TextValueEventArgs(string.Format(format, displayNumber)) : 
                new TextValueEventArgs(noPathText));
        }
    }
}
