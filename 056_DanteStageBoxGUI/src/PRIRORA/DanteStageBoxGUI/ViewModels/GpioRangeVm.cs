/*
 * Builds the fixed set of general-purpose inputs and outputs, exposing them as read-only
 * collections and registering each item as a child.
 */
namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    #region

    using System.Collections.ObjectModel;
    using System.Linq;

    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    #endregion

    public class GpioRangeVm : ContainerViewModel, IGpioRangeVm
    {
        /// <summary>
        /// Four inputs and four outputs are created, numbered 1 to 4.
        /// </summary>
        public const int GpioCount = 4;

        public GpioRangeVm()
        {
            // Must run before the AddChildren calls, because Gpis and Gpos stay null until it sets
            // them.
            this.InitialiseGpis();
            // Cast succeeds because InitialiseGpis fills the collections only with GpiVm and GpoVm
            // objects; anything else would throw InvalidCastException here.
            this.AddChildren(this.Gpis.Cast<GpiVm>());
            this.AddChildren(this.Gpos.Cast<GpoVm>());
        }

        [AssignableComponent("Inputs")]
        public ReadOnlyObservableCollection<IGpiVm> Gpis { get; private set; }

        [AssignableComponent("Outputs")]
        public ReadOnlyObservableCollection<IGpoVm> Gpos { get; private set; }

        private void InitialiseGpis()
        {
            // Enumerable.Range(1, GpioCount) yields 1, 2, 3, 4, so the first input is GpiNumber 1.
            this.Gpis = new ReadOnlyObservableCollection<IGpiVm>(
                new ObservableCollection<IGpiVm>(
                    Enumerable.Range(1, GpioCount)
                        .Select(n => new GpiVm { GpiNumber = n })
                        .ToArray()));

            this.Gpos = new ReadOnlyObservableCollection<IGpoVm>(
                new ObservableCollection<IGpoVm>(
                    Enumerable.Range(1, GpioCount)
                        .Select(n => new GpoVm { GpoNumber = n })
                        .ToArray()));
        }
    }
}
