using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace USBTiles {
    /// <summary>
    /// Stuff associated with the user interface to a device
    /// </summary>
    public abstract class ConnectionDictionaryAspectToken : StoreSettingsAspectToken {
        /// <summary>
        /// The user interface bar levels in dBFS full scale.  Ordered from smallest to biggest.
        /// </summary>
        protected readonly double[] variableDisposed;
        /// <summary>
        ///     Latest user interface parameters for the meter bars.
        /// </summary>
        protected MeterFormatConverter.SingleMeterBarInfo managerPosition;
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionDictionaryAspectToken" /> class.
        /// </summary>
        /// <param name="queryID">The widget's name.</param>
        /// <param name="activeFont">Widget usage type.</param>
        /// <param name="sessionCache">Network node number.</param>
        /// <param name="uriHandle">Module type.</param>
        /// <param name="pathCache">The widget.</param>
        /// <param name="uriCache">The bar levels in dBFS, in ascending order.</param>
        protected ConnectionDictionaryAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneServiceAspectToken pathCache, double[] uriCache) : base(queryID, activeFont, sessionCache, uriHandle, pathCache) {
            // The widget registers with the shared instance before the level table is stored.
            Singleton<BuilderSettingsAspectToken>.Instance.ShowMenuItem(this);
            variableDisposed = uriCache;
        }
        /// <summary>
        /// Process data from sources.
        /// </summary>
        /// <param name="e">Source data.</param>
        public override void Prepare(PrepareEventArgs e) {
            MeterPrepareEventArgs enew = e as MeterPrepareEventArgs;
            if (enew != null && enew.NumMeterSources != 0) {
                // Only the first processed bar entry is kept. No sources, or arguments of another
                // type, clear it, and ChangeToolbar then blanks the widget.
                managerPosition = MeterFormatConverter.ProcessPrepareData(1, enew)[0];
                return;
            }
            managerPosition = null;
        }
        /// <summary>
        /// Stock method to change the widget's display representation
        /// </summary>
        public virtual void ChangeToolbar() { }
        /// <summary>
        /// Returns the number of elements in the sorted <paramref name="queryID" /> that are not greater than <paramref name="activeFont" />.
        /// </summary>
        /// <param name="queryID">Ordered sets of floating point values</param>
        /// <param name="activeFont">The sought value</param>
        /// <returns>The shifted binary search index.</returns>
        protected static ushort ResolveRegistry(double[] queryID, double activeFont) {
            // An exact match at index i returns i + 1, and a miss returns the insertion point. For
            // example, with {-20, -14, -10, -6, -3}, -14 gives 2 and -12 gives 2.
            int idx = Array.BinarySearch(queryID, activeFont);
            if (idx >= -1) ++idx;
            else idx = ~idx;
            return (ushort)idx;
        }
    }
    /// <summary>
    /// Subclass of <see cref="ConnectionDictionaryAspectToken" /> that generates user interface messages to light
    /// as many columns user interface LEDs as determined by audio levels
    /// </summary>
    public class AddinLoaderAspectToken : ConnectionDictionaryAspectToken {
        private const MeterDisplayType displayType = MeterDisplayType.factory;
        private const double floorDb = -43;
        private double levelDb;
        private bool overload;
        private readonly ushort overloadGate;
        private long lastTimestamp;
        /// <summary>
        /// Initializes a new instance of the <see cref="AddinLoaderAspectToken" /> class.
        /// </summary>
        /// <param name="queryID">The widget's name.</param>
        /// <param name="activeFont">Widget usage type.</param>
        /// <param name="sessionCache">Network node number.</param>
        /// <param name="uriHandle">Module type.</param>
        /// <param name="pathCache">The widget.</param>
        public AddinLoaderAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneServiceAspectToken pathCache) : base(queryID, activeFont, sessionCache, uriHandle, pathCache, levelsDb) {
            levelDb = floorDb;
            overload = false;
            // The subtraction binds before the shift, so with 14 levels this is bit 13, the top
            // LED, kept for overload.
            overloadGate = (ushort)(1 << levelsDb.Length - 1);
        }
        private static readonly double[] levelsDb =
            new[] {
                -42, -36, -30, -24, -20, -18, -15, -12, -9, -6, -3, -2, -1,
                0.0
            };
        private static readonly double minLinear = Math.Pow(10, 0.05 * levelsDb.Min());
        private static readonly double maxLinear = Math.Pow(10, 0.05 * levelsDb.Max());
        /// <summary>
        /// Process data from sources.
        /// </summary>
        /// <param name="e">Source data.</param>
        public override void Prepare(PrepareEventArgs e) {
            base.Prepare(e);
            // Each new set of sources restarts the smoothed level at the floor.
            levelDb = floorDb;
        }
        /// <summary>
        /// Gets the level gate count.
        /// </summary>
        public static int FreeActivator { get { return levelsDb.Length; } }
        /// <summary>
        /// Stock method to change the widget's display representation
        /// </summary>
        public override void ChangeToolbar() {
            if (managerPosition == null) {
                ((PaneServiceAspectToken)messageToken).DeployIcon = 0;
                return;
            }
            double maxHold = floorDb;
            double maxSum = floorDb;
            List<MeterEntry> list = managerPosition.MeterEntries;
            overload = false;
            foreach (MeterEntry me in list) {
                double[] levels = MenuTable.ExitXmlFile(me.MeterNum, me.MeterType);
                double valueHold;
                if (Double.IsNaN(levels[0]) || levels[0] <= 0) valueHold = floorDb;
                else {
                    double v = levels[0];
                    // Readings below the lowest level are pushed just under it, so the dB value
                    // falls below -42 and no level LEDs light.
                    if (v < minLinear) v = minLinear - 1E-9;
                    else if (v > maxLinear) v = maxLinear;
                    valueHold = 20 * Math.Log10(v);
                }
                // A sum that is zero, negative or NaN counts as the floor. This value drives only
                // the single peak LED.
                double valueSum = Double.IsNaN(levels[1]) || levels[1] <= 0 ? floorDb : 20 * Math.Log10(levels[1]);
                maxHold = Math.Max(maxHold, valueHold);
                maxSum = Math.Max(maxSum, valueSum);
                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                if (!overload) overload = MenuTable.SearchComponent(me.MeterNum, me.MeterType);
            }
            {
                var now = Stopwatch.GetTimestamp();
                // On the first call lastTimestamp is 0, so dt is very large. The clamp below then
                // makes the level jump straight to the target.
                var dt = (now - lastTimestamp) / (double)Stopwatch.Frequency;
                lastTimestamp = now;
                {
                    bool forward = (maxHold >= levelDb);
                    {
                        double speedDbPerSec = MenuConverter.ShowDatabase(forward, levelDb, displayType);
                        speedDbPerSec *= dt;
                        // The step is limited to the remaining distance, so the smoothed level
                        // never overshoots maxHold in either direction.
                        if (forward) speedDbPerSec = Math.Min(speedDbPerSec, maxHold - levelDb);
                        else speedDbPerSec = Math.Max(speedDbPerSec, maxHold - levelDb);
                        levelDb += speedDbPerSec;
                        {
                            // This lights a solid run from the bottom. For example, -12 dB covers
                            // 8 levels (-42 to -12), giving 0xFF. At most 14 bits are used, which
                            // fits a ushort.
                            ushort levelGates = (ushort)((1 << ResolveRegistry(variableDisposed, levelDb)) - 1);
                            {
                                // Only the LED of the highest level not above the sum is added.
                                // When the sum is below -42, t is -1 and nothing is added.
                                int t = ResolveRegistry(variableDisposed, maxSum) - 1;
                                if (t >= 0) levelGates |= (ushort)(1 << t);
                                if (overload) levelGates |= overloadGate;
                                ((PaneServiceAspectToken)messageToken).DeployIcon = levelGates;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Subclass of <see cref="ConnectionDictionaryAspectToken" /> that generates user interface messages to light
    /// as many rows of widget LEDs as determined by the return loss
    /// </summary>
    public class ResourceSetAspectToken : ConnectionDictionaryAspectToken {
        private const double floorDb = 0;
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceSetAspectToken" /> class.
        /// </summary>
        /// <param name="queryID">The widget's name.</param>
        /// <param name="activeFont">Widget usage type.</param>
        /// <param name="sessionCache">Network node number.</param>
        /// <param name="uriHandle">Module type.</param>
        /// <param name="pathCache">The widget.</param>
        public ResourceSetAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneServiceAspectToken pathCache) : base(queryID, activeFont, sessionCache, uriHandle, pathCache, levelsDb) { }
        private static readonly double[] levelsDb = new double[] {-20, -14, -10, -6, -3};
        /// <summary>
        /// Gets the level gate count.
        /// </summary>
        public static int FreeActivator { get { return levelsDb.Length; } }
        /// <summary>
        /// Stock method to change the widget's display representation
        /// </summary>
        public override void ChangeToolbar() {
            if (managerPosition == null) {
                ((PaneServiceAspectToken)messageToken).DeployIcon = 0;
                return;
            }
            double minval = 0;
            List<MeterEntry> list = managerPosition.MeterEntries;
            foreach (MeterEntry me in list) {
                double val = MenuTable.UncheckAction(me.MeterNum, me.MeterType);
                // NaN, non-positive readings and the value 9 all count as 0 dB, which gives no
                // gates.
                double dbval = Double.IsNaN(val) || val == 9 || val <= 0 ? 0 : 20 * Math.Log10(val);
                minval = Math.Min(minval, dbval);
            }
            {
                // minval is never above 0, so the lowest levels reached are cleared and all higher
                // bits are set. For example, -12 dB covers 2 levels, giving ~0b11 = 0xFFFC.
                ushort levelGates = (ushort)((1 << ResolveRegistry(variableDisposed, minval)) - 1);
                levelGates = (ushort)~levelGates;
                ((PaneServiceAspectToken)messageToken).DeployIcon = levelGates;
            }
        }
    }
    /// <summary>
    /// Subclass of <see cref="ConnectionDictionaryAspectToken" /> that generates user interface messages to light
    /// as many rows of widget LEDs as determined by the meter values
    /// </summary>
    public class ClientScopeAspectToken : ConnectionDictionaryAspectToken {
        private const double floorDb = 0;
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientScopeAspectToken" /> class.
        /// </summary>
        /// <param name="queryID">The widget's name.</param>
        /// <param name="activeFont">Widget usage type.</param>
        /// <param name="sessionCache">Network node number.</param>
        /// <param name="uriHandle">Module type.</param>
        /// <param name="pathCache">The widget.</param>
        public ClientScopeAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneServiceAspectToken pathCache) : base(queryID, activeFont, sessionCache, uriHandle, pathCache, levelsDb) { }
        private static readonly double[] levelsDb = new double[] {-20, -14, -10, -6, -3};
        /// <summary>
        /// Gets the level gate count.
        /// </summary>
        public static int FreeActivator { get { return levelsDb.Length; } }
        /// <summary>
        /// Stock method to change the widget's display representation
        /// </summary>
        public override void ChangeToolbar() {
            if (managerPosition == null) {
                ((PaneServiceAspectToken)messageToken).DeployIcon = 0;
                return;
            }
            double minval = 0;
            List<MeterEntry> list = managerPosition.MeterEntries;
            foreach (MeterEntry me in list) {
                double val = MenuTable.UncheckAction(me.MeterNum, me.MeterType);
                double dbval = Double.IsNaN(val) || val <= 0 ? 0 : 20 * Math.Log10(val);
                minval = Math.Min(minval, dbval);
            }
            {
                // This uses the same inversion as the return-loss bar, except that readings of 9
                // are converted normally here.
                ushort levelGates = (ushort)((1 << ResolveRegistry(variableDisposed, minval)) - 1);
                levelGates = (ushort)~levelGates;
                ((PaneServiceAspectToken)messageToken).DeployIcon = levelGates;
            }
        }
    }
}
