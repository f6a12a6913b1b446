/*
 * Precomputes, from a list of scale labels, where the step between neighbouring labels changes and
 * the relative size of each step. This splits the scale into runs of evenly spaced labels. The
 * constructor builds both arrays once from the same label array, keeps that array as given and
 * traces all three at verbose level.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.MeterSlotsLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    /****************************************************************************
    *
    *  MeterScaleData
    *  
    *  For storing scale information such as static label values or a 
    *  procedurally-generated array of labels. The 'labels' are taken to
    *  represent the voltage values at the control positions which map linearly
    *  to 0 to 1.
    *  
    ***************************************************************************/

    public class MeterScaleData
    {
        static readonly SeverityTraceSource _Severity = new SeverityTraceSource("MeterTableScale", SourceLevels.Information);
        private readonly double[] _scaleLabels;
        private readonly double[] _scaleChangePoints;
        private readonly double[] _deltaScales;

        public MeterScaleData(double[] scaleLabels)
        {
            _scaleLabels = scaleLabels;
            _scaleChangePoints = CalculateScaleChanges(scaleLabels);
            _deltaScales = CalculateDeltaScales(scaleLabels);

            _Severity.TraceEvent(TraceEventType.Verbose, "labels: {0}", scaleLabels.AsString());
            _Severity.TraceEvent(TraceEventType.Verbose, "scale change points: {0}", ScaleChangePoints.AsString());
            _Severity.TraceEvent(TraceEventType.Verbose, "delta scales: {0}\n", DeltaScales.AsString());
        }

        public double[] ScaleLabels
        {
            get { return _scaleLabels; }
        }

        public double[] ScaleChangePoints
        {
            get { return _scaleChangePoints; }
        }

        public double[] DeltaScales
        {
            get { return _deltaScales; }
        }

        /// <summary>
        /// Needs at least two labels, since it reads indexes 0 and 1. It records the first label,
        /// then each label where the step to the next label differs exactly from the step before
        /// it. For example, labels {0,1,2,4,6} give steps 1,1,2,2 and change points {0,2}; the last
        /// label is never added.
        /// </summary>
        private double[] CalculateScaleChanges(double[] scaleLabels)
        {
            var returnValue = new List<double> {scaleLabels[0]}; 
            double value = scaleLabels[1] - scaleLabels[0];

            for (int i = 2; i < scaleLabels.Length; i++)
            {
                double x = scaleLabels[i] - scaleLabels[i - 1];

                if (x != value)
                {
                    returnValue.Add(scaleLabels[i - 1]);
                    value = x;
                }
            }

            return returnValue.ToArray();
        }

        /// <summary>
        /// Collects each step that differs from the previous step, then divides all of them by the
        /// largest. The -1 starting value makes the first step count as new. For example, labels
        /// {0,1,2,4,6} give steps {1,2}, which scale to {0.5,1} and pair run by run with change
        /// points {0,2}.
        /// </summary>
        private double[] CalculateDeltaScales(double[] scaleLabels)
        {
            var deltaScales = new List<double>();
            double currentValue = -1D;
            double maxDelta = 0D;

            for (int i = 1; i < scaleLabels.Length; i++)
            {
                double x = scaleLabels[i] - scaleLabels[i - 1];

                if (x != currentValue)
                {
                    deltaScales.Add(x);
                    currentValue = x;

                    if (x > maxDelta)
                    {
                        maxDelta = x;
                    }
                }
            }

            return deltaScales.Select(x => x/maxDelta).ToArray();
        }
    }
}
