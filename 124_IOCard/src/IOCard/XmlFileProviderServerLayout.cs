/*
 * Binds one DAC's gain word in card memory to a dB gain parameter and an achieved-gain parameter.
 * Memory updates arrive through UpdateDirectory, which feeds the achieved gain and offers the
 * value to the gain parameter, writing the cached word back when the parameter does not take it.
 * Writes of a new word go through the explicit ReplaceAssembly implementation, and syncRoot,
 * exposed as DisposeActivator, guards the cached word.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using System.Collections.Generic;

namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

    internal sealed class XmlFileProviderServerLayout
        : DirectoryCollectionServerLayout, AssistantDesignerServerLayout
    {
        #region Fields

        private readonly TextFileTokenServerLayout card;
        private readonly ushort index;
        private readonly bool initialized;
        /// <summary>
        /// May include bits above GainMask, because UpdateDirectory stores the unmasked value it
        /// received.
        /// </summary>
        private ushort gainWord;
        private readonly XmlFileServiceServerLayout gain;
        private readonly AssemblyTypeServerLayout achievedGain;
        private readonly object syncRoot = new object();

        private const ushort GainMask = 0x3FFF;

        #endregion

        #region Constructors

        public XmlFileProviderServerLayout(TextFileTokenServerLayout owner, ushort dacIndex)
            : base(owner.CheckReference, GetAddress(owner, dacIndex))
        {
            card = owner;
            index = dacIndex;
            gain = new DockingPaneStackServerLayout(this);
            achievedGain = new AssemblyTypeServerLayout(this, FileSiteServerLayout.AchievedGain.ToString());
            initialized = true;
            ushort b;
            // The starting word comes from converting the gain parameter's current value, not from
            // reading memory.
            gain.TestVector(gain.FormattedValue, out b);
            gainWord = b;
            NavigatePackage();
        }

        private static uint GetAddress(TextFileTokenServerLayout owner,
                                 ushort dacIndex)
        {
            // Example: a card at host address 100 puts DAC 2 at 100 + 18 + 2 = 120.
            return (uint) (18 + owner.AddressInHostMemory + dacIndex);
        }

        #endregion

        #region Properties

        public Dictionary<FileSiteServerLayout, GroupEventArgsServerLayout> ToggleOutline
        {
            get
            {
                // A new dictionary each call, holding the same two parameter instances.
                return new Dictionary<FileSiteServerLayout, GroupEventArgsServerLayout>
                {
                    {FileSiteServerLayout.Gain, gain},
                    {FileSiteServerLayout.AchievedGain, achievedGain},
                };
            }
        }

        /// <summary>
        /// Holds only the gain parameter, so index 0 is the only valid ViewForm index.
        /// </summary>
        public override GroupEventArgsServerLayout[] ViewForm { get { return new GroupEventArgsServerLayout[] {gain}; } }

        public override ushort SortXmlFile { get { lock (syncRoot) return gainWord; } }

        #endregion

        #region AssistantDesignerServerLayout Members

        object AssistantDesignerServerLayout.DisposeActivator { get { return syncRoot; } }

        public ushort AttachClient { get { return SortXmlFile; } }

        public DeploymentResolverServerLayout NavigateCommand { get { return card.CheckReference.NavigateCommand; } }

        public XmlFileServiceServerLayout HideImage { get { return gain; } }

        public AssemblyTypeServerLayout UncheckActivator { get { return achievedGain; } }

        bool AssistantDesignerServerLayout.ReplaceAssembly(ushort value)
        {
            // Before the constructor sets initialized, writes report success without changing
            // gainWord or memory.
            if (!initialized) {
                return true;
            }
            if (!CloseClient) {
                return false;
            }
            // The new word is cached before the memory write, so it stays cached even when the
            // write fails and false is returned.
            gainWord = value;
            PathResolverServerLayout resolver = ListPage;
            if ((resolver == null)
                || !resolver.GenerateDockingPane(FreePlugin, gainWord)) {
                return false;
            }
            return true;
        }

        bool AssistantDesignerServerLayout.DisposeDomain(out ushort value)
        {
            return CloseConfig(out value);
        }

        #endregion

        #region Methods

        protected override void UpdateDirectory(ushort value)
        {
            // Example: 0x7FFF masks to 0x3FFF, the 16383 full scale.
            ushort masked = (ushort) (value & GainMask);
            // The achieved gain gets every update, outside the lock and before the unchanged
            // check.
            UncheckActivator.FormatMenuItem(masked);
            lock (syncRoot)
            {
                // Compares against the unmasked value, so a change only in the top two bits still
                // passes.
                if (gainWord == value)
                {
                    return;
                }
                if (HideImage.FormatMenuItem(masked)) {
                    gainWord = value;
                }
                else if (CloseClient)
                {
                    // Reached when FormatMenuItem returns false and CloseClient holds; the last
                    // cached word is written back to memory through the resolver.
                    PathResolverServerLayout resolver = ListPage;
                    if (resolver != null) {
                        resolver.GenerateDockingPane(FreePlugin,
                                                              gainWord);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    gain.Dispose();
                    achievedGain.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            return
                string.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]",
                              card,
                              index,
                              FreePlugin,
                              gainWord);
        }
        #endregion
    }
// ReSharper restore InconsistentNaming
}
