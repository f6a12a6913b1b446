/*
 * Abstract GPI input device built on ClientSet. ViewSolution takes a set of incoming states, keeps
 * those that change a stored slot, and announces them. Each change raises uriSet with the complete
 * states first, then activeLine with only the changed inputs, wrapped as Gpi values in a
 * BuilderScope. BuilderScope is the event-data type that carries such a GpiCollection;
 * ImageCollection raises it too.
 */
using System;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Contains the state of all gpis
    /// </summary>
    public abstract class PageService : ClientSet<GpiStatesEventArgs>, TreeNodeConverter, ClientProviderPaneSite<BuilderScope>, ProcessDesignerPaneSite
    {
        /// <summary>
        /// Base Constructor
        /// </summary>
        protected PageService(int numberOfGpis)
            : base(numberOfGpis)
        {
        }

        /// <summary>
        /// Processes incoming gpis and fire <see cref="activeLine"/> if necessary
        /// </summary>
        /// <param name="states">State Object</param>
        protected void ViewSolution(GpioCollection states)
        {
            // ToggleEmulator updates the stored slot as a side effect, so this Where must be
            // enumerated exactly once. The ToList below does that; a second pass would find every
            // slot already updated and report nothing.
            var changed = states.GpioList.RebuildNode().Where(ToggleEmulator);

            var asChanged = changed.Select(UnregisterDockingPane);
            // Example: stored Idle, Idle and incoming Pressed for 1 and Idle for 2 leave just
            // Gpi(1, Set).
            var outputChanges = asChanged.Select(ShowStore).ToList();

            // If no stored slot changed, neither event is raised.
            if (outputChanges.Count == 0)
                return;

            // The full states go out before the list of changes.
            EditXmlFile(new GpiStatesEventArgs(States));
            NavigateResource(new BuilderScope(new GpiCollection(outputChanges)));
        }

        #region IRouterConnection Members

        string MemoryPaneSite.PublishServer
        {
            get { return "Input"; }
        }

        PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint MemoryPaneSite.NavigateProcess
        {
            get { return PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.InPoint; }
        }

        #endregion

        public override string ToString()
        {
            return "GPI Input: " + base.ToString();
        }

        #region Events (DataChanged)
        private EventHandler<BuilderScope> _dataChanged;

        /// <summary>
        /// Fires when one or more gpi states change
        /// </summary>
        public event EventHandler<BuilderScope> activeLine
        {
            add
            {
                EventHandler<BuilderScope> handler = _dataChanged;
                EventHandler<BuilderScope> assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler<BuilderScope> value2 = (EventHandler<BuilderScope>)System.Delegate.Combine(assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<BuilderScope>>(ref _dataChanged, value2, assumedValue);
                }
                while (handler != assumedValue);
            }
            remove
            {
                EventHandler<BuilderScope> handler = _dataChanged;
                EventHandler<BuilderScope> assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler<BuilderScope> value2 = (EventHandler<BuilderScope>)System.Delegate.Remove(assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler<BuilderScope>>(ref _dataChanged, value2, assumedValue);
                }
                while (handler != assumedValue);
            }
        }

        /// <summary>
        /// Fires the <see cref="activeLine"/> event.
        /// </summary>
        private void NavigateResource(BuilderScope e)
        {
            EventHandler<BuilderScope> handler = _dataChanged;
            if (handler != null)
                handler(this, e);
        }
        #endregion
        private bool ToggleEmulator(Gpio gpio)
        {
            // True only when the slot exists and its status differed. Numbers beyond the member
            // count are dropped, and a number of 0 or less throws from ResolveTextFile.
            return ResolveTextFile(gpio.Number, gpio.Status);
        }

        private static MethodList<Gpio, bool> UnregisterDockingPane(Gpio gpio)
        {
            // Pairs the Gpio with whether it is Pressed; any other status counts as not set.
            return new MethodList<Gpio, bool>(gpio, gpio.Status == Gpio.State.Pressed);
        }

        private static Gpi ShowStore(MethodList<Gpio, bool> pair)
        {
            // Keeps the Gpio's number, Set when the flag is true and Clear otherwise.
            return new Gpi(
                pair.gpio.Number,
                pair.pinIsSet ? Gpi.State.Set : Gpi.State.Clear);
        }
    }

    /// <summary>
    /// Provides data for the <see cref="ImageCollection.addressList" /> event
    /// </summary>
    public sealed class BuilderScope : PRIRORA.TalbeVik.InputActionLib.InputDataEventArgs
    {
        private readonly GpiCollection _changedGpis;

        /// <summary>
        /// Stores the given collection as is; Data returns that same collection.
        /// </summary>
        public BuilderScope(GpiCollection changedGpis)
        {
            _changedGpis = changedGpis;
        }

        public override PRIRORA.NetworkTypes.InputActionLib.IInputActionData Data
        {
            get { return _changedGpis; }
        }
    }
}
