/*
 * Builds the full set of general-purpose inputs and outputs from counts given at construction.
 * CreateGpios fills read-only collections numbered from 1, with labels taken from an optional
 * callback. The constructor then registers every element as a child. A single flag chooses whether
 * outputs are created with or without ownership.
 */
namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    /// <summary>
    ///  Defines the <see cref="GpioRangeViewModel" />
    /// </summary>
    public class GpioRangeViewModel : ContainerViewModel, IGpioRangeVm
    {
        private ReadOnlyObservableCollection<IGpiVm> gpis;

        private ReadOnlyObservableCollection<IGpoVm> gpos;

        /// <summary>
        /// The labeller receives the 1-based number and true for an input or false for an output.
        /// If it is null, every label is null.
        /// </summary>
        public GpioRangeViewModel(ushort gpioInputCount, ushort gpioOutputCount, bool gpioOutputsHaveOwnership, Func<int, bool, string> gpioLabeller)
        {
            // This must run first, because Gpis and Gpos stay null until it assigns them and the
            // AddChildren calls below read them.
            this.CreateGpios(gpioInputCount, gpioOutputCount, gpioOutputsHaveOwnership, gpioLabeller);
            // Cast succeeds because CreateGpios puts only GpioInputViewModel instances into Gpis.
            this.AddChildren(Gpis.Cast<GpioInputViewModel>());
            // This must be the same flag passed to CreateGpios. If the element type chosen there
            // differed from the one cast to here, Cast would throw InvalidCastException.
            if (gpioOutputsHaveOwnership)
            {
                AddChildren(Gpos.Cast<GpioOutputViewModel>());
            }
            else
            {
                AddChildren(Gpos.Cast<GpioOutputWithoutOwnershipViewModel>());
            }
        }

        [AssignableComponent("Inputs")]
        public ReadOnlyObservableCollection<IGpiVm> Gpis
        {
            get => gpis;
            private set => gpis = value;
        }

        [AssignableComponent("Outputs")]
        public ReadOnlyObservableCollection<IGpoVm> Gpos
        {
            get => gpos;
            private set => gpos = value;
        }

        /// <summary>
        /// The collections are set once here, and the private setters keep them fixed afterwards.
        /// </summary>
        private void CreateGpios(ushort inputCount, ushort outputCount, bool outputsHaveOwnership, Func<int, bool, string> labeller)
        {
            // For example, an inputCount of 3 creates inputs numbered 1, 2 and 3, with the
            // labeller called as (1, true), (2, true) and (3, true). A count of 0 gives an empty
            // collection. ToArray builds every item once, before the collection is wrapped.
            Gpis = new ReadOnlyObservableCollection<IGpiVm>(
                new ObservableCollection<IGpiVm>(
                    Enumerable.Range(1, inputCount).Select(
                        number => new GpioInputViewModel(labeller?.Invoke(number, true)) { GpiNumber = number }).ToArray()));

            // With ownership, each output also gets its own ownership child. Without it, the
            // outputs get only a state switch.
            if (outputsHaveOwnership)
            {
                Gpos = new ReadOnlyObservableCollection<IGpoVm>(new ObservableCollection<IGpoVm>(
                    Enumerable.Range(1, outputCount).Select(
                        number => new GpioOutputViewModel(labeller?.Invoke(number, false)) { GpoNumber = number }).ToArray()));
            }
            else
            {
                Gpos = new ReadOnlyObservableCollection<IGpoVm>(new ObservableCollection<IGpoVm>(
                   Enumerable.Range(1, outputCount).Select(
                       number => new GpioOutputWithoutOwnershipViewModel(labeller?.Invoke(number, false)) { GpoNumber = number }).ToArray()));
            }
        }
    }
}
