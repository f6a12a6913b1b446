/*
 * Holds one DeviceStack per rack ID and registers an "FXRack" console command level whose handlers
 * read their integer arguments from the shared Interp singleton and print to the console. The
 * constructor builds a single TextFileEditor that every rack shares, creates the racks in ID order
 * and then registers the commands, so handlers can index the rack list as soon as they can be
 * called. Slot lookups accept either a rack and element pair or an absolute slot ID; the absolute
 * form is turned into the pair and goes through the same checks. The Show, Set and Block handlers
 * check their input before touching a slot or a type manager, and report the failure instead of
 * throwing.
 */
using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.EffectsRackLib;

namespace AudioServer
{
    /// <summary>
    /// Holds all effects racks and provides the console commands to manage them.
    /// </summary>
    internal class WindowCollection : Singleton<WindowCollection>
    {
        #region constants

        /// <summary>
        /// First ID of effects rack slots
        /// </summary>
        public static readonly int cancelList = AssignerRegularityHelper.Min(AssignerRegularity.PerRackSlot);

        /// <summary>
        /// Last ID of effects rack slots
        /// </summary>
        public static readonly int nodeInitialized = AssignerRegularityHelper.Max(AssignerRegularity.PerRackSlot);

        /// <summary>
        /// First rack ID
        /// </summary>
        public static readonly int reasonAvailable = AssignerRegularityHelper.Min(AssignerRegularity.PerRack);

        /// <summary>
        /// Last rack ID
        /// </summary>
        public static readonly int lastData = AssignerRegularityHelper.Max(AssignerRegularity.PerRack);

        #endregion

        #region private fields
        /// <summary>
        /// Reference to the single instance of TextFileEditor.
        /// </summary>
        private readonly TextFileEditor addressInstance;
        
        /// <summary>
        /// The effects racks contained in this object.
        /// </summary>
        private readonly List<DeviceStack> childVariable = new List<DeviceStack>();
        #endregion
        
        #region constructor

        /// <summary>
        /// Runs once for the singleton and needs no arguments; everything it builds comes from the
        /// rack ID range constants.
        /// </summary>
        public WindowCollection()
        {
            // The TextFileEditor is created before the racks because each DeviceStack is handed
            // this same instance, and PublishWindow later queries it for type managers.
            addressInstance = new TextFileEditor(this);
            // The bounds are inclusive, and racks are added in ascending ID order. This keeps list
            // index equal to rack ID minus reasonAvailable, which QuoteDockingPane relies on. For
            // example, if reasonAvailable were 1 and lastData 4, four racks would be created at
            // indices 0 to 3.
            for (int rack = reasonAvailable; rack <= lastData; ++rack)
            {
                DeviceStack e = new DeviceStack(addressInstance, AssignerRegularity.PerRack, rack);
                childVariable.Add(e);
            }

            // Commands are registered last, so no handler can run before the rack list is filled.
            DeployBuilder();
        }
        #endregion

        #region private functions

        /// <summary>
        /// Called when we're about to pass assigner values to the displays.
        /// </summary>
        private void DeployAssistant()
        {
        }

        #endregion private functions
        
        #region public properties

        /// <summary>
        /// All the effects racks contained in this object, in order of ID.
        /// </summary>
        public IReadOnlyList<DeviceStack> JoinStub => childVariable;

        /// <summary>
        /// Access individual components of the effects racks. One object already exists for
        /// each rack slot, so this returns the object immediately.
        /// </summary>
        /// <param name="nameToken">Rack number</param>
        /// <param name="reasonCount">Slot number</param>
        /// <returns>EffectsRackSlot object or null on invalid input</returns>
        public EffectsRackSlot QuoteDockingPane(int nameToken, int reasonCount)
        {
            EffectsRackSlot r = null;
            // Both checks must pass, otherwise null is returned. An out-of-range rack also skips
            // the list access, which would otherwise throw.
            if ((nameToken >= reasonAvailable) && (nameToken <= lastData))
            {
                // Converts the rack ID to a zero-based list position, following the ordering set
                // up in the constructor.
                DeviceStack rack = childVariable[nameToken - reasonAvailable];
                // The element range comes from DeviceStack's constants and is the same for every
                // rack.
                if ((reasonCount >= DeviceStack.MinEffectIndex) && (reasonCount <= DeviceStack.MaxEffectIndex))
                {
                    r = rack.GetSlot(reasonCount);
                }
            }

            return r;
        }

        /// <summary>
        /// Access individual components of the effects racks. One object already exists for
        /// each rack slot, so this returns the object immediately.
        /// </summary>
        /// <param name="nameToken">Absolute slot index</param>
        /// <returns>EffectsRackSlot object or null on invalid input</returns>
        public EffectsRackSlot QuoteDockingPane(int nameToken)
        {
            EffectsRackSlot r = null;
            // Only the absolute ID range is checked here; the rack and element that EffectsRackMap
            // produces are checked again by the two-argument overload, which returns null if
            // either is out of range.
            if ((nameToken >= cancelList) && (nameToken <= nodeInitialized))
            {
                int rack;
                int element;
                EffectsRackMap.GetRackAndRackElement(nameToken, out rack, out element);
                r = QuoteDockingPane(rack, element);
            }
            return r;
        }
        #endregion

        #region private functions

        /// <summary>
        /// Build command interpreter for this singleton.
        /// </summary>
        private void DeployBuilder()
        {
            // All five commands are grouped under the "FXRack" level with a help text, and the
            // level is added to the interpreter only after every command is attached.
            CmdLevel cl = new CmdLevel("FXRack", "Commands to manage Effects Rack");
            cl.AddCmd(new Cmd("Types", "Shows all effects processing types which can be used in other commands", GenerateNode));
            cl.AddCmd(new Cmd("Formats", "Shows all formats which can be used in other commands", AllocateResource));
            cl.AddCmd(new Cmd("SHow", "<rack> <element> Shows what's currently in specified rack slot", OrderDisk));
            cl.AddCmd(new Cmd("Set", "<rack> <element> <type> <num blocks> <num legs per block> (optionally <formatIndex>) Sets what's currently in specified rack slot", FreeSelection));
            cl.AddCmd(new Cmd("Block", "<type> Shows processing block information for given effect type", PublishWindow));

            Singleton<Interp>.Instance.AddCmd(cl);
        }

        /// <summary>
        /// Shows available Effects Rack types to console.
        /// </summary>
        private void GenerateNode()
        {
            // Prints each enum member's numeric value beside its name. That number is what the Set
            // and Block commands expect as their type argument.
            foreach (EffectsRackType t in Enum.GetValues(typeof(EffectsRackType)))
            {
                Console.WriteLine("{0}: {1}", (int)t, t);
            }
        }

        /// <summary>
        /// Shows available formats to console.
        /// </summary>
        private void AllocateResource()
        {
            // Lists every format; a null or empty list is reported as having no formats.
            List<Format> formats = Format.GetAllFormats();
            if (formats?.Count > 0)
            {
                // The printed index i is the list position that the Set command's optional
                // formatIndex argument selects.
                for (int i = 0; i < formats.Count; ++i)
                {
                    FormatId id = formats[i].GetFormatId();
                    Console.WriteLine("{0}: {1} ({2} components)", i, id.Name, id.NumComponents);
                }
            }
            else
            {
                Console.WriteLine("There are no Formats.");
            }
        }

        /// <summary>
        /// Shows an effects rack slot's allocation to console. 
        /// </summary>
        private void OrderDisk()
        {
            int rack;
            // Arguments are read in command-line order, rack first and then element.
            Singleton<Interp>.Instance.GetInt(out rack);
            int element;
            Singleton<Interp>.Instance.GetInt(out element);

            // Checking the rack and element here with the same bounds as QuoteDockingPane means s
            // below is not null.
            if ((rack < reasonAvailable) || (rack > lastData))
            {
                Console.WriteLine("Rack must be between {0} and {1}", reasonAvailable, lastData);
                return;
            }

            if ((element < DeviceStack.MinEffectIndex) || (element > DeviceStack.MaxEffectIndex))
            {
                Console.WriteLine("Element must be between {0} and {1}", DeviceStack.MinEffectIndex, DeviceStack.MaxEffectIndex);
                return;
            }

            EffectsRackSlot s = QuoteDockingPane(rack, element);
            EffectsRackType type;
            int numBlocks;
            int numPaths;
            // The contents and the master/slave assignment are both read before the NoType check,
            // so an unused slot is still queried through both calls.
            s.DetachVector(out type, out numBlocks, out numPaths);

            AssignerRegularity ma;
            int mai;
            AssignerRegularity sa;
            List<int> sai;
            s.JoinConnection(out ma, out mai, out sa, out sai);

            // An empty slot prints a single line and skips all the block and DSP details.
            if (type == EffectsRackType.NoType)
            {
                Console.WriteLine("Slot not currently in use");
                return;
            }

            Console.WriteLine("Currently type {0}, using {1} block(s), giving {2} signal path(s). Format ID: {3}", type, numBlocks, numPaths, s.InsertIcon() == null ? "none" : s.InsertIcon().ToString());
            Console.WriteLine("  Master block {0} {1}", ma, mai);
            Console.Write("  Slave block(s) {0}", sa);
            foreach (int i in sai)
            {
                Console.Write(" {0}", i);
            }
            Console.WriteLine();

            // Reports whether DSP is allocated, the same LoadMenuItem flag that CommandResolver
            // uses to decide whether to report any DSP usage.
            Console.WriteLine("  DSP {0}", s.LoadMenuItem ? "allocated" : "NOT ALLOCATED");

            int numInputLegs;
            int numOutputLegs;
            // Returns the per-block DSP IDs, the per-leg output and meter feed slots, and the
            // input and output leg counts used below.
            s.UncheckMemory(out int?[] dspIds, out int[] dspOut, out int[] dspInMeter, out int[] dspOutMeter, out numInputLegs, out numOutputLegs);

            Console.Write("  DSP block number(s):");
            foreach (int?id in dspIds)
            {
                // A DSP block with no ID is printed as -1.
                Console.Write(" {0}", id ?? -1);
            }
            Console.WriteLine();

            Console.WriteLine("  {0} input meter blocks, {1} output meter blocks.", numInputLegs, numOutputLegs);

            Console.WriteLine("  Per leg data:");
            // Each per-leg value is left-aligned in a six-character column, so the three rows line
            // up leg by leg.
            Console.Write("    DSP output slots        ");
            foreach (int o in dspOut)
            {
                Console.Write("{0,-6}", o);
            }

            Console.WriteLine();

            Console.Write("    Input meter feed slots  ");
            foreach (int f in dspInMeter)
            {
                Console.Write("{0,-6}", f);
            }

            Console.WriteLine();

            Console.Write("    Output meter feed slots ");
            foreach (int f in dspOutMeter)
            {
                Console.Write("{0,-6}", f);
            }

            Console.WriteLine();
        }

        /// <summary>
        /// Sets an effects rack slot to a given allocation.
        /// </summary>
        private void FreeSelection()
        {
            int rack;
            Singleton<Interp>.Instance.GetInt(out rack);
            int element;
            Singleton<Interp>.Instance.GetInt(out element);

            if ((rack < reasonAvailable) || (rack > lastData))
            {
                Console.WriteLine("Rack must be between {0} and {1}", reasonAvailable, lastData);
                return;
            }

            if ((element < DeviceStack.MinEffectIndex) || (element > DeviceStack.MaxEffectIndex))
            {
                Console.WriteLine("Element must be between {0} and {1}", DeviceStack.MinEffectIndex, DeviceStack.MaxEffectIndex);
                return;
            }

            EffectsRackSlot s = QuoteDockingPane(rack, element);

            // The type is read as a raw integer and validated only after the format has been
            // parsed.
            int type;
            Singleton<Interp>.Instance.GetInt(out type);
            int numBlocks;
            Singleton<Interp>.Instance.GetInt(out numBlocks);
            int numInputLegsPerBlock;
            Singleton<Interp>.Instance.GetInt(out numInputLegsPerBlock);

            FormatId formatId;
            // The format index is optional. If reading it fails, the exception is caught and the
            // slot is set with no format.
            try
            {
                int formatIndex;
                Singleton<Interp>.Instance.GetInt(out formatIndex);

                List<Format> formats = Format.GetAllFormats();
                if (formats != null && formatIndex >= 0 && formatIndex < formats.Count)
                {
                    formatId = formats[formatIndex].GetFormatId();
                }
                else
                {
                    // An out-of-range index only prints a warning; the slot is still set, with a
                    // null format.
                    Console.WriteLine("Format index {0} out of range - there are {1} format(s)", formatIndex, formats == null ? 0 : formats.Count);
                    formatId = null;
                }
            }
            catch (Exception)
            {
                formatId = null;
            }

            // Rejects numbers that do not match any enum member, so the cast below always yields a
            // defined type.
            if (!Enum.IsDefined(typeof(EffectsRackType), type))
            {
                Console.WriteLine("Type {0} is not a valid rack entry type. Use TYPES command to see valid entries", type);
                return;
            }

            EffectsRackType t = (EffectsRackType) type;

            // The slot decides whether the allocation succeeds; its boolean result is reported
            // with the rack, element and type.
            bool r = s.DisconnectGroup(t, numBlocks, numInputLegsPerBlock, formatId);

            Console.WriteLine("{0} slot {1}.{2} to type {3}", r ? "Succeeded in setting" : "Failed to set", rack, element, t);
        }

        /// <summary>
        /// Shows information on a specific rack type.
        /// </summary>
        private void PublishWindow()
        {
            int type;
            Singleton<Interp>.Instance.GetInt(out type);

            if (!Enum.IsDefined(typeof(EffectsRackType), type))
            {
                Console.WriteLine("Type {0} is not a valid rack entry type. Use TYPES command to see valid entries", type);
                return;
            }

            EffectsRackType t = (EffectsRackType) type;
            // The false argument is passed to SortStream; a null result is reported as no manager
            // or blocks existing yet for that type.
            SelectionHelper m = addressInstance.SortStream(t, false);
            if (m == null)
            {
                Console.WriteLine("No TypeManager or blocks have yet been created for {0}", t);
                return;
            }

            // Prints the created, used and maximum master and slave counts, each taken from its
            // own SelectionHelper query.
            Console.WriteLine("Type {0}: Created {1} master(s), {2} slave(s); used {3} master(s), {4} slave(s); max {5} master(s), {6} slave(s).",
                t, m.ExtractSolution(), m.ReplaceResource(), m.DisconnectFunction(), m.CheckEmulator(), m.CloneStub(), m.ReplaceVector());
        }

        #endregion private functions
    }
}
