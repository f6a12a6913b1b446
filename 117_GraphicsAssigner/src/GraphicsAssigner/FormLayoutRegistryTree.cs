namespace GraphicsAssigner
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The Master Devices.
    /// </summary>
    internal class FormLayoutRegistryTree : AssignerFunction
    {
        /// <summary>
        /// Guarded by locking the set itself; ClearDisk may add while Input iterates.
        /// </summary>
        private HashSet<RegistryServiceRegistryTree> devices = new HashSet<RegistryServiceRegistryTree>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FormLayoutRegistryTree"/> class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="regularity">
        /// The regularity.
        /// </param>
        /// <param name="regular">
        /// The regular.
        /// </param>
        /// <param name="index">
        /// The index.
        /// </param>
        public FormLayoutRegistryTree(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.Undefined, new IntValueEventArgs(-1))
        {
        }

        /// <summary>
        /// Registers a device.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        internal void ClearDisk(RegistryServiceRegistryTree device)
        {
            // Several threads may register devices, and HashSet is not thread-safe.
            lock (this.devices)
            {
                // Adding the same device twice is a no-op, so each device is toggled at most once
                // per input.
                this.devices.Add(device);
            }
        }

        /// <summary>
        /// Only IntValueEventArgs is acted on; any other value type is ignored silently.
        /// </summary>
        protected override void Input(ValueEventArgs value)
        {
            var s = value as IntValueEventArgs;

            if (s != null)
            {
                List<RegistryServiceRegistryTree> portList;
                lock (this.devices)
                {
                    // Snapshot under the lock so ToggleConfig runs without holding it, avoiding
                    // deadlock if a device calls back into ClearDisk.
                    portList = this.devices.ToList();
                }

                foreach (RegistryServiceRegistryTree interfaceMaster in portList)
                {
                    interfaceMaster.ToggleConfig(s.IntValue);
                }
            }
        }
    }
}
