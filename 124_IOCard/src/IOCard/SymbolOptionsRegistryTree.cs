/*
 * Models one 16-bit gain word in host memory at the loader's AddressInHostMemory plus 2 plus the
 * word index. Its low 14 bits carry gain and bit 14 carries the high-sensitivity flag. It owns
 * three child parameters (gain, achieved gain and high sensitivity), builds the starting word from
 * their formatted values, and caches the current word in childOptions. Each write path recombines
 * its new part with the other part of the cached word and then calls EditLineAndTestStream. Words
 * arriving through CleanMenuItem are split and fanned out to the children under the lock also
 * exposed as SortEmulator.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor.Parameters;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PRIRORA.IOCard
{
    internal sealed class SymbolOptionsRegistryTree : DialogManagerRegistryTree, NetworkTokenRegistryTree, DialogTokenRegistryTree
    {
        /// <summary>
        /// Bit 14 mask for the high-sensitivity flag.
        /// </summary>
        private const UInt16 rootContainerAndcancelInitialized = 0x4000;
        /// <summary>
        /// Mask for the low 14 bits that hold gain.
        /// </summary>
        private const UInt16 activeReasonAndcancelInitialized = 0x3fff;
        private AddinLoaderRegistryTree urlPositionAndcancelInitialized;
        private readonly UInt16 idHandleAndcancelInitialized;
        private readonly Object lastVariableAndcancelInitialized = new Object();
        private readonly Boolean outputEnabledAndcancelInitialized;
        private readonly PackageInvokerRegistryTree containerAvailableAndcancelInitialized;
        private readonly DeploymentLayoutRegistryTree propStorePositionAndcancelInitialized;
        private readonly ConfigDesignerRegistryTree outputCacheAndcancelInitialized;
        private UInt16 childOptions;
        /// <summary>
        /// The base gets the word address computed from the loader and index. For example, index 3
        /// gives AddressInHostMemory + 5.
        /// </summary>
        internal SymbolOptionsRegistryTree(AddinLoaderRegistryTree urlList, UInt16 cancelInitialized) :
          base(urlList.AddMenuAndTestStream, EnableConnectionAndTestStream(urlList, cancelInitialized))
        {
            urlPositionAndcancelInitialized = urlList;
            idHandleAndcancelInitialized = cancelInitialized;
            // The children receive this object while it is still being constructed, and they are
            // created before the starting word is computed from their formatted values.
            containerAvailableAndcancelInitialized = new PackageInvokerRegistryTree(this);
            propStorePositionAndcancelInitialized = new DeploymentLayoutRegistryTree(this);
            outputCacheAndcancelInitialized = new DeviceQueueRegistryTree(this, ActivatorQueueRegistryTree.AchievedGain.ToString());
            outputEnabledAndcancelInitialized = true;
            UInt16 nativeGain;
            propStorePositionAndcancelInitialized.ConvertFormattedValueToNativeValue(propStorePositionAndcancelInitialized.FormattedValue,
              out nativeGain);
            UInt16 nativeHighSensitivity;
            containerAvailableAndcancelInitialized.ConvertFormattedValueToNativeValue
              (containerAvailableAndcancelInitialized.FormattedValue, out nativeHighSensitivity);
            // The gain value is combined with bit 14 if the high-sensitivity native value is
            // nonzero. Gain 0x0123 with native high sensitivity 1 gives 0x4123.
            childOptions = ShowImageAndTestStream(nativeGain, nativeHighSensitivity);
            SaveContext();
        }
        public override LineSiteRegistryTree[] EnableConfig
        {
            get
            {
                // A new array is returned on each read, ordered gain, achieved gain, high
                // sensitivity.
                LineSiteRegistryTree[] subcomponentLineSiteRegistryTrees = new LineSiteRegistryTree[3];
                subcomponentLineSiteRegistryTrees[0] = propStorePositionAndcancelInitialized;
                subcomponentLineSiteRegistryTrees[1] = outputCacheAndcancelInitialized;
                subcomponentLineSiteRegistryTrees[2] = containerAvailableAndcancelInitialized;
                return subcomponentLineSiteRegistryTrees;
            }
        }
        public override UInt16 RebuildDomain
        {
            get
            {
                Boolean lockTaken = false;
                UInt16 ret;
                System.Object unConvertedNativeValue = default(System.Object);
                try
                {
                    // The cached word is read under the same lock that the update paths hold.
                    Monitor.Enter(unConvertedNativeValue = lastVariableAndcancelInitialized, ref lockTaken);
                    ret = childOptions;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(unConvertedNativeValue);
                    }
                }

                return ret;
            }
        }
        /// <summary>
        /// Exposed so the high-sensitivity parameter can hold this lock around its write.
        /// </summary>
        public Object SortEmulator
        {
            get { return lastVariableAndcancelInitialized; }
        }
        public DockingPaneTreeRegistryTree ConnectActivity
        {
            get
            {
                AddinLoaderRegistryTree parent = urlPositionAndcancelInitialized;
                // Returns null once Dispose has cleared the loader.
                return (parent == null) ? null : parent.AddMenuAndTestStream.ConnectActivity;
            }
        }
        public EmulatorEditorRegistryTree ConnectDrive { get { return propStorePositionAndcancelInitialized; } }
        public ConfigDesignerRegistryTree AllocateConfig { get { return outputCacheAndcancelInitialized; } }
        public Dictionary<ActivatorQueueRegistryTree, LineSiteRegistryTree> EnableEditorAndTestStream
        {
            get
            {
                Dictionary<ActivatorQueueRegistryTree, LineSiteRegistryTree> d = new Dictionary<ActivatorQueueRegistryTree, LineSiteRegistryTree>();
                d.Add(ActivatorQueueRegistryTree.Gain, propStorePositionAndcancelInitialized);
                d.Add(ActivatorQueueRegistryTree.AchievedGain, outputCacheAndcancelInitialized);
                d.Add(ActivatorQueueRegistryTree.HighSensitivity, containerAvailableAndcancelInitialized);
                return d;
            }
        }
        private static UInt16 ShowImageAndTestStream(UInt16 urlList, UInt16 cancelInitialized)
        {
            // The result is a unchanged when b is 0, otherwise a with bit 14 set. For example,
            // (0x0123, 1) gives 0x4123 and (0x0123, 0) gives 0x0123.
            return (cancelInitialized == 0) ? urlList : (UInt16)(urlList | rootContainerAndcancelInitialized);
        }
        private static UInt16 QuoteFormAndTestStream(UInt16 urlList)
        {
            return (UInt16)(urlList & rootContainerAndcancelInitialized);
        }
        private static UInt16 SelectAssemblyAndTestStream(UInt16 urlList)
        {
            return (UInt16)(urlList & activeReasonAndcancelInitialized);
        }
        private static UInt32 EnableConnectionAndTestStream(AddinLoaderRegistryTree urlList, UInt16 cancelInitialized)
        {
            return (UInt32)(urlList.AddressInHostMemory + 2 + cancelInitialized);
        }
        public Boolean CopyControlAndTestStream(UInt16 urlList)
        {
            if (!outputEnabledAndcancelInitialized) return true;
            // Fails without changing the cached word while ListAssembly is false.
            if (!ListAssembly) return false;
            // Keeps the gain bits and sets or clears bit 14. From 0x4123, value 0 gives 0x0123 and
            // value 1 gives 0x4123.
            childOptions = ShowImageAndTestStream(SelectAssemblyAndTestStream(childOptions), urlList);
            return EditLineAndTestStream();
        }
        public Boolean OpenViewAndTestStream(out UInt16 urlList)
        {
            urlList = 0;
            UInt16 nativeValue;
            if (!UpdateFormAndTestStream(out nativeValue)) return false;
            // Only bit 14 of the word read is returned, as 0 or 0x4000.
            urlList = QuoteFormAndTestStream(nativeValue);
            return true;
        }
        private Boolean SortActivatorAndTestStream(UInt16 urlList)
        {
            // The cached bit 14 changes only if the high-sensitivity parameter accepts the value.
            if (!containerAvailableAndcancelInitialized.ProcessNativeValue(urlList)) return false;
            childOptions = ShowImageAndTestStream(SelectAssemblyAndTestStream(childOptions), urlList);
            return true;
        }
        Boolean NetworkTokenRegistryTree.SelectRegistry(UInt16 urlList)
        {
            if (!outputEnabledAndcancelInitialized) return true;
            if (!ListAssembly) return false;
            // Replaces the gain part and re-adds bit 14 if it was set. From 0x4000, an input of
            // 0x0050 gives 0x4050. Bits of the input above 13 are not masked.
            childOptions = ShowImageAndTestStream(urlList, QuoteFormAndTestStream(childOptions));
            return EditLineAndTestStream();
        }
        Boolean NetworkTokenRegistryTree.DeployAspect(out UInt16 urlList)
        {
            urlList = 0;
            UInt16 nativeValue;
            if (!UpdateFormAndTestStream(out nativeValue)) return false;
            // Only the low 14 bits of the word read are returned, so 0x4123 yields 0x0123.
            urlList = SelectAssemblyAndTestStream(nativeValue);
            return true;
        }
        private Boolean ChangeAddinAndTestStream(UInt16 urlList)
        {
            // The cached gain part changes only if the gain parameter accepts the value, and bit
            // 14 is carried over.
            if (!propStorePositionAndcancelInitialized.ProcessNativeValue(urlList)) return false;
            childOptions = ShowImageAndTestStream(urlList, QuoteFormAndTestStream(childOptions));
            return true;
        }
        protected override void CleanMenuItem(UInt16 urlList)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNewWordFromMemory({1})",
               this, urlList);
            // Despite the variable names, this one holds bit 14 and the next holds the low 14
            // bits. The word 0x4123 splits into 0x4000 and 0x0123.
            UInt16 nativeGain = QuoteFormAndTestStream(urlList);
            UInt16 nativeHighSensitivity = SelectAssemblyAndTestStream(urlList);
            Boolean errorOccurred = false;
            Boolean lockTaken = false;
            Object unConvertedNativeValue = default(Object);
            try
            {
                Monitor.Enter(unConvertedNativeValue = lastVariableAndcancelInitialized, ref lockTaken);
                // Bit 14 goes to the high-sensitivity parameter, which reads 0x4000 as false.
                errorOccurred = !SortActivatorAndTestStream(nativeGain);
                // The low bits also update the achieved-gain parameter, whose result does not
                // count as an error.
                AllocateConfig.ProcessNativeValue(nativeHighSensitivity);
                if (!ChangeAddinAndTestStream(nativeHighSensitivity))
                {
                    errorOccurred = true;
                }
                // If either update was refused, EditLineAndTestStream is called with the cached
                // word still holding the last accepted value of the refused part.
                if (errorOccurred)
                {
                    EditLineAndTestStream();
                }

            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(unConvertedNativeValue);
                }

            }
        }
        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
            // After this, ConnectActivity returns null and ToString shows no loader.
            urlPositionAndcancelInitialized = null;
        }
        public override String ToString()
        {
            return String.Format("{0}.Adc[{1}]GainWord[@{2}][v:{3}]", urlPositionAndcancelInitialized, idHandleAndcancelInitialized, TestContext, childOptions);
        }
        Families DialogTokenRegistryTree.EditEmulator
        {
            get
            {
                // Reports this word's family as GainWord.
                return Families.GainWord;
            }
        }
    }
}
