/*
 * Builds the Dante input and output channel objects for a slot, choosing one of three builders for
 * each input. Callers set LineOnlyInputsHaveGain and InputsWithMic before BuildInputChannels runs.
 * InputCount and OutputCount are not declared here, so they come from the base
 * AudioDeviceIOBuilder.
 */
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice;
using System.Collections.Generic;
using System.Linq;
using System;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class ConnectionStackDatabaseEditor : AudioDeviceIOBuilder<DanteDeviceIO, MethodServiceDatabaseEditor>
    {
        /// <summary>
        /// Defaults to false, so inputs that are not mic inputs use the last builder unless a
        /// caller sets it.
        /// </summary>
        private bool lineOnlyInputsHaveGain;
        /// <summary>
        /// Null means no input is treated as a mic input; the null check below keeps Array.Exists
        /// from being given null.
        /// </summary>
        private ushort[] inputsWithMic;

        public ConnectionStackDatabaseEditor()
        {
        }

        public bool LineOnlyInputsHaveGain
        {
            set { lineOnlyInputsHaveGain = value; }
            get { return lineOnlyInputsHaveGain; }
        }

        public ushort[] InputsWithMic
        {
            set { inputsWithMic = value; }
            get { return inputsWithMic; }
        }

        protected override IEnumerable<DanteDeviceIO> BuildInputChannels(Slot slot)
        {
            // Numbers run from 1 to InputCount inclusive. ToList makes the builders run now rather
            // than again on each enumeration.
            return Enumerable.Range(1, InputCount)
                .SelectMany(BuildOne)
                .ToList();

            IEnumerable<DanteDeviceIO> BuildOne(int number)
            {
                // Mic membership wins over the line-gain flag. With InputsWithMic {1, 2} and
                // LineOnlyInputsHaveGain true, inputs 1 and 2 go to PathResolverDatabaseEditor and
                // inputs 3 onward go to DiskLayoutDatabaseEditor.
                if (InputsWithMic != null &&
                    Array.Exists(InputsWithMic, n => n == number))
                {
                    return PathResolverDatabaseEditor.NavigateFunctionAndExtractControl(slot, 1, (ushort)number);
                }
                
                if (LineOnlyInputsHaveGain)
                {
                    return DiskLayoutDatabaseEditor.NavigateFunctionAndExtractControl(slot, 1, (ushort)number);
                }
                
                // Inputs that are neither listed as mic nor covered by the line-gain flag fall
                // through to this builder.
                return SymbolScopeDatabaseEditor.NavigateFunctionAndExtractControl(slot, 1, (ushort)number);
            }
        }

        protected override IEnumerable<MethodServiceDatabaseEditor> BuildOutputChannels(Slot slot)
        {
            // Outputs need no per-channel choice, so the whole count goes to one builder call.
            return MethodServiceDatabaseEditor.NavigateFunctionAndExtractControl(slot, OutputCount);
        }
    }
}
