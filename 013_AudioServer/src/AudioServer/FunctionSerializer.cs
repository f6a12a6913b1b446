/*
 * A name assigner whose long and short labels combine the regularity's path-name label with a
 * display number. The number comes from the path-number map viewer when one exists for the
 * regularity, and from the regularity index otherwise. It is cached in a field and re-read
 * whenever the viewer raises ValueChanged. Outputs of the containing name function are refreshed
 * only when that cached number actually changes.
 */
using System;
using System.Text;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.AudioServer.ProcessingBlockLib;

namespace AudioServer
{
    internal class FunctionSerializer : NameGenericAssignerFunction
    {
        /// <summary>
        /// May be null when the viewer has no control for this regularity; every use checks for
        /// that.
        /// </summary>
        private readonly PathNumMapViewerControl mapViewerControl;

        /// <summary>
        /// The last number shown, compared on each viewer change to avoid needless output
        /// refreshes.
        /// </summary>
        private int displayNumber;

        internal FunctionSerializer(string name, AssignerRegularity regularity, int firstIndex, int secondIndex, string legend, NameGenericFunction owner, bool option)
            : base(name, regularity, firstIndex, secondIndex, legend, owner, option)
        {
            mapViewerControl = PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);
            if (mapViewerControl != null)
            {
                mapViewerControl.ValueChanged += OnMapViewerValueChanged;
            }
            displayNumber = GetDisplayNumber();
        }


        /// <summary>
        /// With a viewer, `Regular` is used as an index into its DisplayNumbers table; without one,
        /// `Regular` itself is the number shown.
        /// </summary>
        private int GetDisplayNumber()
        {
            if (mapViewerControl == null)
            {
                return Regular;
            }
            return mapViewerControl.DisplayNumbers[Regular];
        }

        /// <summary>
        /// -1 is shown as "-", so an unmapped path still yields a label, for example "X -".
        /// </summary>
        private static string FormatNumber(int number)
        {
            if (number != -1)
            {
                return number.ToString();
            }
            return "-";
        }

        /// <summary>
        /// Viewer changes that leave this path's number the same cause no refresh.
        /// </summary>
        private void OnMapViewerValueChanged(object sender, EventArgs e)
        {
            int d = GetDisplayNumber();
            if (d != displayNumber)
            {
                displayNumber = d;
                containingNameFunction.RefreshOutputs();
            }
        }

        /// <summary>
        /// The long form puts a space between label and number: label "L" and number 5 give "L 5".
        /// </summary>
        protected override string GetLabelName()
        {
            StringBuilder d = new StringBuilder();
            d.Append(AssignerRegularityPathNameHelper.PathNameLabel(Regularity)).Append(" ").Append(FormatNumber(displayNumber));
            return d.ToString();
        }

        /// <summary>
        /// The short form has no separator: short label "S" and number 5 give "S5".
        /// </summary>
        protected override string GetShortLabelName()
        {
            StringBuilder d = new StringBuilder();
            d.Append(AssignerRegularityPathNameHelper.PathNameShortLabel(Regularity)).Append(FormatNumber(displayNumber));
            return d.ToString();
        }
    }
}
