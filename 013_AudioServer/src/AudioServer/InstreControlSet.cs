/*
 * Splits one filter-type value into two controls, a shape selector and a slope selector, and puts
 * them back together. ContextSerializer holds the DynamicsFilterType. Its constructor works out
 * which shapes and slopes the allowed types cover, then builds a ControlSet for shape and a
 * BuilderType for slope, each with a cycle switch and one switch per value. When either control
 * gets input, it calls NavigateVector or FormatAspect, which combine the new choice with the
 * remembered other half and set the filter type. In UpdateHardware, and once at construction,
 * UpdateShapeAndSlope splits the type back into shape and slope and shows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    /// <summary>
    /// Shape control. Its first allowed shape is the initial value, so reasonInstance must not be
    /// empty; an empty array throws IndexOutOfRangeException. Each shape input is passed to the
    /// owning serializer's NavigateVector.
    /// </summary>
    internal class ControlSet : EnumAssignerFunction<DynamicsFilterShape>
    {
        private readonly ContextSerializer filterFunction;

        public ControlSet(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, string[] activeNames, ContextSerializer colorEnabled, DynamicsFilterShape[] reasonInstance)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, reasonInstance[0], reasonInstance)
        {
            AddLegends(activeNames);
            filterFunction = colorEnabled;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Arguments that are not shape enum args fall through and are ignored.
            EnumValueEventArgs<DynamicsFilterShape> d = e as EnumValueEventArgs<DynamicsFilterShape>;
            if (d != null)
            {
                filterFunction.NavigateVector(d.EnumValue);
                return;
            }
        }
    }

    /// <summary>
    /// Slope control, built the same way as ControlSet. reasonInstance[0] is the initial value, so
    /// an empty slope array throws. Each slope input goes to FormatAspect.
    /// </summary>
    internal class BuilderType : EnumAssignerFunction<DynamicsFilterSlope>
    {
        private readonly ContextSerializer filterFunction;

        public BuilderType(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, string[] activeNames, ContextSerializer colorEnabled, DynamicsFilterSlope[] reasonInstance)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, reasonInstance[0], reasonInstance)
        {
            AddLegends(activeNames);
            filterFunction = colorEnabled;
        }

        protected override void Input(ValueEventArgs e)
        {
            EnumValueEventArgs<DynamicsFilterSlope> d = e as EnumValueEventArgs<DynamicsFilterSlope>;
            if (d != null)
            {
                filterFunction.FormatAspect(d.EnumValue);
                return;
            }
        }
    }

    internal abstract class ContextSerializer : EnumGenericFunction<DynamicsFilterType>
    {
        private static readonly string[] shapeLegends = new string[3] { "Shpe", "Shape", "Filter Shape" };

        private static readonly string[] slopeLegends = new string[3] { "Slpe", "Slope", "Filter Slope" };

        private static readonly string[] lowPassLegends = new string[2] { "LP", "Low Pass" };
        private static readonly string[] highPassLegends = new string[2] { "HP", "High Pass" };
        private static readonly string[] bandPassLegends = new string[2] { "BP", "Band Pass" };
        private static readonly string[] bandStopLegends = new string[2] { "BS", "Band Stop" };

        private static readonly string[] slope12Legends = new string[2] { "12dB", "12dB/oct" };
        private static readonly string[] slope18Legends = new string[2] { "18dB", "18dB/oct" };
        private static readonly string[] slope24Legends = new string[2] { "24dB", "24dB/oct" };

        /// <summary>
        /// Static, so every ContextSerializer shares it. An entry is created the first time a type
        /// is requested and is never removed.
        /// </summary>
        private static readonly Dictionary<DynamicsFilterType, EnumValueEventArgs<DynamicsFilterType>> valueArgsCache = new Dictionary<DynamicsFilterType, EnumValueEventArgs<DynamicsFilterType>>();

        private readonly AssistantStream parentBlock;
        /// <summary>
        /// Split form of the current value, written only by UpdateShapeAndSlope. For band types,
        /// currentSlope keeps the slope that was last set.
        /// </summary>
        private DynamicsFilterShape currentShape;
        private DynamicsFilterSlope currentSlope;

        /// <summary>
        /// Assigned by the two Create methods during construction. UpdateShapeAndSlope dereferences
        /// both, so it must not run until both exist.
        /// </summary>
        private ControlSet shapeFunction;
        private BuilderType slopeFunction;

        /// <summary>
        /// activeNames is the initial value args and reasonInstance the allowed types; both go to
        /// the base. The shape and slope lists are derived from reasonInstance.
        /// </summary>
        protected ContextSerializer(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, EnumValueEventArgs<DynamicsFilterType> activeNames, AssistantStream colorEnabled, List<DynamicsFilterType> reasonInstance)
            : base(activeNames, reasonInstance, false)
        {
            parentBlock = colorEnabled;

            List<DynamicsFilterShape> list = new List<DynamicsFilterShape>();
            // A shape is offered if any of its slope variants is allowed. For example, {LowPass18,
            // HighPass24, BandStop} yields LowPass, HighPass and BandStop.
            if (reasonInstance.Contains(DynamicsFilterType.LowPass12) || reasonInstance.Contains(DynamicsFilterType.LowPass18) || reasonInstance.Contains(DynamicsFilterType.LowPass24))
                list.Add(DynamicsFilterShape.LowPass);
            if (reasonInstance.Contains(DynamicsFilterType.HighPass12) || reasonInstance.Contains(DynamicsFilterType.HighPass18) || reasonInstance.Contains(DynamicsFilterType.HighPass24))
                list.Add(DynamicsFilterShape.HighPass);
            if (reasonInstance.Contains(DynamicsFilterType.BandPass))
                list.Add(DynamicsFilterShape.BandPass);
            if (reasonInstance.Contains(DynamicsFilterType.BandStop))
                list.Add(DynamicsFilterShape.BandStop);
            // Sorting orders the shapes by enum value, and that order is what the shape control
            // and its cycle switch receive.
            list.Sort();
            CreateShapeFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, list, colorEnabled);

            // Slopes are pooled across low and high pass. With {LowPass18, HighPass24}, the slope
            // control offers both 18 and 24 dB whichever shape is selected.
            List<DynamicsFilterSlope> list2 = new List<DynamicsFilterSlope>();
            if (reasonInstance.Contains(DynamicsFilterType.LowPass12) || reasonInstance.Contains(DynamicsFilterType.HighPass12))
                list2.Add(DynamicsFilterSlope.TwelveDb);
            if (reasonInstance.Contains(DynamicsFilterType.LowPass18) || reasonInstance.Contains(DynamicsFilterType.HighPass18))
                list2.Add(DynamicsFilterSlope.EighteenDb);
            if (reasonInstance.Contains(DynamicsFilterType.LowPass24) || reasonInstance.Contains(DynamicsFilterType.HighPass24))
                list2.Add(DynamicsFilterSlope.TwentyFourDb);
            list2.Sort();
            CreateSlopeFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, list2);
            // Runs last because it needs shapeFunction and slopeFunction. It seeds currentShape,
            // currentSlope and the displays from the base's initial value.
            UpdateShapeAndSlope();
        }

        /// <summary>
        /// Gives subclasses read access to the parent block.
        /// </summary>
        protected AssistantStream DisconnectDockingPane
        {
            get
            {
                return parentBlock;
            }
        }

        /// <summary>
        /// Returns the cached args for a type. The first request creates them with
        /// GetEnumValueEventArgs; later requests for the same type get the same object.
        /// </summary>
        private static EnumValueEventArgs<DynamicsFilterType> GetValueArgs(DynamicsFilterType nameToken)
        {
            EnumValueEventArgs<DynamicsFilterType> value;
            if (!valueArgsCache.TryGetValue(nameToken, out value))
            {
                value = EnumValueEventArgs<DynamicsFilterType>.GetEnumValueEventArgs(nameToken);
                valueArgsCache.Add(nameToken, value);
            }
            return value;
        }

        /// <summary>
        /// colorEnabled is the same block the constructor stored in parentBlock. The shape control
        /// is named nameToken plus ".Shape" and is registered with that block.
        /// </summary>
        private void CreateShapeFunction(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, List<DynamicsFilterShape> activeNames, AssistantStream colorEnabled)
        {
            ControlSet controlSet = new ControlSet(nameToken + ".Shape", reasonCount, syncObjectLength, activeKeywords, shapeLegends, this, activeNames.ToArray());
            shapeFunction = controlSet;
            colorEnabled.StoreAssignerFunction(controlSet);
            // The cycle switch covers every offered shape. Neither it nor the per-shape switches
            // are kept in a field of this class.
            new EnumToSwitch<DynamicsFilterShape>(controlSet.Id, controlSet.Id.Name + ".Cycle", shapeLegends, activeNames);
            foreach (DynamicsFilterShape dynamicsFilterShape in activeNames)
            {
                string[] array;
                switch (dynamicsFilterShape)
                {
                    case DynamicsFilterShape.LowPass:
                        array = lowPassLegends;
                        break;
                    case DynamicsFilterShape.HighPass:
                        array = highPassLegends;
                        break;
                    case DynamicsFilterShape.BandPass:
                        array = bandPassLegends;
                        break;
                    case DynamicsFilterShape.BandStop:
                        array = bandStopLegends;
                        break;
                    // A shape with no legend entry gets null labels.
                    default:
                        array = null;
                        break;
                }
                string[] labels = array;
                // Per-shape switch name; for nameToken "F" and LowPass this gives
                // "F.Shape.LowPass".
                new EnumToSwitch<DynamicsFilterShape>(controlSet.Id, nameToken + ".Shape" + "." + dynamicsFilterShape.ToString(), labels, dynamicsFilterShape);
            }
        }

        /// <summary>
        /// Mirrors CreateShapeFunction for slopes, registering through parentBlock directly.
        /// </summary>
        private void CreateSlopeFunction(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, List<DynamicsFilterSlope> activeNames)
        {
            BuilderType builderType = new BuilderType(nameToken + ".Slope", reasonCount, syncObjectLength, activeKeywords, slopeLegends, this, activeNames.ToArray());
            slopeFunction = builderType;
            parentBlock.StoreAssignerFunction(builderType);
            new EnumToSwitch<DynamicsFilterSlope>(builderType.Id, builderType.Id.Name + ".Cycle", slopeLegends, activeNames);
            foreach (DynamicsFilterSlope dynamicsFilterSlope in activeNames)
            {
                string[] array;
                switch (dynamicsFilterSlope)
                {
                    case DynamicsFilterSlope.TwelveDb:
                        array = slope12Legends;
                        break;
                    case DynamicsFilterSlope.EighteenDb:
                        array = slope18Legends;
                        break;
                    case DynamicsFilterSlope.TwentyFourDb:
                        array = slope24Legends;
                        break;
                    default:
                        array = null;
                        break;
                }
                string[] labels = array;
                // For nameToken "F" and TwelveDb the name is "F.Slope.TwelveDb".
                new EnumToSwitch<DynamicsFilterSlope>(builderType.Id, nameToken + ".Slope" + "." + dynamicsFilterSlope.ToString(), labels, dynamicsFilterSlope);
            }
        }

        /// <summary>
        /// Gives both sub-controls the same base LED colour.
        /// </summary>
        public void UncheckEmulator(LedColourType nameToken)
        {
            ((AssignerFunction)shapeFunction).SetBaseColour(nameToken);
            ((AssignerFunction)slopeFunction).SetBaseColour(nameToken);
        }

        /// <summary>
        /// Combines a new slope with currentShape. Only LowPass and HighPass produce a value; with
        /// BandPass or BandStop current, a slope input changes nothing. For example, HighPass
        /// current plus EighteenDb sets HighPass18.
        /// </summary>
        public void FormatAspect(DynamicsFilterSlope nameToken)
        {
            if (currentShape == DynamicsFilterShape.LowPass)
            {
                ContextSerializer contextSerializer = this;
                DynamicsFilterType filterType;
                switch (nameToken)
                {
                    case DynamicsFilterSlope.TwelveDb:
                        filterType = DynamicsFilterType.LowPass12;
                        break;
                    case DynamicsFilterSlope.EighteenDb:
                        filterType = DynamicsFilterType.LowPass18;
                        break;
                    // Any slope other than 12 or 18 dB maps to the 24 dB type.
                    default:
                        filterType = DynamicsFilterType.LowPass24;
                        break;
                }
                contextSerializer.SetValue(GetValueArgs(filterType), false);
                return;
            }
            if (currentShape == DynamicsFilterShape.HighPass)
            {
                ContextSerializer contextSerializer2 = this;
                DynamicsFilterType filterType2;
                switch (nameToken)
                {
                    case DynamicsFilterSlope.TwelveDb:
                        filterType2 = DynamicsFilterType.HighPass12;
                        break;
                    case DynamicsFilterSlope.EighteenDb:
                        filterType2 = DynamicsFilterType.HighPass18;
                        break;
                    default:
                        filterType2 = DynamicsFilterType.HighPass24;
                        break;
                }
                contextSerializer2.SetValue(GetValueArgs(filterType2), false);
                return;
            }
        }

        /// <summary>
        /// Combines a new shape with currentSlope. Switching from HighPass18 to LowPass sets
        /// LowPass18. Because band types leave currentSlope untouched, a slope chosen before
        /// BandPass is reused when a pass shape is chosen again.
        /// </summary>
        public void NavigateVector(DynamicsFilterShape nameToken)
        {
            switch (nameToken)
            {
                case DynamicsFilterShape.LowPass:
                    // Slopes other than 12 and 18 dB fall to the 24 dB variant.
                    SetValue(GetValueArgs(currentSlope == DynamicsFilterSlope.TwelveDb ? DynamicsFilterType.LowPass12 : ((currentSlope == DynamicsFilterSlope.EighteenDb) ? DynamicsFilterType.LowPass18 : DynamicsFilterType.LowPass24)), false);
                    break;
                case DynamicsFilterShape.HighPass:
                    SetValue(GetValueArgs(currentSlope == DynamicsFilterSlope.TwelveDb ? DynamicsFilterType.HighPass12 : ((currentSlope == DynamicsFilterSlope.EighteenDb) ? DynamicsFilterType.HighPass18 : DynamicsFilterType.HighPass24)), false);
                    break;
                case DynamicsFilterShape.BandPass:
                    SetValue(GetValueArgs(DynamicsFilterType.BandPass), false);
                    break;
                case DynamicsFilterShape.BandStop:
                    SetValue(GetValueArgs(DynamicsFilterType.BandStop), false);
                    break;
            }
        }

        /// <summary>
        /// Maps each of the eight filter types to a shape and, for the six low and high pass types,
        /// a slope. A value outside these cases leaves both fields as they were.
        /// </summary>
        private void UpdateShapeAndSlope()
        {
            switch (base.CurrentEnumValue.EnumValue)
            {
                case DynamicsFilterType.LowPass12:
                    currentShape = DynamicsFilterShape.LowPass;
                    currentSlope = DynamicsFilterSlope.TwelveDb;
                    break;
                case DynamicsFilterType.LowPass18:
                    currentShape = DynamicsFilterShape.LowPass;
                    currentSlope = DynamicsFilterSlope.EighteenDb;
                    break;
                case DynamicsFilterType.LowPass24:
                    currentShape = DynamicsFilterShape.LowPass;
                    currentSlope = DynamicsFilterSlope.TwentyFourDb;
                    break;
                case DynamicsFilterType.HighPass12:
                    currentShape = DynamicsFilterShape.HighPass;
                    currentSlope = DynamicsFilterSlope.TwelveDb;
                    break;
                case DynamicsFilterType.HighPass18:
                    currentShape = DynamicsFilterShape.HighPass;
                    currentSlope = DynamicsFilterSlope.EighteenDb;
                    break;
                case DynamicsFilterType.HighPass24:
                    currentShape = DynamicsFilterShape.HighPass;
                    currentSlope = DynamicsFilterSlope.TwentyFourDb;
                    break;
                case DynamicsFilterType.BandPass:
                    currentShape = DynamicsFilterShape.BandPass;
                    break;
                case DynamicsFilterType.BandStop:
                    currentShape = DynamicsFilterShape.BandStop;
                    break;
            }
            // For band shapes, the slope display still shows the remembered slope; the validity
            // flag below marks it as not applying.
            shapeFunction.SendEnumValueToDisplays(currentShape);
            bool flag = (currentShape == DynamicsFilterShape.BandPass || currentShape == DynamicsFilterShape.BandStop);
            slopeFunction.SendEnumValueToDisplays(currentSlope);
            ((AssignerFunction)slopeFunction).SetInputValidity(flag ? InputValidity.InputInvalid : InputValidity.InputValid);
        }

        /// <summary>
        /// Keeps currentShape, currentSlope and both displays in step with the value whenever the
        /// base calls this hook.
        /// </summary>
        protected override void UpdateHardware()
        {
            UpdateShapeAndSlope();
        }
    }
}
