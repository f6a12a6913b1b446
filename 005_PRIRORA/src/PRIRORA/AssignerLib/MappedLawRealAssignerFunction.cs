/*
 * Real-valued assigner function driven by a piecewise mapping from control reference points to
 * function values. The mapped constructor derives the range from the first and last mapped values.
 * When a first or last section is flagged constant, it also uses the neighbouring inner value. The
 * plain constructor takes an explicit range and leaves the mapping empty. Each collation copies
 * the mapping and both flags into a MappedLawRealPrepareEventArgs before the base runs.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
	public abstract class MappedLawRealAssignerFunction : RealAssignerFunction {
		/// <summary>
		/// Null when built through the range constructor; otherwise the caller's list reference is
		/// stored.
		/// </summary>
		private readonly IReadOnlyList<Double> mappedControlRefPoints;
		private readonly IReadOnlyList<Double> mappedFunctionValues;
		private readonly bool firstSectionConstantValue;
		private readonly bool lastSectionConstantValue;
		/// <summary>
		/// Example: values [0, 10, 50, 100] give min 0 and max 100. A constant first section passes
		/// 10 and a constant last section passes 50, otherwise NaN, in the places where the range
		/// constructor passes minScaledValue and maxScaledValue. Values need at least one entry,
		/// and at least two when either flag is set.
		/// </summary>
		protected MappedLawRealAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, double initialValue, IReadOnlyList<double> mappedControlRefPoints, IReadOnlyList<double> mappedFunctionValues, bool firstSectionConstantValue = false, bool lastSectionConstantValue = false, double accelerateBelow = Double.NaN, double accelerateAbove = Double.NaN, InputValidity inputValid = InputValidity.InputValid, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LedColourType baseColour = LedColourType.Green, bool inverted = false, double travelMultiplier = 1, ScaleType scaleType = ScaleType.Linear)
			: base(name, regularity, regular, index, displayAs, initialValue, mappedFunctionValues[0], mappedFunctionValues[(mappedFunctionValues.Count - 1)], accelerateBelow, accelerateAbove, firstSectionConstantValue ? mappedFunctionValues[1] : Double.NaN, lastSectionConstantValue ? mappedFunctionValues[(mappedFunctionValues.Count - 2)] : Double.NaN, inputValid, displayUnits, baseColour, inverted, travelMultiplier, scaleType) {
			this.mappedControlRefPoints = mappedControlRefPoints;
			this.mappedFunctionValues = mappedFunctionValues;
			this.firstSectionConstantValue = firstSectionConstantValue;
			this.lastSectionConstantValue = lastSectionConstantValue;
		}
		/// <summary>
		/// Leaves the mapping null and both flags false, so collated prepare data carries no
		/// mapping.
		/// </summary>
		protected MappedLawRealAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, double initialValue, double minValue, double maxValue, double accelerateBelow = Double.NaN, double accelerateAbove = Double.NaN, double minScaledValue = Double.NaN, double maxScaledValue = Double.NaN, InputValidity inputValid = InputValidity.InputValid, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LedColourType baseColour = LedColourType.Green, bool inverted = false, double travelMultiplier = 1, ScaleType scaleType = ScaleType.Linear, double skew = 1.0)
			: base(name, regularity, regular, index, displayAs, initialValue, minValue, maxValue, accelerateBelow, accelerateAbove, minScaledValue, maxScaledValue, inputValid, displayUnits, baseColour, inverted, travelMultiplier, scaleType, skew) {
			this.mappedControlRefPoints = null;
			this.mappedFunctionValues = null;
			this.firstSectionConstantValue = false;
			this.lastSectionConstantValue = false;
		}
		protected override void CollatePrepareData() {
			if (PrepareData == null) {
				// Created only if absent, so later collations refresh the same prepare object.
				PrepareData = new MappedLawRealPrepareEventArgs();
			}
			var mappedLawRealPrepareEventArgs = PrepareData as MappedLawRealPrepareEventArgs;
			mappedLawRealPrepareEventArgs.MappedControlRefPoints = mappedControlRefPoints;
			mappedLawRealPrepareEventArgs.MappedFunctionValues = mappedFunctionValues;
			mappedLawRealPrepareEventArgs.FirstSectionConstantValue = firstSectionConstantValue;
			mappedLawRealPrepareEventArgs.LastSectionConstantValue = lastSectionConstantValue;
			// Base collation runs last, after the mapped fields are filled.
			base.CollatePrepareData();
		}
	}
}
