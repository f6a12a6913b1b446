/*
 * Keeps one memory word per channel that packs two fields: bit 0x4000 holds the flag from
 * nextCategory and the low 14 bits hold the gain level from nextAddress. currentSyncObject caches
 * that word. ReplaceComponent replaces the flag, the ReplaceAssembly interface method replaces the
 * level, and each then writes the word with SplitXmlFile. Words arriving from memory go to
 * UpdateDirectory, which splits them and feeds both parts to the converters while holding
 * parentCaption, the same lock SortXmlFile reads under.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    internal sealed class XmlFileOptionsServerLayout
        : DirectoryCollectionServerLayout, AssistantDesignerServerLayout, ReferenceSerializerServerLayout
    {
        #region Private Fields

        private TextFileTokenServerLayout activeContainer;
        private readonly ushort windowSet;        
        private const ushort logMap = 0x4000;
        private const ushort wrapperEnabled = 0x3FFF;
        /// <summary>
        /// Set only after the converters exist; until then the two replace methods return true
        /// without touching the word.
        /// </summary>
        private readonly bool rootQuery;

        private readonly ViewScopeServerLayout nextCategory;
        private readonly PathQueueServerLayout nextAddress;
        private readonly AssemblyTypeServerLayout nodeInitialized;

        private readonly object parentCaption = new object();
        private ushort currentSyncObject;
        #endregion

        #region ExportServiceLayout Setup

        internal XmlFileOptionsServerLayout(TextFileTokenServerLayout nextPropStore, ushort syncObjectCache)
            : base(nextPropStore.CheckReference, SortNetwork(nextPropStore, syncObjectCache))
        {
            activeContainer = nextPropStore;
            windowSet = syncObjectCache;

            #region Creating converters

            nextCategory = new ViewScopeServerLayout(this);
            nextAddress = new PathQueueServerLayout(this);
            nodeInitialized = new OutlineConverterServerLayout(this, DomainInfoServerLayout.AchievedGain.ToString());
            rootQuery = true;
            {
                ushort val_hres;
                nextAddress.TestVector(nextAddress.FormattedValue, out val_hres);
                ushort val_adc;
                nextCategory.TestVector(nextCategory.FormattedValue, out val_adc);
                // Example: a level of 1638 (0x666) with a nonzero flag gives 0x4666.
                currentSyncObject = ExtractMethod(val_hres, val_adc);
            }
            #endregion

            NavigatePackage();
        }
        #endregion

        #region Properties
        /// <summary>
        /// A new array is returned on every read.
        /// </summary>
        public override GroupEventArgsServerLayout[] ViewForm
        {
            get
            {
                return new GroupEventArgsServerLayout[]
                {
                    nextAddress,
                    nodeInitialized,
                    nextCategory,
                };
            }
        }

        public override ushort SortXmlFile
        {
            get { lock (parentCaption) { return currentSyncObject; } }
        }

        public object DisposeActivator
        {
            get { return parentCaption; }
        }

        public DeploymentResolverServerLayout NavigateCommand
        {
            get
            {
                var container = (activeContainer);
                if (null == container)
                    return null;
                return container.CheckReference.NavigateCommand;
            }
        }

        public XmlFileServiceServerLayout HideImage
        {
            get { return (nextAddress); }
        }

        public AssemblyTypeServerLayout UncheckActivator
        {
            get { return (nodeInitialized); }
        }

        /// <summary>
        /// A new dictionary is built on each read, so callers may add entries without affecting
        /// this object.
        /// </summary>
        public Dictionary<DomainInfoServerLayout, GroupEventArgsServerLayout> ToggleOutline
        {
            get
            {
                Dictionary<DomainInfoServerLayout, GroupEventArgsServerLayout>
                    dictionary = new Dictionary<DomainInfoServerLayout, GroupEventArgsServerLayout>();
                dictionary.Add(DomainInfoServerLayout.Gain, nextAddress);
                dictionary.Add(DomainInfoServerLayout.AchievedGain, nodeInitialized);
                dictionary.Add(DomainInfoServerLayout.HighSensitivity, nextCategory);
                return dictionary;
            }
        }
        #endregion

        #region SelectReference Methods

        /// <summary>
        /// Any nonzero flag sets bit 0x4000 only; the level is not masked, so its own bits pass
        /// through. For example, (5, 0) gives 5 and (5, 1) gives 0x4005.
        /// </summary>
        private static ushort ExtractMethod(
            ushort nextPropStore,
            ushort syncObjectCache)
        {
            if (0 == syncObjectCache)
                return nextPropStore;
            return (ushort)(nextPropStore | logMap);
        }

        /// <summary>
        /// Returns 0 or 0x4000, not 0 or 1, so GenerateAssembly reports the flag as 0 or 16384.
        /// </summary>
        private static ushort EnableDirectory(ushort nextPropStore)
        {
            return (ushort)(nextPropStore & logMap);
        }

        private static ushort OpenTemplate(ushort nextPropStore)
        {
            return (ushort)(nextPropStore & wrapperEnabled);
        }

        private static uint SortNetwork(TextFileTokenServerLayout nextPropStore, ushort syncObjectCache)
        {
            return (uint)(nextPropStore.AddressInHostMemory + 2) + syncObjectCache;
        }

        #region GainTeltanex
        /// <summary>
        /// Keeps the cached level, replaces the flag, and returns false without writing when
        /// CloseClient is false.
        /// </summary>
        public bool ReplaceComponent(ushort nextPropStore)
        {
            if (!rootQuery)
                return true;
            if (!CloseClient)
                return false;
            currentSyncObject = ExtractMethod(OpenTemplate(currentSyncObject), nextPropStore);
            return SplitXmlFile();
        }

        public bool GenerateAssembly(out ushort nextPropStore)
        {
            nextPropStore = 0;
            ushort val_hres;
            if (!CloseConfig(out val_hres))
            {
                return false;
            }
            nextPropStore = EnableDirectory(val_hres);
            return true;
        }

        #region AttenuationTeltanex
        /// <summary>
        /// The cached word changes only if nextCategory accepts the value.
        /// </summary>
        private bool CleanNetwork(ushort nextPropStore)
        {
            if (!nextCategory.FormatMenuItem(nextPropStore))
                return false;
            currentSyncObject = ExtractMethod(OpenTemplate(currentSyncObject), nextPropStore);
            return true;
        }
        #endregion

        /// <summary>
        /// Keeps the cached flag and replaces the level; otherwise behaves like ReplaceComponent.
        /// </summary>
        bool AssistantDesignerServerLayout.ReplaceAssembly(ushort nextPropStore)
        {
            if (!rootQuery)
                return true;
            if (!CloseClient)
                return false;
            currentSyncObject = ExtractMethod(nextPropStore, EnableDirectory(currentSyncObject));
            return SplitXmlFile();
        }

        bool AssistantDesignerServerLayout.DisposeDomain(out ushort nextPropStore)
        {
            nextPropStore = 0;
            ushort val_hres;
            if (!CloseConfig(out val_hres))
            {
                return false;
            }
            nextPropStore = OpenTemplate(val_hres);
            return true;
        }

        #region SearchTeltanex
        private bool ExtractStore(ushort nextPropStore)
        {
            if (!nextAddress.FormatMenuItem(nextPropStore))
                return false;
            currentSyncObject = ExtractMethod(nextPropStore, EnableDirectory(currentSyncObject));
            return true;
        }
        #endregion

        /// <summary>
        /// If the flag or the gain level is refused, the cached word is written back to memory. The
        /// AchievedGain converter receives the level too, but its result does not affect that
        /// decision.
        /// </summary>
        protected override void UpdateDirectory(ushort nextPropStore)
        {
            this.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNewWordFromMemory({1})", this, nextPropStore);

            var currentPad = EnableDirectory(nextPropStore);
            var currentGain = OpenTemplate(nextPropStore);

            bool flag = false;
            lock (parentCaption)
            {
                if (!CleanNetwork(currentPad))
                    flag = true;
                nodeInitialized.FormatMenuItem(currentGain);
                if (!ExtractStore(currentGain))
                    flag = true;
                if (flag)
                    SplitXmlFile();
            }
        }
        #endregion
        #endregion

        #region IDisposable Members

        /// <summary>
        /// With the container cleared, NavigateCommand returns null from here on.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            activeContainer = null;
        }
        #endregion

        #region Object Members

        public override string ToString()
        {
            return string.Format(
                "{0}.Adc[{1}]GainWord[@{2}][v:{3}]", activeContainer, windowSet,
                // ReSharper disable RedundantNameQualifier
                FreePlugin, currentSyncObject);
                // ReSharper restore RedundantNameQualifier
        }
        #endregion
    }
}
