namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Names of the assigner regularities, for display and for hashing function ids.
    /// </summary>
    public static class AssignerRegularityHelper
    {
        /// <summary>
        /// The regularity's label in displays and logs.
        /// </summary>
        public static string Label(this AssignerRegularity regularity)
        {
            return regularity.ToString();
        }

        /// <summary>
        /// The regularity's label where there is room for a long one; the enum names are already
        /// whole words, so it is the same as Label.
        /// </summary>
        public static string LongLabel(this AssignerRegularity regularity)
        {
            return Label(regularity);
        }

        /// <summary>
        /// The regularity's name as hashed into a function id; a member keeps it while the enum
        /// is renumbered, so ids hash alike across versions.
        /// </summary>
        public static string HashName(AssignerRegularity regularity)
        {
            return regularity.ToString();
        }

        /// <summary>
        /// Whether the regularity only mirrors a master one (PerSlaveRackMeter, and the DSP-side regularity of a
        /// master one, whose paths 013's DiskLoader.FindPath finds in the master's pool: see GetMasterRegularity);
        /// a master's reset passes on to such slaves.
        /// </summary>
        public static bool IsSlaveRegularity(this AssignerRegularity regularity)
        {
            return regularity == AssignerRegularity.PerSlaveRackMeter || GetMasterRegularity(regularity) != AssignerRegularity.NotSet;
        }

        /// <summary>
        /// Whether the regularity is a master one: a path regularity that has a DSP-side regularity
        /// beside it (PerChan and PerDspChan, PerAux and PerDspAux, ...), whose blocks are its
        /// slaves.
        /// </summary>
        public static bool IsMasterRegularity(this AssignerRegularity regularity)
        {
            var name = regularity.ToString();
            return name.StartsWith("Per") && !name.StartsWith("PerDsp")
                && System.Enum.IsDefined(typeof(AssignerRegularity), "PerDsp" + name.Substring(3));
        }

        /// <summary>
        /// The master regularity of a DSP-side one (PerDspChan gives PerChan, see IsMasterRegularity);
        /// NotSet for any other regularity.
        /// </summary>
        public static AssignerRegularity GetMasterRegularity(this AssignerRegularity regularity)
        {
            var name = regularity.ToString();
            AssignerRegularity master;
            return name.StartsWith("PerDsp") && System.Enum.TryParse("Per" + name.Substring(6), out master)
                && master.IsMasterRegularity() ? master : AssignerRegularity.NotSet;
        }

        /// <summary>
        /// The slave (DSP-side) regularity of a master one (PerChan gives PerDspChan), the inverse of
        /// GetMasterRegularity; NotSet for any other regularity.
        /// </summary>
        public static AssignerRegularity GetSlaveRegularity(this AssignerRegularity regularity)
        {
            return regularity.IsMasterRegularity()
                ? (AssignerRegularity)System.Enum.Parse(typeof(AssignerRegularity), "PerDsp" + regularity.ToString().Substring(3))
                : AssignerRegularity.NotSet;
        }

        /// <summary>
        /// The first regular of the regularity. Only the DAW control MIDI ports and DAW channels,
        /// the Blacklight ports, the ipMIDI ports and the layers and banks of the channel tiles have a
        /// whole range that the code gives: one regular per MIDI port (Constants.Sizes.NumMidiPorts) and its DAW,
        /// from 1, one per channel of those ports (Constants.Sizes.NumDawChannelsPerMidiPort each), from 0, and
        /// the ports of a DSP unit, the ipMIDI ports, the MADI buffer cards, a tile's layers and a layer's banks from 1
        /// (and so do the effects racks and rack slots, whose counts the ranges file gives);
        /// the console's functions and its tiles' bays count from regular 0 too, and the surface's strips
        /// from 1, twelve a bay. The counts the code does not give (the bays, the console's paths, VCAs,
        /// ...) are read from the ranges file (RangesFileName); Max throws for a regularity it leaves out.
        /// </summary>
        public static int Min(this AssignerRegularity regularity)
        {
            // Blacklight ports are numbered from 1 (a port's index on its DSP unit's backplane is 0 or 1),
            // and so are a tile's layers, a layer's banks and ipMIDI ports (port 1 on the first ipMIDI UDP port).
            // The surface's strips are numbered from 1 too, twelve a bay (the channel tile's strip regulars),
            // and the local MADI buffer cards (a card's index plus one, as their functions are addressed),
            // and the effects racks and rack slots (EffectsRackMap's 1-based slots; 253's FXRackInfo lists Min to Max),
            // and the production automation controller paths (013's ServerService: control = slot + 1),
            // and the solo buses (SoloFeedHelpers: a solo bus's regular, 1 or 2, is its bus number),
            // and the automix groups (013's automix member: its 1-based group function value is the group's regular).
            // and the signal switchers (253's menu lists manager keeps an Input B item for each of groups 1 to 4).
            // and the network I/O (Dante) cards (109's IOSetupGroups addresses its one card as regular 1).
            // and the internal I/O units (253's LocalIOViewModel: InternalA is regular 1, InternalB 2).
            // and the matrices (117's matrix assigners and 109's MatrixManager look up layers "Matrix1" to "MatrixN").
            // and the effects loop (033's FX loop controller: BulkIOFamilyController names its one range from regular 1).
            // and the DAW control MIDI ports and their DAWs (013's ServerTable: DAW control port n is ipMIDI port n).
            // and the AFL and PFL buses (013's GroupResolver and WindowManager take their formatted paths, which ServerSite makes from 1).
            // and the local and remote automated surfaces (013's quick links make a link per surface from 1, the first local one the default).
            // and the aux, stem and master buses and their dry paths (013's DirectoryContext routes to every regular of a destination
            // bus, Min to Max, and asks the path store for its formatted path, which ServerSite makes from 1).
            return regularity == AssignerRegularity.PerBlacklightCard || regularity == AssignerRegularity.PerLayer
                || regularity == AssignerRegularity.PerBank || regularity == AssignerRegularity.PerIpMidiPort
                || regularity == AssignerRegularity.PerStrip || regularity == AssignerRegularity.PerMadiCard
                || regularity == AssignerRegularity.PerRack || regularity == AssignerRegularity.PerRackSlot
                || regularity == AssignerRegularity.PerControllerChan || regularity == AssignerRegularity.PerControllerMaster
                || regularity == AssignerRegularity.PerSoloBus || regularity == AssignerRegularity.PerAutoMixGroup
                || regularity == AssignerRegularity.PerSignalSwitcher
                || regularity == AssignerRegularity.PerNetworkIOCard || regularity == AssignerRegularity.PerEffectsLoop
                || regularity == AssignerRegularity.PerInternalIO || regularity == AssignerRegularity.PerMatrix
                || regularity == AssignerRegularity.PerDawControlMidiPort || regularity == AssignerRegularity.PerControlledDaw
                || regularity == AssignerRegularity.PerAflBus || regularity == AssignerRegularity.PerPflBus
                || regularity == AssignerRegularity.PerLocalAutomatedSurface || regularity == AssignerRegularity.PerRemoteAutomatedSurface
                || regularity == AssignerRegularity.PerAux || regularity == AssignerRegularity.PerDryAux
                || regularity == AssignerRegularity.PerStem || regularity == AssignerRegularity.PerDryStem
                || regularity == AssignerRegularity.PerMaster || regularity == AssignerRegularity.PerDryMaster ? 1 : 0;
        }

        /// <summary>
        /// The last regular of the regularity (see Min).
        /// </summary>
        public static int Max(this AssignerRegularity regularity)
        {
            return Min(regularity) + RegularCount(regularity) - 1;
        }

        /// <summary>
        /// Every regular of the regularity, from Min to Max.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> AllRegulars(this AssignerRegularity regularity)
        {
            return System.Linq.Enumerable.Range(Min(regularity), NumRegulars(regularity));
        }

        /// <summary>
        /// How many regulars the regularity has.
        /// </summary>
        public static int NumRegulars(this AssignerRegularity regularity)
        {
            return Max(regularity) - Min(regularity) + 1;
        }

        /// <summary>
        /// The position of the regular in the regularity's range (0 for Min).
        /// </summary>
        public static int ToIndex(this AssignerRegularity regularity, int regular)
        {
            return regular - Min(regularity);
        }

        /// <summary>
        /// The regular at the position in the regularity's range (Min for 0), the inverse of ToIndex.
        /// </summary>
        public static int ToRegular(this AssignerRegularity regularity, int index)
        {
            return index + Min(regularity);
        }

        /// <summary>
        /// The dry counterpart of a path regularity (PerAux gives PerDryAux); a regularity with no
        /// dry form, or one already dry, is returned as it is.
        /// </summary>
        public static AssignerRegularity ToDry(this AssignerRegularity regularity)
        {
            switch (regularity)
            {
                case AssignerRegularity.PerChan: return AssignerRegularity.PerDryChan;
                case AssignerRegularity.PerAux: return AssignerRegularity.PerDryAux;
                case AssignerRegularity.PerStem: return AssignerRegularity.PerDryStem;
                case AssignerRegularity.PerMaster: return AssignerRegularity.PerDryMaster;
                default: return regularity;
            }
        }

        /// <summary>
        /// The path regularity of a dry one (PerDryAux gives PerAux); any other regularity is
        /// returned as it is.
        /// </summary>
        public static AssignerRegularity FromDry(this AssignerRegularity regularity)
        {
            switch (regularity)
            {
                case AssignerRegularity.PerDryChan: return AssignerRegularity.PerChan;
                case AssignerRegularity.PerDryAux: return AssignerRegularity.PerAux;
                case AssignerRegularity.PerDryStem: return AssignerRegularity.PerStem;
                case AssignerRegularity.PerDryMaster: return AssignerRegularity.PerMaster;
                default: return regularity;
            }
        }

        /// <summary>
        /// The dry counterpart of a path regularity, or the path regularity of a dry one (PerAux and
        /// PerDryAux give each other); null for a regularity with neither (109's bay groups page the
        /// full and dry busses by it).
        /// </summary>
        public static AssignerRegularity? ToOrFromDry(this AssignerRegularity regularity)
        {
            AssignerRegularity other = regularity.ToDry();
            if (other == regularity)
                other = regularity.FromDry();
            return other == regularity ? (AssignerRegularity?)null : other;
        }

        /// <summary>
        /// Whether the regular lies in the regularity's range (see Min); a regularity whose range
        /// no file gives takes any regular.
        /// </summary>
        public static bool IsRegularValid(AssignerRegularity regularity, int regular)
        {
            if (regularity != AssignerRegularity.PerDawControlMidiPort && regularity != AssignerRegularity.PerDawChan &&
                regularity != AssignerRegularity.PerIpMidiPort)
            {
                return true;
            }

            return regular >= regularity.Min() && regular <= regularity.Max();
        }

        /// <summary>
        /// Whether the regularity has any regulars: a range the code or the ranges file gives, of one
        /// regular or more (060's display names take only these into their reverse lookup).
        /// </summary>
        public static bool AnyValidRegulars(AssignerRegularity regularity)
        {
            try
            {
                return RegularCount(regularity) > 0;
            }
            catch (System.ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        private static int RegularCount(AssignerRegularity regularity)
        {
            // A DAW for each MIDI port: the DAW control block starts port n on DAW n.
            if (regularity == AssignerRegularity.PerDawControlMidiPort || regularity == AssignerRegularity.PerControlledDaw)
            {
                return Constants.Sizes.NumMidiPorts;
            }

            if (regularity == AssignerRegularity.PerDawChan)
            {
                return Constants.Sizes.NumMidiPorts * Constants.Sizes.NumDawChannelsPerMidiPort;
            }

            if (regularity == AssignerRegularity.PerBlacklightCard)
            {
                return Constants.Sizes.NumBlacklightPortsPerDspUnit;
            }

            if (regularity == AssignerRegularity.PerLayer)
            {
                return Constants.Sizes.NumLayersPerTile;
            }

            if (regularity == AssignerRegularity.PerBank)
            {
                return Constants.Sizes.NumBanksPerLayer;
            }

            if (regularity == AssignerRegularity.PerIpMidiPort)
            {
                return Constants.Sizes.NumIpMidiPorts;
            }

            if (regularity == AssignerRegularity.PerMadiCard)
            {
                return Constants.Sizes.NumMadiBufferCards;
            }

            if (regularity == AssignerRegularity.PerStrip)
            {
                // A channel tile's bay holds its strips (bay index * 12 + 1 to + 12), so the strips
                // end where the bays do.
                return RegularCount(AssignerRegularity.PerBay) * Constants.Sizes.NumStripsPerLiveTile;
            }
            int count;
            if (ConfiguredCounts.Value.TryGetValue(regularity, out count))
            {
                return count;
            }
            throw new System.ArgumentOutOfRangeException(nameof(regularity), regularity,
                "No regular range is known for this regularity.");
        }

        /// <summary>
        /// The settings file that gives the regular counts the code does not (the console's paths, bays,
        /// VCAs, ...): one "regularity = count" a line, '#' starting a comment.
        /// </summary>
        public const string RangesFileName = "AssignerRegularityRanges.cfg";

        /// <summary>
        /// The ranges file in the config folder (SystemFilePaths.ConfigFileDir), else the copy that ships
        /// beside this assembly.
        /// </summary>
        public static string RangesFilePath
        {
            get { return ConfigFilePath(RangesFileName); }
        }

        private static string ConfigFilePath(string fileName)
        {
            if (PRIRORA.UtilsLib.SystemFilePaths.ProductFileStructureKnown)
            {
                string configured = System.IO.Path.Combine(PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir, fileName);
                if (System.IO.File.Exists(configured))
                {
                    return configured;
                }
            }
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(AssignerRegularityHelper).Assembly.Location), fileName);
        }

        private static readonly System.Lazy<System.Collections.Generic.Dictionary<AssignerRegularity, int>> ConfiguredCounts =
            new System.Lazy<System.Collections.Generic.Dictionary<AssignerRegularity, int>>(ReadConfiguredCounts);

        private static System.Collections.Generic.Dictionary<AssignerRegularity, int> ReadConfiguredCounts()
        {
            var counts = new System.Collections.Generic.Dictionary<AssignerRegularity, int>();
            foreach (string line in System.IO.File.ReadAllLines(RangesFilePath))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length == 2)
                {
                    counts[(AssignerRegularity)System.Enum.Parse(typeof(AssignerRegularity), setting[0].Trim())] = int.Parse(setting[1].Trim());
                }
            }
            return counts;
        }

        /// <summary>
        /// Every regularity, in the enum's numeric order.
        /// </summary>
        public static AssignerRegularity[] AllAssignerRegularities { get; } =
            (AssignerRegularity[])System.Enum.GetValues(typeof(AssignerRegularity));

        /// <summary>
        /// The settings file that names the regularities the snapshot filters filter (the code gives no such set):
        /// one regularity a line, '#' starting a comment.
        /// </summary>
        public const string AutomationFilterableFileName = "AutomationFilterableRegularities.cfg";

        private static readonly System.Lazy<System.Collections.Generic.HashSet<AssignerRegularity>> AutomationFilterableSet =
            new System.Lazy<System.Collections.Generic.HashSet<AssignerRegularity>>(() =>
                new System.Collections.Generic.HashSet<AssignerRegularity>(
                    System.Linq.Enumerable.Select(
                        System.Linq.Enumerable.Where(
                            System.Linq.Enumerable.Select(System.IO.File.ReadAllLines(ConfigFilePath(AutomationFilterableFileName)), line => line.Split('#')[0].Trim()),
                            name => name.Length > 0),
                        name => (AssignerRegularity)System.Enum.Parse(typeof(AssignerRegularity), name))));

        /// <summary>
        /// Whether snapshots and scenes filter the regularity (see AutomationFilterableFileName).
        /// </summary>
        public static bool AutomationFilterable(this AssignerRegularity regularity)
        {
            return AutomationFilterableSet.Value.Contains(regularity);
        }

        public static AssignerRegularity[] AllAutomationFilterableAssignerRegularities
        {
            get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(AllAssignerRegularities, AutomationFilterable)); }
        }

        /// <summary>
        /// Whether the regularity is a dry (direct output) path one: PerDryChan ... PerDryVca and
        /// their DSP-side regularities.
        /// </summary>
        public static bool IsDry(this AssignerRegularity regularity)
        {
            var name = regularity.ToString();
            return name.StartsWith("PerDry") || name.StartsWith("PerDspDry");
        }
    }
}
