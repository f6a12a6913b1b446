/*
 * Keeps a bank of GPIO states that routed GPI feeds, a reset, or inverted GPO states can change.
 * The constructor builds an all-ON set of initial states and subscribes OnActivity to the
 * SourceSummer queue. Route activity then flows through ApplyRoute, while DisablePartition and
 * DeleteOutline go through ApplyStates. Both paths work on a copy of States under syncRoot. If
 * anything changed, they store the copy with ReduceFile, call CopyCommand, raise EditXmlFile with
 * the new GPO states, and finally raise addressList with only the changed GPIs. CheckToolbox(true)
 * detaches and disposes the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
    public abstract class MemoryProvider : ClientSet<GpoStatesEventArgs>, FormSerializer, BitmapTokenPaneSite<TreeNodeConverter, BuilderScope>, PathFactoryPaneSite, MemoryPaneSite, ActionPaneSite<int>, ResourceAttributePaneSite
    {
        #region Fields

        /// <summary>
        /// Thread lock object.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// The initial GPIO states, used when resetting.
        /// </summary>
        private readonly PRIRORA.NetworkTypes.GpioLib.GpioCollection initialStates;

        /// <summary>
        /// Backing store for <see cref="SourceSummer"/>.
        /// </summary>
        private MenuStreamPaneSite<TreeNodeConverter, BuilderScope> gpis;

        #endregion Fields

        #region Events

        /// <summary>
        /// Occurs when any GPI property value has changed.
        /// </summary>
        public event EventHandler<BuilderScope> addressList;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryProvider"/> class.
        /// </summary>
        protected MemoryProvider(int childHandler)
            : base(childHandler)
        {
            // The reset target is fixed at construction; for a count of 3 it holds GPIOs 1, 2 and
            // 3, all ON.
            initialStates = CreateInitialStates(childHandler);
            SourceSummer = new OptionsQueue();
            // This subscription is the only link from route activity to ApplyRoute; CheckToolbox
            // removes it on dispose.
            SourceSummer.sessionPosition += OnActivity;
        }

        private static PRIRORA.NetworkTypes.GpioLib.GpioCollection CreateInitialStates(int count)
        {
            // Numbering starts at 1, not 0; a count of 0 gives an empty collection.
            return new GpioCollection(Enumerable.Range(1, count).Select(ToGpioOn).ToList());
        }

        /// <summary>
        /// Gets the GPIs.
        /// </summary>
        public MenuStreamPaneSite<TreeNodeConverter, BuilderScope> SourceSummer
        {
            get { return gpis; }
            private set { gpis = value; }
        }

        #endregion Constructors

        #region Event Handlers

        private void OnGpiChanged(BuilderScope e)
        {
            // The delegate is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null to invoke.
            var handler = addressList;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion Event Handlers

        #region Abstract Methods

        /// <summary>
        /// Store the original GPIs so they are retained on restart
        /// </summary>
        protected abstract void CopyCommand();

        #endregion Abstract Methods

        #region Public Methods

        /// <summary>
        /// Reset the GPI states to their initial values.
        /// </summary>
        /// <remarks>
        /// Locked so as to prevent multiple GPO Changed events firing for the one set of changes.
        /// </remarks>
        public void DisablePartition()
        {
            // Reset reuses the diffing path, so GPIs already at their initial state raise no
            // change events, and a bank already fully reset raises none at all.
            ApplyStates(initialStates);
        }

        /// <summary>
        /// Applies the inverse of the supplied GPO states to the GPIs.
        /// </summary>
        public void DeleteOutline(GpoCollection childHandler)
        {
            ReadOnlyCollection<Gpo> gpoList = childHandler.GpoList;

            // Each GPO that is OFF becomes an ON GPIO and every other status becomes OFF; for
            // example, GPO 2 OFF yields GPIO 2 ON.
            List<Gpio> query = gpoList.Select<Gpo, Gpio>(ToInvertedGpio).ToList();

            ApplyStates(new GpioCollection(query));
        }

        public void BatchBuildMenuItem()
        {
            // CopyCommand and the GPO event run under the same lock as the update paths, so they
            // cannot interleave with a half-applied change.
            lock (syncRoot)
            {
                CopyCommand();
                EditXmlFile(new GpoStatesEventArgs(States));
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void ApplyRoute(int destLeg, GpiCollection gpiStates, int sourceLeg)
        {
            lock (syncRoot)
            {
                // RebuildNode edits this working copy, and States only changes when the copy is
                // handed to ReduceFile below.
                var saveList = States.GpioList.ToList();
                // The source leg is shifted by one before use, so leg 0 is passed as 1.
                int drawer = sourceLeg + 1;
                Gpi changed = BuilderConverter.RebuildNode(saveList, destLeg, gpiStates, drawer);

                // A null result means the route changed nothing, so nothing is stored and no
                // events are raised.
                if (changed == null)
                    return;

                // Store, persist, publish GPO states, then publish the changed GPIs; all of this
                // stays inside the lock, so listeners of both events see the stored states.
                ReduceFile(saveList);

                CopyCommand();

                EditXmlFile(new GpoStatesEventArgs(States));

                OnGpiChanged(new BuilderScope(new GpiCollection(changed)));
            }
        }

        /// <summary>
        /// Updates this instance to make it exactly match the <paramref name="target"/> collection.
        /// </summary>
        private void ApplyStates(GpioCollection target)
        {
            lock (syncRoot)
            {
                var saveList = States.GpioList.ToList();
                // LoadMenuItem reports the GPIs that differ from the target; an empty list ends
                // the call with no side effects.
                List<Gpi> saveSet = BuilderConverter.LoadMenuItem(saveList, target.GpioList);
                if (saveSet.Count == 0)
                    return;

                ReduceFile(saveList);

                CopyCommand();

                EditXmlFile(new GpoStatesEventArgs(States));

                OnGpiChanged(new BuilderScope(new GpiCollection(saveSet)));
            }
        }

        #endregion Private Methods

        #region Event Handlers

        private void OnActivity(object sender, PluginResolverPaneSite<BuilderScope> e)
        {
            // The activity's legs choose which destination GPI is set from which entry of the
            // routed collection.
            var release = e.Activity.Data as GpiCollection;
            int sourceLeg = e.SourceLeg;
            int destLeg = e.DestLeg;

            ApplyRoute(destLeg, release, sourceLeg);
        }

        #endregion Event Handlers

        #region GpiLib Members

        /// <summary>
        /// These explicit implementations are reachable only through a MemoryPaneSite reference.
        /// </summary>
        string MemoryPaneSite.PublishServer
        {
            get { return "Output"; }
        }

        PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint MemoryPaneSite.NavigateProcess
        {
            get { return PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.GpiOut; }
        }

        #endregion GpiLib Members
        #region Overrides of Object

        public override string ToString()
        {
            return "GPI Output: " + base.ToString();
        }

        #endregion Overrides of Object
        #region Overrides of ConfigPaneSite

        protected override void CheckToolbox(bool childHandler)
        {
            try
            {
                // When false, only the base cleanup runs, through the finally block.
                if (!childHandler)
                    return;

                var source = SourceSummer;
                if (source != null)
                {
                    // The handler is removed before disposal so the disposed queue holds no
                    // reference back here; nulling the property makes a second dispose skip this
                    // block.
                    source.sessionPosition -= OnActivity;
                    source.Dispose();
                }
                SourceSummer = null;
            }
            finally
            {
                // The finally block makes base cleanup run even if disposing the queue throws.
                base.CheckToolbox(childHandler);
            }
        }

        #endregion Overrides of ConfigPaneSite
        #region Converters

        private static PRIRORA.NetworkTypes.GpioLib.Gpio ToGpioOn(int number)
        {
            return new PRIRORA.NetworkTypes.GpioLib.Gpio(number, PRIRORA.NetworkTypes.GpioLib.Gpio.State.ON);
        }

        private static PRIRORA.NetworkTypes.GpioLib.Gpio ToInvertedGpio(Gpo gpo)
        {
            // The inverse of the GPO status is used, matching what DeleteOutline applies.
            return new PRIRORA.NetworkTypes.GpioLib.Gpio(gpo.Number,
                                          gpo.Status == Gpo.State.OFF
                                              ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.ON
                                              : PRIRORA.NetworkTypes.GpioLib.Gpio.State.OFF);
        }

        #endregion Converters
    }
}
