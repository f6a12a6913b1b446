/*
 * Declares a graph calculator contract that returns plot value arrays, either combined or for one
 * function, as dB or phase, and raises GraphChanged on updates, plus two plot-type enums.
 */
using System;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Interface implemented by graph calc classes.
    /// </summary>
    public interface IMultiEQGraphCalc
    {
        int NumFunctions { get; }

        event EventHandler<GraphUpdateEventArgs> GraphChanged;
        double[] GetPlotValueArray(bool onlyInCircuit, EQGraphPlotType plotType);
        double[] GetSinglePlotValueArray(int functionNum, out bool inCircuit, EQGraphPlotType plotType);
        int NumPoints { get; }
        double GetPoint(double frequency);
    }

    public enum EQGraphPlotType
    {
        db,
        phase
    }

    public enum DynTimePlotType
    {
        StartOpen,
        StartClosed
    }
}
