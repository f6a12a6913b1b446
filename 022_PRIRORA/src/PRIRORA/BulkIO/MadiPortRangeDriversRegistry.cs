using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Manages a list of registered <see cref="MadiPortRangeDriver"/>s.
    /// </summary>
    public class MadiPortRangeDriversRegistry : IEnumerable<MadiPortRangeDriver>
    {
        /// <summary>
        /// Gets the singleton instance of the <see cref="MadiPortRangeDriversRegistry"/> class.
        /// </summary>
        public static MadiPortRangeDriversRegistry Instance
        {
            // Lazy makes creation happen once and thread-safely on first access.
            get { return INSTANCE.Value; }
        }

        /// <summary>
        /// Gets an array with all registered <see cref="MadiPortRangeDriver"/>s.
        /// </summary>
        [NotNull]
        public MadiPortRangeDriver[] AllRegisteredMadiPortRangeDrivers
        {
            get
            {
                lock (registeredMadiPortRangeDrivers)
                {
                    // The snapshot is copied under the lock, so callers can enumerate it while
                    // registration continues.
                    return registeredMadiPortRangeDrivers.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets a reference to a registered MADI port by its associated index.
        /// </summary>
        [CanBeNull]
        internal MadiPortDriver FindMadiPortByGlobalIndex(int globalUniqueIndex)
        {
            // Each lookup scans all ports in registration order and returns the first match, or
            // null when none matches.
            return AllRegisteredMadiPortRangeDrivers.SelectMany(driver => driver.MadiPorts).FirstOrDefault(port => port.GlobalIndex == globalUniqueIndex);
        }

        /// <summary>
        /// Gets a reference to a registered MADI port by its pairing-service-defined index.
        /// </summary>
        [CanBeNull]
        internal MadiPortDriver FindMadiPortByLockStatusIndex(int globalUniqueLockStatusIndex)
        {
            return AllRegisteredMadiPortRangeDrivers.SelectMany(driver => driver.MadiPorts).FirstOrDefault(madiPort => madiPort.LockStatusIndex == globalUniqueLockStatusIndex);
        }

        /// <summary>
        /// Gets a reference to a registered MADI port by its redundancy index as defined by the redundancy service.
        /// </summary>
        [CanBeNull]
        internal MadiPortDriver FindMadiPortByRedundancyStatusIndex(int globalUniqueRedundancyStatusIndex)
        {
            return AllRegisteredMadiPortRangeDrivers.SelectMany(registeredMadiPortRangeDriver => registeredMadiPortRangeDriver.MadiPorts).FirstOrDefault(port => port.RedundancyStatusIndex == globalUniqueRedundancyStatusIndex);
        }

        /// <summary>
        /// Call this once to register drivers. This is typically done from the HardwareConfigurationSynchronizer class.
        /// </summary>
        /// <param name="driversToRegister">The drivers</param>
        public void RegisterMadiPortRangeDrivers(IEnumerable<MadiPortRangeDriver> driversToRegister, SubHost subHost)
        {
            PriroraAssert.Assert(driversToRegister != null, "driversToRegister != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(driversToRegister, card => card != null), "PriroraAssert.ForAll(driversToRegister, card => card != null)");
            PriroraAssert.Assert(subHost != null, "subHost != null");

            // Calls after CloseRegistration are silently ignored, and the drivers passed in get no
            // GlobalIndex.
            if (!canRegister)
            {
                return;
            }

            foreach (var driver in driversToRegister)
            {
                int globalUniqueIndex;
                lock (registeredMadiPortRangeDrivers)
                {
                    // The dictionary only ever grows, so Count gives consecutive indices 0, 1, 2,
                    // ... and each new key is unused.
                    globalUniqueIndex = registeredMadiPortRangeDrivers.Count;
                    registeredMadiPortRangeDrivers.Add(globalUniqueIndex, driver); // we expect that the driver contains a map from ports to this global index!
                }

                // GlobalIndex is set outside the lock, so a driver can appear in
                // AllRegisteredMadiPortRangeDrivers briefly before its index is assigned.
                driver.GlobalIndex = globalUniqueIndex;
                OnMadiPortRangeDriverRegistered(new MadiPortRangeDriverEventArgs(driver));
            }
        }

        /// <summary>
        /// Call this once after all registration calls have been completed.
        /// </summary>
        public void CloseRegistration()
        {
            lock (registrationClosedHandlerMonitor)
            {
                // Setting the flag under the same monitor as AddRegistrationClosedHandlerOrCall
                // ensures a handler is either queued before the event fires or called directly,
                // never lost.
                canRegister = false;
            }

            foreach (var port in AllRegisteredMadiPortRangeDrivers.SelectMany(driver => driver.PrimaryMadiPortDrivers).OfType<MainDspCorePrimaryMadiPortDriver>())
            {
                // This runs before registration-closed handlers, so those handlers see the menu
                // items already in place.
                port.ToggleMenuItemAndAddCommand();
            }

            EmitRegistrationClosed();
        }

        /// <summary>
        /// Raised each time a new <see cref="MadiPortRangeDriver"/>s has been registered.
        /// </summary>
        public event EventHandler<MadiPortRangeDriverEventArgs> MadiPortRangeDriverRegistered;

        private void OnMadiPortRangeDriverRegistered([NotNull] MadiPortRangeDriverEventArgs e)
        {
            var handler = MadiPortRangeDriverRegistered;
            handler?.Invoke(this, e);
        }
        /// <summary>
        /// Raised when <see cref="CloseRegistration"/> is called.
        /// </summary>
        private event EventHandler registrationClosedHandler;

        private void EmitRegistrationClosed()
        {
            var handler = registrationClosedHandler;
            // Handlers run in subscription order on the calling thread; a handler that throws
            // stops the rest.
            handler?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// This can be used to subscribe to that moment in time when <see cref="CloseRegistration"/> is called. If this method is called after firing, the specified
        /// <paramref name="handler"/> will be called immediately.
        /// </summary>
        public void AddRegistrationClosedHandlerOrCall([NotNull] EventHandler handler)
        {
            lock (registrationClosedHandlerMonitor)
            {
                if (canRegister)
                {
#pragma warning disable 420
                    // Adding under the monitor cannot race with the flag being cleared; once
                    // cleared, the handler is never added.
                    registrationClosedHandler += handler;
#pragma warning restore 420
                    return;
                }
            }

            // Called outside the lock so the handler can take other locks or unsubscribe without
            // deadlocking.
            handler.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Same as <see cref="registrationClosedHandler"/>.
        /// </summary>
        public void RemoveRegistrationClosedHandler([NotNull] EventHandler handler)
        {
#pragma warning disable 420
            // This is not locked; it is fine for handlers removing themselves during the event
            // because the invocation list was copied before firing.
            registrationClosedHandler -= handler;
#pragma warning restore 420
        }

        [NotNull]
        public IEnumerator<MadiPortRangeDriver> GetEnumerator()
        {
            return AllRegisteredMadiPortRangeDrivers.AsEnumerable().GetEnumerator();
        }

        /// <summary>
        /// Provides an <see cref="IEnumerator{MadiPortRangeDriver}"/> over the concrete <see cref="MadiPortRangeDriver"/>s.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Private singleton constructor per thread safe singleton implementation
        /// </summary>
        private MadiPortRangeDriversRegistry()
        {
            canRegister = true;
        }

        /// <summary>
        /// Controls whether <see cref="RegisterMadiPortRangeDrivers"/> can be called or not. Initial state is true.
        /// </summary>
        private bool canRegister;

        private static readonly Lazy<MadiPortRangeDriversRegistry> INSTANCE = new Lazy<MadiPortRangeDriversRegistry>(() => new MadiPortRangeDriversRegistry());
        /// <summary>
        /// Used in <see cref="CloseRegistration"/> etc.
        /// </summary>
        private readonly object registrationClosedHandlerMonitor = new object();
        private readonly Dictionary<int, MadiPortRangeDriver> registeredMadiPortRangeDrivers = new Dictionary<int, MadiPortRangeDriver>();
    }
}
