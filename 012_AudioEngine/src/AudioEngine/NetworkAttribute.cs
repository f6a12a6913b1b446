/*
 * Holds the settings of a gate in a DSP component and mirrors them to the remote side.
 * CheckProject puts every setting back to its default, and AttachAddin sends the whole state as
 * one message. Each write-only property stores one setting and sends it on its own straight away.
 * SortOptions passes each stored setting, with a label, to a check call in a fixed order and stops
 * at the first that returns false. The filterInitialized lock wraps every store-and-send, so the
 * full-state message in AttachAddin cannot interleave with a setter's update.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using NetworkUtils;
using PRIRORA.IODevice;
using NetworkTypes;
using AudioEngine.Core.DSP;



namespace AudioEngine
{
    /// <summary>
    /// DSP side of gate (with helpers to convert real-world gate params to internal representations)
    /// </summary>
    public class NetworkAttribute : SymbolDictionary, DirectoryContext, GroupProvider
    {
        /// <summary>
        /// Default sample rate sent to the DSP
        /// </summary>
        public const double idSet = 99999;
        /// <summary>
        /// Local copies of the gate settings; each is set by its property setter and read again
        /// when the full state is sent or checked.
        /// </summary>
        private bool inState;
        private bool peakMode;
        private double slope;
        private int holdTime;
        private double depth;
        private double hysteresis;
        private double threshold;
        private double attackTime;
        private double releaseTime;
        private uint sidechainWriteGroup;
        private uint sidechainReadGroup;
        private double sidechainLevel;


        #region API


        public NetworkAttribute(
            ComponentSerializer compositeSerializer 
	        ,int componentCacheIndex
	        )
            : base(compositeSerializer, componentCacheIndex, 804, 806, 826, 828, 830, 838, ResourceQueue.idHandle, ResourceQueue.nextLock, new List<int> { 2, 3 })
        {
            // Resets state in the constructor so the first AttachAddin sends defined defaults.
            CheckProject();
        }


        public override void CheckProject()
        {
            // The input route and the sidechain route both start at the same
            // ResourceQueue.syncObjectCache value.
            timerInstance = ResourceQueue.syncObjectCache;
            captionPosition = ResourceQueue.syncObjectCache;

            inState = false;
            peakMode = false;
            // The sample rate field starts at the idSet default and is sent as a double in
            // AttachAddin.
            nextTimer = idSet;
            slope = 0.0;
            holdTime = 0;
            depth = 0.0;
            hysteresis = 0.0;
            threshold = 0.0;
            attackTime = 0.0;
            releaseTime = 0.0;
            // These three inherited fields are the ones checked under the labels gate filt in,
            // gate HPF normalised frequency and gate LPF normalised frequency; both frequencies
            // default to 1.
            timerMap = false;
            sessionCollection = 1;
            rootData = 1;
            // Both groups start equal to ExitDatabase cast to uint, so until ExitPackage or
            // IncreaseLine is set, the write group and the read group hold the same number.
            sidechainWriteGroup = (uint)ExitDatabase;
            sidechainReadGroup = (uint)ExitDatabase;
            sidechainLevel = 0.0;
        }


        public override void AttachAddin( ComponentSerializer compositeSerializer )
        {
            ImageHelper	write;

            lock (filterInitialized)
            {
                // The message is built and handed over inside the lock, so no setter can change a
                // field partway through.
                write = ImageHelper.PrintStub(800, 128);

                // From here down, the order of the writes is the message layout: inserting,
                // removing or reordering a write shifts every later value the receiver reads.
                write.ExitActivator(ExitDatabase);

    	   		//State info
    		    write.UncheckMethod( inState );
    		    write.ExitActivator(timerInstance);

                // The sidechain route comes from EditComponent() rather than from a field; the
                // same call supplies the value checked as the gate sidechain route.
                write.ExitActivator(EditComponent());

                write.UncheckMethod( peakMode );
                // The sample rate is written with UpdateDisk as a double and the hold time with
                // ExitActivator as an int, while the other gate values are cast to float and lose
                // precision.
                write.UpdateDisk( nextTimer );
                write.NavigateDialog( (float)slope );
                write.ExitActivator( holdTime );
                write.NavigateDialog( (float)depth );
                write.NavigateDialog( (float)hysteresis );
                write.NavigateDialog( (float)threshold );
                write.NavigateDialog( (float)attackTime );
                write.NavigateDialog( (float)releaseTime );

                write.UncheckMethod( timerMap );
                write.NavigateDialog( (float)sessionCollection );
                write.NavigateDialog( (float)rootData );
                // The group numbers go out as uint through InsertSymbol, matching their uint
                // fields.
                write.InsertSymbol( (uint)sidechainWriteGroup );
                write.InsertSymbol( (uint)sidechainReadGroup );
                write.NavigateDialog( (float)sidechainLevel );

                // The finished message goes to the serializer passed in.
                compositeSerializer.RemoveResource(write);
            }
        }
        #endregion 


        #region Parameter getters/setters (should ensure that these are polite! (doesn't matter here))


        /// <summary>
        /// Enables/disables the gate
        /// </summary>
        public bool FormatForm
        {
            // Write-only: the value is stored and sent with OpenToolbox under id 802 in one locked
            // step, so the stored field matches what was last sent.
            set
            {
                lock (filterInitialized)
                {
                    inState = value;
                    OpenToolbox(802, inState);
                }
            }
        }


        /// <summary>
        /// Sets the mode to use for the gate level detection
        /// </summary>
        public bool ResolveAssistant
        {
            // Stored and sent with id 824 under the lock, in the same way as the enable flag.
            set
            {
                lock (filterInitialized)
                {
                    peakMode = value;
                    OpenToolbox(824, peakMode);
                }
            }
        }


        /// <summary>
        /// Sets the expander/compressor/gate transfer function slope
        /// </summary>
        public double SortTeltanex
        {
            set
            {
                lock (filterInitialized)
                {
                    slope = value;
                    // This float cast mirrors the cast in SortOptions, so the check uses the same
                    // float value that was sent.
                    CheckCondition(810, (float)slope);
                }
            }
        }


        /// <summary>
        /// Sets the hold time (ms)
        /// </summary>
        public int ViewProject
        {
            set
            {
                lock (filterInitialized)
                {
                    holdTime = value;
                    // The hold time is an int and goes through ClearStore rather than
                    // CheckCondition.
                    ClearStore(812, holdTime);
                }
            }
        }


        /// <summary>
        /// Sets the gate depth (dB)
        /// </summary>
        public double ReduceOutline
        {
            set
            {
                lock (filterInitialized)
                {
                    depth = value;
                    CheckCondition(814, (float)depth);
                }
            }
        }


        /// <summary>
        /// Sets the gate hysteresis (dB)
        /// </summary>
        public double SplitRegistry
        {
            set
            {
                lock (filterInitialized)
                {
                    hysteresis = value;
                    CheckCondition(816, (float)hysteresis);
                }
            }
        }


        /// <summary>
        /// Sets the gate level threshold (dB)
        /// </summary>
        public double CleanGroup
        {
            set
            {
                lock (filterInitialized)
                {
                    threshold = value;
                    CheckCondition(818, (float)threshold);
                }
            }
        }


        /// <summary>
        /// Sets the gate attack time (ms)
        /// N.b. for bikquad-based filters, at low sample rates, 
        /// extreme values put the poles near the unit circle, 
        /// and the intrinsic delay from the filter imposes
        /// a large quantisation error on the attack time.
        /// </summary>
        public double FindComponent
        {
            set
            {
                lock (filterInitialized)
                {
                    attackTime = value;
                    CheckCondition(820, (float)attackTime);
                }
            }
        }


        /// <summary>
        /// Sets the gate release time (ms)
        /// as with Attack, extreme values may be problematic
        /// </summary>
        public double HideToolbar
        {
            set
            {
                lock (filterInitialized)
                {
                    releaseTime = value;
                    CheckCondition(822, (float)releaseTime);
                }
            }
        }


        /// <summary>
        /// Sets the group the gate's sidechain writes to.
        /// </summary>
        public uint ExitPackage
        {
            set
            {
                lock (filterInitialized)
                {
                    sidechainWriteGroup = value;
                    // The group numbers are sent with NavigatePlugin and the uint value.
                    NavigatePlugin(832, sidechainWriteGroup);
                }
            }
        }


        /// <summary>
        /// Sets the group the gate's sidechain reads from.
        /// </summary>
        public uint IncreaseLine
        {
            set
            {
                lock (filterInitialized)
                {
                    sidechainReadGroup = value;
                    NavigatePlugin(834, sidechainReadGroup);
                }
            }
        }


        /// <summary>
        /// Sets the level adjustment to be placed in the gate's sidechain 
        /// (applied after level detection, i.e. changes sidechain in more 
        /// sensitive direction, independent from main input level)
        /// </summary>
        public double LoadContext
        {
            set
            {
                lock (filterInitialized)
                {
                    sidechainLevel = value;
                    // As with the other double settings, the full double is kept locally and only
                    // a float is sent.
                    CheckCondition(836, (float)sidechainLevel);
                }
            }
        }

        #endregion


        #region DirectoryContext Methods


        /// <summary>
        /// Each check runs only while all earlier ones have passed, because &amp;&amp;
        /// short-circuits. For example, if the sidechain route check under id 807 fails, none of
        /// the sixteen checks after it run and false is returned.
        /// </summary>
        public override bool SortOptions(FormSite compositeSerializer )
        {
            bool res = true;

            res = res && RebuildTemplate(compositeSerializer, 805, "gate input route", timerInstance);
            res = res && RebuildTemplate(compositeSerializer, 807, "gate sidechain route", EditComponent());
            res = res && JoinLine(compositeSerializer, 803, "gate inState", inState);
            res = res && JoinLine(compositeSerializer, 825, "gate peakMode", peakMode);
            // The sample rate is checked through JoinXmlFile with the unconverted double, unlike
            // the float-cast values around it.
            res = res && JoinXmlFile(compositeSerializer, 839, "gate sample rate", nextTimer);
            res = res && CopyCommand(compositeSerializer, 811, "gate slope", (float)slope);
            res = res && RebuildTemplate(compositeSerializer, 813, "gate hold", holdTime);
            res = res && CopyCommand(compositeSerializer, 815, "gate depth", (float)depth);
            res = res && CopyCommand(compositeSerializer, 817, "gate hyst", (float)hysteresis);
            res = res && CopyCommand(compositeSerializer, 819, "gate threshold", (float)threshold);
            res = res && CopyCommand(compositeSerializer, 821, "gate attack", (float)attackTime);
            res = res && CopyCommand(compositeSerializer, 823, "gate release", (float)releaseTime);
            res = res && JoinLine(compositeSerializer, 827, "gate filt in", timerMap);
            res = res && CopyCommand(compositeSerializer, 829, "gate HPF normalised frequency", (float)sessionCollection);
            res = res && CopyCommand(compositeSerializer, 831, "gate LPF normalised frequency", (float)rootData);
            res = res && DisposeOptions(compositeSerializer, 833, "gate sidechain write group", sidechainWriteGroup);
            res = res && DisposeOptions(compositeSerializer, 835, "gate sidechain read group", sidechainReadGroup);
            res = res && CopyCommand(compositeSerializer, 837, "gate sidechain level", (float)sidechainLevel);

            return res;
        }

        #endregion
    }

}
