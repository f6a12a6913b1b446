/*
 * Describes one meter input by its number, a type limit and a meter-number limit, together with a
 * signal format and a latch flag. SortForm checks that an entry's type and number both lie
 * strictly below the stored limits. LoadWindow picks a channel factory by signal format. It
 * creates each factory delegate on first use and caches it in a static field shared by all
 * instances, so later calls return the same delegate.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    public class PartitionOptionsRegistryTree
    {
        private readonly short inputNumber;
        private readonly short meterType;
        private readonly int meterNumber;
        private PackageLoaderRegistryTree signalFormat = PackageLoaderRegistryTree.urlList;
        private bool latchOverloads = false;
        private static Func<ImageSiteRegistryTree> peakHoldFactory;
        private static Func<ImageSiteRegistryTree> overloadFactory;
        private static Func<ImageSiteRegistryTree> plainFactory;
        
        public PartitionOptionsRegistryTree(short inputNumber, short inputType, int methodNumber)
        {
            this.inputNumber = inputNumber;
            this.meterType = inputType;
            this.meterNumber = methodNumber;
        }
        
        public short NavigateSolution { 
            get { return inputNumber; }
        }

        public short SplitStore { 
            get { return meterType; }
        }
        
        public int DisconnectDialog {
            get { return meterNumber; }
        }

        public PackageLoaderRegistryTree SignalFormat {
            get { return signalFormat; }
            set {signalFormat=value;}
        }

        public bool LatchOverloads {
            get { return latchOverloads; }
            set { latchOverloads=value;}
        }

        public bool SortForm(MeterEntry input)
        {
            // Both limits are exclusive: with meterType 4 and meterNumber 8, an entry of type 3
            // and number 7 passes, while number 8 fails.
            return (input.MeterType < this.meterType) && (input.MeterNum < this.meterNumber);
        }

        public bool SortForm(short input, int input2)
        {
            return (input < this.meterType) && (input2 < this.meterNumber);
        }

        internal Func<ImageSiteRegistryTree> LoadWindow()
        {
            // cancelInitialized gets channels with peak hold only, urlList gets channels that also
            // latch overloads, and any other value gets a plain base channel.
            switch (SignalFormat)
            {
                case PackageLoaderRegistryTree.cancelInitialized:
                    return peakHoldFactory ?? ( peakHoldFactory = CreatePeakHoldChannel );

                case PackageLoaderRegistryTree.urlList:
                    return overloadFactory ?? ( overloadFactory = CreateOverloadChannel );

                default:
                    return plainFactory ?? ( plainFactory = CreatePlainChannel );
            }
        }

        
        static ImageSiteRegistryTree CreatePeakHoldChannel() {
            return new DiskInfoRegistryTree();
        }

        static ImageSiteRegistryTree CreateOverloadChannel() {
            return new LineServiceRegistryTree();
        }

        static ImageSiteRegistryTree CreatePlainChannel() {
            return new ImageSiteRegistryTree();
        }
    }
}
