/*
 * A brightness knob setting kept in snapshot storage, plus upgraders that rewrite brightness
 * mementos from older automation versions. The static constructor registers one upgrader per
 * brightness name, and each function's storage is added to the MenuItemType singleton.
 * UpgradeMemento marks originals for removal and, below version 20, queues per-surface clones.
 * UpgradeComplete then removes the marked mementos and adds the clones, so both calls must reach
 * the same upgrader instance in that order.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

#endregion

namespace PRIRORA.AudioServer.Settings
{
    public class BrightnessFunction : RealGenericFunction
    {
        private static readonly string[] defaultLegends = { "Brt" };

        static BrightnessFunction()
        {
            // Registration is keyed by the memento name, so each of the three brightness names
            // gets its own upgrader type and NameToRemove.
            SnapshotStorageGenericStorage.RegisterUpgrader(new SnapshotStorageGenericStorageUpgrader<SurfaceBrightnessMementoUpgrader>(), "SurfaceBrightness");
            SnapshotStorageGenericStorage.RegisterUpgrader(new SnapshotStorageGenericStorageUpgrader<LightsBrightnessMementoUpgrader>(), "LightsBrightness");
            SnapshotStorageGenericStorage.RegisterUpgrader(new SnapshotStorageGenericStorageUpgrader<ScreenBrightnessMementoUpgrader>(), "ScreenBrightness");
        }

        public BrightnessFunction(string name, AssignerRegularity regularity, int regular, int index, RealValueEventArgs initValue, string[] legends = null, double minScaledValue = 0.0, double maxScaledValue = 100.0)
            : base(initValue, 0.0, 100.0, minScaledValue, maxScaledValue, false)
        {
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsReal,
                    legends ?? defaultLegends,
                    this, displayUnits: DisplayUnits.DisplayUnitsUnknown),
                new SnapshotStorageGenericStorage(this, AutoSection.Metering),
                new NoGenericGrouping(this)
                );

            Singleton<global::AudioServer.MenuItemType>.Instance.Add(GenericStorage as SnapshotStorageGenericStorage);
        }

        /// <summary>
        /// Left empty, so a brightness value change sends nothing to hardware from this class.
        /// </summary>
        protected override void UpdateHardware() { }
    }


    /// <summary>
    /// Base for the per-name brightness upgraders; subclasses only set NameToRemove.
    /// </summary>
    public abstract class BrightnessMementoUpgrader : ISnapshotStorageGenericStorageUpgraderElement
    {
        protected BrightnessMementoUpgrader() { }

        /// <summary>
        /// Memento name used for the version 20..23 path-format removal in UpgradeComplete.
        /// </summary>
        protected string NameToRemove { get; set; }

        /// <summary>
        /// Mementos to remove from the snapshot in UpgradeComplete; null until the first one is
        /// marked.
        /// </summary>
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> metersFan;
        /// <summary>
        /// Per-surface clones to add for pre-20 snapshots, filled by InsertMemento.
        /// </summary>
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> mementosUpgraded;

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("BrightnessMementoUpgrader", SourceLevels.Warning);

        /// <summary>
        /// Below version 20, the memento is set to surface 1, cloned for every local and remote
        /// automated surface, and marked for removal. For versions 20..28, the live family marks
        /// local surfaces 2..3 and remote surface 3, and the broadcast family marks local 4..6 and
        /// remote 3..6. From version 29 nothing is marked.
        /// </summary>
        public void UpgradeMemento(int automationVersion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento)
        {
            bool upgraded = false;
            if (automationVersion < 20)
            {
                memento.Regular = 1;
                memento.Regularity = AssignerRegularity.PerLocalAutomatedSurface;
                upgraded = true;

                InsertMemento(memento, AssignerRegularity.PerLocalAutomatedSurface);
                InsertMemento(memento, AssignerRegularity.PerRemoteAutomatedSurface);
            }
            else if (automationVersion < 29)
            {
                if (Options.Options.IsLiveFamily)
                {
                    upgraded =
                        (memento.Regularity == AssignerRegularity.PerLocalAutomatedSurface && (memento.Regular >= 2 && memento.Regular <= 3)) ||
                        (memento.Regularity == AssignerRegularity.PerRemoteAutomatedSurface && memento.Regular == 3);
                }
                else if (Options.Options.IsBroadcastFamily)
                {
                    upgraded =
                        (memento.Regularity == AssignerRegularity.PerLocalAutomatedSurface && (memento.Regular >= 4 && memento.Regular <= 6)) ||
                        (memento.Regularity == AssignerRegularity.PerRemoteAutomatedSurface && (memento.Regular >= 3 && memento.Regular <= 6));
                }
            }

            if (upgraded)
            {
                if (metersFan == null)
                {
                    metersFan = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>();
                }

                metersFan.Add(memento);
            }
        }

        /// <summary>
        /// Removes the marked mementos first, then adds the clones for pre-20 versions. For
        /// versions 20..23 with path-formatter metadata, it instead removes mementos matching an
        /// identity of NameToRemove with Regular and Index set to -1.
        /// </summary>
        public void UpgradeComplete(int automationVersion, ISnapshot snapshot, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
        {
            tracer.TraceInformation("UpgradeComplete: Called with auto version {0} Metadata [{1}]",
                automationVersion, upgradeDowngradeMetadata.AsString());

            if (metersFan != null)
            {
                snapshot.RemoveList(metersFan);
                // Clearing the lists keeps a later call from acting on these mementos again.
                metersFan = null;
            }

            if (automationVersion < 20)
            {
                if (mementosUpgraded != null)
                {
                    snapshot.AddList(mementosUpgraded);
                }

                mementosUpgraded = null;
            }
            else if ((automationVersion < 24) &&
                upgradeDowngradeMetadata != null &&
                upgradeDowngradeMetadata.OfType<PathLib.PathFormatterUpgradeDowngradeMetadata>().Any())
            {
                snapshot.RemoveAllMementosWhichMatchThisMementosIdentity(new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento()
                {
                    Name = NameToRemove, Regular = -1, Regularity = default(AssignerRegularity), Index = -1
                });
            }
        }

        /// <summary>
        /// Adds one clone per surface number in the regularity's Min..Max range, overwriting
        /// Regular and Regularity; for example, Min 1 and Max 2 yields clones for surfaces 1 and 2.
        /// </summary>
        private void InsertMemento(SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento, AssignerRegularity regularity)
        {
            if (mementosUpgraded == null)
            {
                mementosUpgraded = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>();
            }

            for (int i = regularity.Min(); i <= regularity.Max(); i++)
            {
                var mementoClone = (SnapshotStorageGenericStorage.SnapshotGenericStorageMemento)memento.Clone();

                mementoClone.Regular = i;
                mementoClone.Regularity = regularity;
                mementosUpgraded.Add(mementoClone);
            }
        }
    }


    public class SurfaceBrightnessMementoUpgrader : BrightnessMementoUpgrader
    {
        public SurfaceBrightnessMementoUpgrader()
        {
            NameToRemove = "SurfaceBrightness";
        }
    }


    public class LightsBrightnessMementoUpgrader : BrightnessMementoUpgrader
    {
        public LightsBrightnessMementoUpgrader()
        {
            NameToRemove = "LightsBrightness";
        }
    }


    public class ScreenBrightnessMementoUpgrader : BrightnessMementoUpgrader
    {
        public ScreenBrightnessMementoUpgrader()
        {
            NameToRemove = "ScreenBrightness";
        }
    }
}
