/*
 * Defines a gauge-style function with mandatory input and output that passes each generic input
 * value on to subscribers of generatorToken as a TNumeric.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    internal class FileType<TNumeric> : AssignerFunction
    {
        #region Public Constructors

        public FileType(string uniqueId, int minimumFanOut, AssignerRegularity faceRegular, int timersMax)
            : base(uniqueId, faceRegular, minimumFanOut, timersMax, DisplayAs.Gauge, null, InputValidity.Mandatory, OutputValidity.Mandatory, DisplayUnits.Volts, LedColourType.Default, true)
        {
        }

        #endregion

        #region Events

        public event Action<TNumeric> generatorToken;

        #endregion

        #region Protected Methods

        protected override internal void Input(ValueEventArgs e)
        {
            // Inputs that are not GenericValueEventArgs are ignored.
            GenericValueEventArgs genericArgs = e as GenericValueEventArgs;
            if (genericArgs != null)
            {
                // The cast through object throws InvalidCastException when the runtime type of
                // Value is not TNumeric; with no subscribers nothing is raised.
                generatorToken?.Invoke((TNumeric)(object)genericArgs.Value);
            }
        }

        #endregion
    }
}
