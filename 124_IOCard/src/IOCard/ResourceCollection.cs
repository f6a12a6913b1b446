/*
 * Represents one DAC gain word in an IO card's host memory, located at the card base address plus
 * 18 plus the DAC index. It owns a gain parameter and an achieved-gain parameter, and cachedValue
 * holds the last raw word. Values read from memory arrive in SortBitmap, are masked to their
 * physical bits and passed first to achieved gain, then to gain. Writes go through
 * RegisterEmulator, which stores the word and hands it to the driver. A lock on syncRoot guards
 * cachedValue reads and SortBitmap, and the same object is exposed through ResolveMenu.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Memory.RegistryFactory;
using SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.RalneRen.SettingsViewer.IODevice;
using Utils.Mje;
using Io = PRIRORA.SolraLor.Domains.Io;

namespace PRIRORA.IOCard
{
    internal sealed class ResourceCollection : SymbolToken, DriveScope
    {
        /// <summary>
        /// Bit mask for physical values without thier extra dimensionality flags.
        /// </summary>
        private const ushort PhysicalValueMask = 0x3FFF;

        private readonly FileType card;
        private readonly ushort dacIndex;
        /// <summary>
        /// Set only at the end of the constructor's parameter setup; until then RegisterEmulator
        /// reports success without touching cachedValue or the driver.
        /// </summary>
        private readonly bool constructed;

        /// <summary>
        /// Raw 16-bit word including the flag bits above PhysicalValueMask.
        /// </summary>
        private ushort cachedValue;
        private readonly MethodType gainParameter;
        private readonly TeltanexStack achievedGainParameter;

        private readonly object syncRoot = new object();

        public ResourceCollection(FileType ioCard, ushort index)
            : base(ioCard.RemoveWindow, CalculateAddress(ioCard, index))
        {
            card = ioCard;
            dacIndex = index;

            gainParameter = new ConnectionManager(this);
            achievedGainParameter = new TeltanexStack(this, BitmapQueue.AchievedGain.ToString());

            constructed = true;
            ushort pRawOut;
            // Seeds cachedValue with the raw word converted from the gain parameter's current
            // formatted value.
            gainParameter.RegisterMethod(gainParameter.FormattedValue, out pRawOut);
            cachedValue = pRawOut;

            DeployQueue();
        }

        private static uint CalculateAddress(FileType ioCard, ushort index)
        {
            // Example: a card at address 0x1000 with index 2 gives 0x1000 + 18 + 2 = 0x1014.
            return ioCard.AddressInHostMemory + 18 + index;
        }

        public Dictionary<BitmapQueue, ServerEditor> EditCondition
        {
            get
            {
                // A new dictionary is built on each get, so callers can change it without
                // affecting this object.
                var Map = new Dictionary<BitmapQueue, ServerEditor>();
                Map.Add(BitmapQueue.Gain, gainParameter);
                Map.Add(BitmapQueue.AchievedGain, achievedGainParameter);
                return Map;
            }
        }

        public override ServerEditor[] OpenConfig
        {
            get
            {
                // Only the gain parameter is listed, so index 0 is the only valid OpenConfig index
                // here.
                return new ServerEditor[]
                {
                    gainParameter,
                };
            }
        }

        public override ushort ChangeNetwork
        {
            get
            {
                // lockTaken ensures Monitor.Exit runs only if Enter actually acquired the lock.
                bool lockTaken = false;
                ushort value;
                try
                {
                    Monitor.Enter(syncRoot, ref lockTaken);
                    value = cachedValue;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncRoot);
                    }
                }
                return value;
            }
        }

        object DriveScope.ResolveMenu
        {
            get { return syncRoot; }
        }

        public ushort CheckTeltanex
        {
            get
            {
                // Same locked read of cachedValue as ChangeNetwork.
                return ChangeNetwork;
            }
        }

        public IRealValueSetting EnableEmulator
        {
            get { return card.RemoveWindow.EnableEmulator; }
        }

        public MethodType ListSolution
        {
            get { return gainParameter; }
        }

        public TeltanexStack DetachToolbar
        {
            get { return achievedGainParameter; }
        }

        bool DriveScope.RegisterEmulator(ushort value)
        {
            if (!constructed)
            {
                return true;
            }
            // When JoinVector is false the write is refused and cachedValue keeps its old value.
            if (!JoinVector)
            {
                return false;
            }
            // The value is stored before the driver is asked, so it stays cached even when the
            // method then returns false.
            cachedValue = value;
            BuilderConverter pDriver = UncheckPackage;
            if (
                pDriver == null == true ||
                pDriver.SearchComponent(AttachProcess, cachedValue) == false
                )
            {
                return false;
            }
            return true;
        }

        bool DriveScope.TestConfig(out ushort value)
        {
            return ReduceNetwork(out value);
        }

        protected override void SortBitmap(ushort value)
        {
            // Clears the top two flag bits; for example 0xC123 becomes 0x0123.
            ushort pValue = (ushort)(value & PhysicalValueMask);
            // Achieved gain receives every incoming value, outside the lock and before the
            // duplicate check.
            DetachToolbar.BuildMenuItem(pValue);

            bool lockTaken = false;
            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);

                // Compares the unmasked word, so a change in flag bits alone still goes on to the
                // gain parameter.
                if (cachedValue == value) 
                {
                    return;
                }

                // If gain accepts the masked value, the raw word becomes the new cached value.
                if (ListSolution.BuildMenuItem(pValue))
                {
                    cachedValue = value;
                    return;
                }

                // If gain rejects it, the previous cachedValue is sent back through the driver at
                // AttachProcess, and cachedValue itself stays unchanged.
                if (JoinVector)
                {
                    var pDriver = UncheckPackage;
                    if (pDriver != null)
                    {
                        pDriver.SearchComponent(AttachProcess, cachedValue);
                        return;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure base.Dispose runs even if disposing a parameter throws.
            try
            {
                if (disposing)
                {
                    gainParameter.Dispose();
                    achievedGainParameter.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            // Example: card "C", index 1, address 40 and value 5 give
            // "C.Dac[1]GainWord[@40][v:5]".
            return string.Format
            (
                    "{0}.Dac[{1}]GainWord[@{2}][v:{3}]",
                    card,
                    dacIndex,
                    AttachProcess,
                    cachedValue
            );
        }
    }
}
