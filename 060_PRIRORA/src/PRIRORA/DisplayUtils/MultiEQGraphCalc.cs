/*
 * Combines several EQGraphCalc instances that share one frequency grid into a single plot. Each
 * function number owns one instance and its stage parameters. Update and SetFunctionValid raise
 * GraphChanged with that number once the work is done, outside the lock. GetPlotValueArray adds
 * the outputs point by point, skipping invalid functions and, on request, those not in circuit;
 * adding dB equals multiplying gains. Every instance has wrapping off, so phases add unwrapped and
 * only the total gets wrapped.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    public class MultiEQGraphCalc : IMultiEQGraphCalc
    {
        private readonly object lockObject = new object(); //single-thread the update function

        private readonly int numFunctions;
        private readonly EQGraphCalc[] eqGraphCalc;
        private readonly bool[] functionValid;

        public MultiEQGraphCalc(double minFreq, double maxFreq, int numPoints, int numFunctions, bool plotGain = true,
            bool plotPhase = false, double maxPlottedPhaseDegrees = 180.0)
        {
            this.numFunctions = numFunctions;
            eqGraphCalc = new EQGraphCalc[this.numFunctions];
            for (var j = 0; j < this.numFunctions; j++)
            {
                eqGraphCalc[j] = new EQGraphCalc(minFreq, maxFreq, numPoints, plotGain, plotPhase, maxPlottedPhaseDegrees, wrapPhase: false);
            }

            functionValid = Enumerable.Repeat(true, this.numFunctions).ToArray();
        }

        #region IMultiEQGraphCalc Members

        /// <summary>
        /// Grid properties come from the first instance, since every instance gets the same grid
        /// arguments; this needs at least one function.
        /// </summary>
        public double MinFreq => eqGraphCalc[0].MinFreq;
        public double MaxFreq => eqGraphCalc[0].MaxFreq;
        public int NumPoints => eqGraphCalc[0].NumPoints;
        public double MaxPlottedPhaseDegrees => eqGraphCalc[0].MaxPlottedPhaseDegrees;
        public int NumFunctions => numFunctions;

        public void Update(int functionNum, EQGraphValueEventArgs graphValueEventArgs)
        {
            lock (lockObject)
            {
                eqGraphCalc[functionNum].Update(graphValueEventArgs);
            }

            FireGraphChanged(new GraphUpdateEventArgs(functionNum));
        }

        public void SetFunctionValid(int functionNum, bool functionValid)
        {
            this.functionValid[functionNum] = functionValid;
            FireGraphChanged(new GraphUpdateEventArgs(functionNum));
        }

        public double[] GetPlotValueArray(bool onlyInCircuit, EQGraphPlotType plotType = EQGraphPlotType.db)
        {
            // Starts at zeros, so with no function included the result is a flat 0 dB or 0
            // degrees.
            var result = new double[NumPoints];

            lock (lockObject)
            {
                for (var j = 0; j < NumFunctions; j++)
                {
                    if (functionValid[j])
                    {
                        var gInC = eqGraphCalc[j].GraphInCircuit();
                        if (onlyInCircuit ? gInC : true)
                        {
                            var functionPlotValue = eqGraphCalc[j].GetPlotValueArray(plotType);
                            for (var k = 0; k < NumPoints; k++)
                            {
                                result[k] += functionPlotValue[k];
                            }
                        }
                    }
                }
            }

            if (plotType == EQGraphPlotType.phase)
            {
                // Wrapping runs on the local sum after the lock is released.
                EQGraphCalc.DetachAction(result, MaxPlottedPhaseDegrees);
            }

            return result;
        }

        public double[] GetSinglePlotValueArray(int functionNum, out bool inCircuit, EQGraphPlotType plotType = EQGraphPlotType.db)
        {
            double[] result;
            lock (lockObject)
            {
                inCircuit = eqGraphCalc[functionNum].GraphInCircuit();
                result = eqGraphCalc[functionNum].GetPlotValueArray(plotType);
            }

            if (plotType == EQGraphPlotType.phase)
            {
                // Works on the copy that GetPlotValueArray returns, so the instance's stored
                // phases stay unwrapped.
                EQGraphCalc.DetachAction(result, MaxPlottedPhaseDegrees);
            }

            return result;
        }

        public double GetPoint(double frequency)
        {
            // The first instance's grid is valid for every function, since all share it.
            return eqGraphCalc[0].GetPoint(frequency);
        }

        public double GetOctaveWidth()
        {
            return eqGraphCalc[0].GetOctaveWidth();
        }

        private event EventHandler<GraphUpdateEventArgs> graphUpdateEventHandler;

        public event EventHandler<GraphUpdateEventArgs> GraphChanged
        {
            add { graphUpdateEventHandler += value; }
            remove { graphUpdateEventHandler -= value; }
        }

        #endregion

        private void FireGraphChanged(GraphUpdateEventArgs e)
        {
            graphUpdateEventHandler?.Invoke(this, e);
        }
    }
}
