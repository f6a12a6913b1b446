/*
 * Assigner for a layer and bank selection: it displays the value as a layer bank selection and
 * turns each linked raw input into a new LayerBankEventArgs that carries the same LayerId and
 * BankIndex. Input of any other type is logged and rejected with an exception.
 */
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Settings
{
    public class LayerBankGenericAssignerFunction : GenericAssignerFunction
    {
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("LayerBankGenericAssignerFunction");

        public LayerBankGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            string[] legends, LayerBankGenericFunction genFunc)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsLayerBankSelection, legends, genFunc, DisplayUnits.DisplayUnitsUnknown)
        {
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
            ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            // Inputs are never ignored here; ignoreAction is only ever set to false.
            ignoreAction = false;
            var layerBank = linkedRawInputVal as LayerBankEventArgs;
            // Any argument that is not a LayerBankEventArgs stops here, so no other value type
            // reaches the setting through this assigner.
            if (layerBank == null)
            {
                string message = string.Format("linkedRawInputVal is not a LayerBankEventArgs, it is {0}",
                    linkedRawInputVal.GetType());
                Log.TraceEvent(TraceEventType.Error, 0, message);
                throw new ArgumentOutOfRangeException(message);
            }

            // The result is a fresh instance built from the input's two fields, not the input
            // object itself.
            return new LayerBankEventArgs(layerBank.LayerId, layerBank.BankIndex);
        }
    }
}
