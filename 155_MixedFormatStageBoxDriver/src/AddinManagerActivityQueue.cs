/*
 * Builds the Dante device I/O channels for a slot. Inputs 1 to InputCount each go to one of three
 * factories, and outputs come from BuilderActivityQueue. The factory for each input depends on
 * InputsWithMic and LineOnlyInputsHaveGain. BuildInput reads both settings on every call, so they
 * must be set before BuildInputChannels runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed class AddinManagerActivityQueue : AudioDeviceIOBuilder<DanteDeviceIO, BuilderActivityQueue>
    {
        private bool _lineOnlyInputsHaveGain;
        private ushort[] _inputsWithMic;

        public AddinManagerActivityQueue()
        {
         
        }

        public bool LineOnlyInputsHaveGain

        {
            get { return _lineOnlyInputsHaveGain; }
            set { _lineOnlyInputsHaveGain = value; }
        }

        public ushort[] InputsWithMic
        {
            get { return _inputsWithMic; }
            set { _inputsWithMic = value; }
        }
        protected override IEnumerable<DanteDeviceIO> BuildInputChannels(Slot slot)
        {
            // Input numbers are 1-based, so an InputCount of 4 yields 1, 2, 3 and 4. ToList runs
            // every factory at once, so later changes to the settings do not alter the returned
            // list.
            return Enumerable.Range(1, InputCount).SelectMany(input => BuildInput(slot, input)).ToList();
        }

        private IEnumerable<DanteDeviceIO> BuildInput(Slot slot, int input)
        {
            // A number listed in InputsWithMic takes priority over LineOnlyInputsHaveGain. A null
            // array means no input is a mic input.
            if (InputsWithMic != null && Array.Exists(InputsWithMic, number => number == input))
            {
                return SolutionFactoryActivityQueue.OpenQueueAndFindStore(slot, 1, (ushort)input);
            }
            if (LineOnlyInputsHaveGain)
            {
                return PluginScopeActivityQueue.OpenQueueAndFindStore(slot, 1, (ushort)input);
            }
            return DriveEditorActivityQueue.OpenQueueAndFindStore(slot, 1, (ushort)input);
        }

        protected override IEnumerable<BuilderActivityQueue> BuildOutputChannels(Slot slot)
        {
            return BuilderActivityQueue.OpenQueueAndFindStore(slot, OutputCount);
        }
    
    }
}
