/*
 * Maps each routing point to a short display label, falling back to the enum member's name for any
 * point absent from the table; it is the label provider used when none is supplied.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;


namespace PRIRORA.ViewModel.Routing
{
    public class DefaultRoutingPointLabelGenerator : Singleton<DefaultRoutingPointLabelGenerator>, IProvidesRoutingPointLabel
    {
        /// <summary>
        /// Several points share one label, so Input1 to Input6 all read "Input" and the label alone
        /// does not tell them apart.
        /// </summary>
        private static readonly Dictionary<RoutingPoint, string> LabelDictionary = new Dictionary<RoutingPoint, string>
        {
            {RoutingPoint.Input1, "Input"},
            {RoutingPoint.Input2, "Input"},
            {RoutingPoint.Input3, "Input"},
            {RoutingPoint.Input4, "Input"},
            {RoutingPoint.Input5, "Input"},
            {RoutingPoint.Input6, "Input"},
            {RoutingPoint.DefaultInput, "Default Input"},
            {RoutingPoint.InsertA, "Insert A"},
            {RoutingPoint.InsertB, "Insert B"},
            {RoutingPoint.CompKey, "Comp Key"},
            {RoutingPoint.GateKey, "Gate Key"},
            {RoutingPoint.Output, "Output"},
            {RoutingPoint.CueInput, "Cue Input"},

            {RoutingPoint.StereoCompanion1, "S/C 1"},
            {RoutingPoint.StereoCompanion2, "S/C 2"},

            {RoutingPoint.MainInput, "Key Input"},
            {RoutingPoint.MainOutput, "Record" },

            {RoutingPoint.TalkbackInput, "TB"},

            {RoutingPoint.MonitorOut, "Monitor Out" }
        };


        public string CreateLabel(RoutingPoint routingPoint)
        {
            string label;
            // A point with no entry in the table is shown by its ToString name.
            return LabelDictionary.TryGetValue(routingPoint, out label) ? label : routingPoint.ToString();
        }
    }
}
