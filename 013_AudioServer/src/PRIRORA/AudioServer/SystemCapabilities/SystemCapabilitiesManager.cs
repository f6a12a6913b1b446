using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.SystemCapabilities
{
    /// <summary>
    /// The system's capabilities, set up by the server's first start step before any later step
    /// reads them: the system model and the switches that change it.
    /// </summary>
    public class SystemCapabilitiesManager
    {
        private SystemCapabilitiesManager()
        {
            // The model switches live on through their subscription to the model's ModelChanged.
            new global::AudioServer.DockingPaneEditor(Singleton<SystemModel>.Instance);
        }

        /// <summary>
        /// Raised when the number of regulars of a regularity the system allows in use changes.
        /// </summary>
        public event EventHandler<AssignerRegularityEventArgs> LimitedNumRegularsChanged;

        /// <summary>
        /// Raised when the number of regulars of a regularity the DSP resources allow changes.
        /// </summary>
        public event EventHandler<AssignerRegularityEventArgs> DspLimitedNumRegularsChanged;

        /// <summary>
        /// How many regulars of <paramref name="regularity"/> the system allows in use: every regular the
        /// regularity has (NetworkTypes' ranges file gives the counts; no file gives a lower limit).
        /// </summary>
        public int LimitedNumRegulars(AssignerRegularity regularity)
        {
            return regularity.NumRegulars();
        }

        /// <summary>
        /// How many regulars of <paramref name="regularity"/> the DSP resources allow: every regular the
        /// regularity has, as for <see cref="LimitedNumRegulars"/>.
        /// </summary>
        public int DspLimitedNumRegulars(AssignerRegularity regularity)
        {
            return regularity.NumRegulars();
        }

        /// <summary>
        /// True while the console is in interop mode (cross-model showfile compatibility), which
        /// the interop manager enters and leaves through this class before its own state follows.
        /// </summary>
        public bool InInteropMode { get; private set; }

        public void EnterInteropMode()
        {
            InInteropMode = true;
        }

        public void ExitInteropMode()
        {
            InInteropMode = false;
        }

        /// <summary>
        /// The settings file that gives the I/O each live model fits: "model.regularity = regular, ..." a line,
        /// '#' starting a comment (no file of this version holds the models' I/O tables).
        /// </summary>
        public const string LiveIoAvailabilityFileName = "LiveIoAvailability.cfg";

        private readonly Lazy<Dictionary<Model, Dictionary<AssignerRegularity, HashSet<int>>>> liveIoAvailabilities =
            new Lazy<Dictionary<Model, Dictionary<AssignerRegularity, HashSet<int>>>>(ReadLiveIoAvailabilities);

        /// <summary>
        /// The I/O the live model fits, from the settings file (in the config folder, else the copy beside this
        /// assembly); a model the file leaves out fits none.
        /// </summary>
        public LiveIoAvailability GetLiveIoAvailability(Model model)
        {
            Dictionary<AssignerRegularity, HashSet<int>> regulars;
            return new LiveIoAvailability(liveIoAvailabilities.Value.TryGetValue(model, out regulars)
                ? regulars : new Dictionary<AssignerRegularity, HashSet<int>>());
        }

        private static Dictionary<Model, Dictionary<AssignerRegularity, HashSet<int>>> ReadLiveIoAvailabilities()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(SystemCapabilitiesManager).Assembly.Location), LiveIoAvailabilityFileName);
            if (SystemFilePaths.ProductFileStructureKnown && File.Exists(Path.Combine(SystemFilePaths.ConfigFileDir, LiveIoAvailabilityFileName)))
            {
                path = Path.Combine(SystemFilePaths.ConfigFileDir, LiveIoAvailabilityFileName);
            }
            var availabilities = new Dictionary<Model, Dictionary<AssignerRegularity, HashSet<int>>>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length != 2) continue;
                string[] key = setting[0].Trim().Split('.');
                var model = (Model)Enum.Parse(typeof(Model), key[0]);
                if (!availabilities.ContainsKey(model)) availabilities[model] = new Dictionary<AssignerRegularity, HashSet<int>>();
                availabilities[model][(AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), key[1])] =
                    new HashSet<int>(setting[1].Split(',').Select(regular => int.Parse(regular.Trim())));
            }
            return availabilities;
        }
    }
}
