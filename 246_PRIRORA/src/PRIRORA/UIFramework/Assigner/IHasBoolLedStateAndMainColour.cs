/*
 * Adds a settable LED state, a read-only main colour and an output validity to a buildable control
 * that raises property changes.
 */
using PRIRORA.NetworkTypes;
using System.ComponentModel;

namespace PRIRORA.UIFramework.Assigner
{
    public interface IHasBoolLedStateAndMainColour : IBuildsAssignerControl, INotifyPropertyChanged
    {
        bool BoolLedState { get; set; }

        LedColourType MainColour { get; }

        OutputValidity OutputValid { get; }
    }
}
