/*
 * Holds one gate block's parameters and keeps the DSP copy in step with them in three ways.
 * QuoteServer loads local defaults, IncreaseSelection sends every field in one command, and each
 * write-only property stores one field and sends only that field with its own command code.
 * InsertDeployment passes each value, with a code and a label, to the base class check methods and
 * reports whether all of them succeeded. IncreaseSelection and every setter hold the uriCache
 * lock, so a single-field update never interleaves with a full push.
 */
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using System.Collections.Generic;

namespace AudioEngine
{
	// Gate settings
	public class ActivatorSettings : TemplateEventArgs, ToolboxDesigner, OutlineContext
	{
		/// <summary>
		/// Default for reasonEnabled, loaded by QuoteServer and sent in the full push;
		/// InsertDeployment checks it under the "gate sample rate" label.
		/// </summary>
		public const double activePropStore = 99999d;

		/// <summary>
		/// Hands the factory, the block number, a fixed set of command codes and the list {2, 3} to
		/// the base class, then loads defaults; QuoteServer only assigns fields, so the DSP gets
		/// them when IncreaseSelection runs.
		/// </summary>
		public ActivatorSettings(XmlFileFactory factory, int number) :
			base(factory,
				 number,
				 804,
				 806,
                 826,
                 828,
                 830,
                 838,
                 5312,
                 5536,
                 new List<int>
				{
				  2,
				  3
				 }
				)
		{
			QuoteServer();
		}

		/// <summary>
		/// Restores every gate field to its default without sending anything; IncreaseSelection
		/// pushes the defaults out. Both sidechain groups default to this block's own
		/// ExtractTeltanex number.
		/// </summary>
		public override void QuoteServer()
		{
			propStoreSet = 0;
		    syncObjectSet = 0;

            inState = false;
            peakMode = false;
            reasonEnabled = activePropStore;
            slope = 0;
            hold = 0;
            depth = 0;
            hyst = 0;
            threshold = 0;
            attackTime = 0;
            releaseTime = 0;
            logToken = false;
            valuesInitialized = 1;
            reasonInstance = 1;
            sidechainWriteGroup = (uint)ExtractTeltanex;
            sidechainReadGroup = (uint)ExtractTeltanex;
            auxValue = 0;
        }

	    /// <summary>
	    /// Sends the whole gate state as command 800: the block number as header, then every field
	    /// in a fixed order that is the message layout, so adding or moving a field shifts what the
	    /// receiver reads at each position. Most doubles are narrowed to float on the way out, and
	    /// holding the lock stops a setter from changing a field partway through the message.
	    /// </summary>
	    public override void IncreaseSelection()
	    {
	        lock (uriCache)
	        {
	            PageProvider command = PageProvider.ReplaceDeployment(800, 8192);

	            // Add header
	            command.ExtractPackage(ExtractTeltanex);

	            command.DeployAspect(inState);
	            command.ExtractPackage(propStoreSet);
	            // RemoveActivator supplies the sidechain route here; InsertDeployment checks the
	            // same value with code 807.
	            command.ExtractPackage(RemoveActivator());
	            command.DeployAspect(peakMode);
	            command.SplitProject(reasonEnabled);
	            command.SearchMenu((float)slope);
	            // hold is an int and goes out through the int writer, as the hold setter sends it.
	            command.ExtractPackage(hold);
	            command.SearchMenu((float)depth);
	            command.SearchMenu((float)hyst);
	            command.SearchMenu((float)threshold);
	            command.SearchMenu((float)attackTime);
	            command.SearchMenu((float)releaseTime);
	            command.DeployAspect(logToken);
	            command.SearchMenu((float)valuesInitialized);
	            command.SearchMenu((float)reasonInstance);
	            command.ResolveFile(sidechainWriteGroup);
	            command.ResolveFile(sidechainReadGroup);
	            command.SearchMenu((float)auxValue);
	            command.CloseEmulator();
	            sessionCache.QuoteDeployment(command, false);
	        }
	    }

        /// <summary>
        /// Every setter below follows one pattern: under the uriCache lock it stores the value,
        /// then sends only that field with its own code, so a change reaches the DSP at once
        /// without a full push. There are no getters, and the last value set lives only in the
        /// private field.
        /// </summary>
        public bool ListNetwork
		{
			set
			{
                lock (uriCache)
                {
					inState = value;
					OrderTextFile(802, inState);
				}
			}
		}

	    public bool ShowMethod
	    {
	        set
	        {
	            lock (uriCache)
                {
					peakMode = value;
					OrderTextFile(824, peakMode);
                }
	        }
	    }

	    /// <summary>
	    /// Stored as double but sent as float, so precision beyond float never reaches the DSP;
	    /// InsertDeployment checks the same float cast.
	    /// </summary>
	    public double TestStore
	    {
	        set
	        {
	            lock (uriCache)
                {
                    slope = value;
					CloseTeltanex(810, (float)slope);
                }
	        }
	    }

        public int BatchBuildForm
        {
            set
            {
                lock (uriCache)
                {
                    hold = value;
                    IncreaseBitmap(812, hold);
                }
            }
        }

	    public double InsertClient
	    {
	        set
	        {
	            lock (uriCache)
                {
					depth = value;
					CloseTeltanex(814, (float)depth);
                }
	        }
	    }

	    public double DisableMethod
	    {
	        set
	        {
	            lock (uriCache)
                {
					hyst = value;
					CloseTeltanex(816, (float)hyst);
                }
	        }
	    }

	    public double UnregisterDialog
	    {
	        set
	        {
	            lock (uriCache)
                {
					threshold = value;
					CloseTeltanex(818, (float)threshold);
                }
	        }
	    }

	    public double RemoveControl
	    {
	        set
	        {
	            lock (uriCache)
                {
					attackTime = value;
					CloseTeltanex(820, (float)attackTime);
                }
	        }
	    }

	    public double ChangeAspect
	    {
	        set
	        {
	            lock (uriCache)
                {
					releaseTime = value;
					CloseTeltanex(822, (float)releaseTime);
                }
	        }
	    }

	    /// <summary>
	    /// The sidechain group setters send unsigned values with ProcessProcess; a value set here
	    /// replaces the block number that QuoteServer loaded as the default.
	    /// </summary>
	    public uint UpdateMethod
	    {
	        set
	        {
	            lock (uriCache)
                {
					sidechainWriteGroup = value;
					ProcessProcess(832, sidechainWriteGroup);
                }
	        }
	    }

	    public uint ChangeCondition
	    {
	        set
	        {
	            lock (uriCache)
                {
					sidechainReadGroup = value;
					ProcessProcess(834, sidechainReadGroup);
				}
	        }
	    }

	    public double ReplaceAddin
	    {
	        set
	        {
	            lock (uriCache)
                {
					auxValue = value;
					CloseTeltanex(836, (float)auxValue);
                }
	        }
	    }
		
		/// <summary>
		/// The checks run in sequence with short-circuit &amp;&amp;, so the first failure stops the
		/// rest. For example, if the slope check fails, hold through the read group are never
		/// checked and the result is false. Each check code is one above a code this class sends
		/// with or passes to its base, such as 811 here for slope's 810.
		/// </summary>
		public override bool InsertDeployment()
	    {
	        bool ok = true;
		    ok = ok && CopyPath(805, "gate input route", propStoreSet);
            ok = ok && CopyPath(807, "gate sidechain route", RemoveActivator());
            ok = ok && OpenPackage(803, "gate inState", inState);
            ok = ok && OpenPackage(825, "gate peakMode", peakMode);
            ok = ok && CleanAspect(839, "gate sample rate", reasonEnabled);
            ok = ok && GenerateMethod(811, "gate slope", (float)slope);
            ok = ok && CopyPath(813, "gate hold", hold);
            ok = ok && GenerateMethod(815, "gate depth", (float)depth);
            ok = ok && GenerateMethod(817, "gate hyst", (float)hyst);
            ok = ok && GenerateMethod(819, "gate threshold", (float)threshold);
            ok = ok && GenerateMethod(821, "gate attack", (float)attackTime);
            ok = ok && GenerateMethod(823, "gate release", (float)releaseTime);
            ok = ok && OpenPackage(827, "gate filt in", logToken);
            ok = ok && GenerateMethod(829, "gate HPF normalised frequency", (float)valuesInitialized);
            ok = ok && GenerateMethod(831, "gate LPF normalised frequency", (float)reasonInstance);
            ok = ok && EditComponent(833, "gate sidechain write group", sidechainWriteGroup);
            ok = ok && EditComponent(835, "gate sidechain read group", sidechainReadGroup);

		    return ok;
		}
		
		// New property values
		private bool inState;
		private bool peakMode;
		private double slope;
		private int hold;
        private double depth;
        private double hyst;
        private double threshold;
        private double attackTime;
        private double releaseTime;
        private uint sidechainWriteGroup;
        private uint sidechainReadGroup;
        private double auxValue;
	}
}
