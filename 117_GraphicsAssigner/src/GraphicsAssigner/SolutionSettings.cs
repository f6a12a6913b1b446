/*
 * Singleton that owns the master focus fader path function and clears the focus when the
 * "Overview" store no longer holds the focused path. SelectPartition must be called before any
 * overview change: it creates the function and subscribes to the store. The nested function
 * accepts paths that are not slave paths, displays them and marks them unsaved. As a project item
 * it saves and loads the last displayed path, and it clears to no path.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using Project;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    public class SolutionSettings : Singleton<SolutionSettings>
    {
        /// <summary>
        /// A shared "no path" value, sent to clear the focus.
        /// </summary>
        static readonly RegularityRegularValueEventArgs noPath = new RegularityRegularValueEventArgs(AssignerRegularity.kNone, 0);

        private QueueOptions overviewOptions;
        FocusFaderPathFunction focusFaderPath;

        /// <summary>
        /// Does nothing. All setup waits for SelectPartition.
        /// </summary>
        public SolutionSettings()
        { }

        public void SelectPartition()
        {
            focusFaderPath = new SolutionSettings.FocusFaderPathFunction(
                "FocusFaderPath");

            // If the store is missing or is not a QueueOptions, the result is null and the next
            // line throws NullReferenceException.
            overviewOptions = Singleton<DeviceServerLayout>.Instance.DeployStore("Overview") as QueueOptions;
            overviewOptions.handlerDisposed += new DiskFactoryServerLayout(OnOverviewChanged);
        }

        private void OnOverviewChanged(int first, int second)
        {
            // Null when nothing has been displayed yet or the last value is not a path, and then
            // the check is skipped.
            RegularityRegularValueEventArgs path = focusFaderPath.LastDisplayedValue as RegularityRegularValueEventArgs;
            if (path == null || overviewOptions == null)
            {
                return;
            }
            // A result of -1 for this path clears the focus fader path on displays. Any other
            // result keeps it.
            if (overviewOptions.SaveMenu(0, path.Regular, path.Regularity) == -1)
            {
                focusFaderPath.SendToDisplays(noPath);
            }
        }

        private sealed class FocusFaderPathFunction : AssignerFunction, IProjectItem
        {
            private const int MajorVersion = 1;
            private const int MinorVersion = 1;

            private static readonly SeverityTraceSource trace = new SeverityTraceSource("FocusFaderPath", true);

            /// <summary>
            /// Set by Input and cleared only through ClearUnsavedDataFlag. Load and Clear leave it
            /// unchanged.
            /// </summary>
            private bool unsavedData;

            public FocusFaderPathFunction(string name)
                : base(name, AssignerRegularity.kMaster, 0, 0, DisplayAs.kLongName, null,
                       InputValidity.kInputOutputValid, OutputValidity.kAlwaysValid)
            {
                // Registers for binary and Lz4 data-contract saving only when a client exists.
                // Without one, the item is never saved.
                if (Singleton<StubProviderServerLayout>.Instance.Client != null)
                {
                    Singleton<StubProviderServerLayout>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.kBinarySerialization);
                    Singleton<StubProviderServerLayout>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type> { typeof(FocusFaderPathMemento) });
                }
            }

            protected override void Input(ValueEventArgs e)
            {
                RegularityRegularValueEventArgs path = e as RegularityRegularValueEventArgs;
                // Skipping a value equal to the one already shown keeps repeats from marking the
                // data unsaved.
                if (path == null || path.Equals(LastDisplayedValue))
                {
                    return;
                }
                if (AssignerRegularityHelper.IsSlaveRegularity(path.Regularity))
                {
                    // It doesn't make sense to allow the path of a slave to become the
                    // focus fader path.
                    return;
                }
                SendToDisplays(path);

                unsavedData = true;
            }

            #region IProjectItem Members

            string IProjectItem.Name()
            {
                return "FocusFaderPath";
            }

            string IProjectItem.FileName()
            {
                // The file name is the same as the item name.
                return (this as IProjectItem).Name();
            }

            int IProjectItem.DataMajorVersion()
            {
                return MajorVersion;
            }

            int IProjectItem.DataMinorVersion()
            {
                return MinorVersion;
            }

            bool IProjectItem.UnsavedData()
            {
                return unsavedData;
            }

            void IProjectItem.ClearUnsavedDataFlag()
            {
                unsavedData = false;
            }

            void IProjectItem.Save(out ProjectItemMemento memento)
            {
                FocusFaderPathMemento pathMemento = new FocusFaderPathMemento()
                {
                    Path = LastDisplayedValue as RegularityRegularValueEventArgs,
                };
                IProjectItem item = this;
                // The memento records the current unsaved flag along with the path.
                memento = new ProjectItemMemento(pathMemento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
            }

            void IProjectItem.Load(ProjectItemMemento memento)
            {
                if (memento == null || memento.Memento == null)
                {
                    // A missing memento throws rather than leaving the current path in place.
                    throw new NullReferenceException("Memento is null.");
                }
                FocusFaderPathMemento pathMemento = memento.Memento as FocusFaderPathMemento;
                if (pathMemento == null)
                {
                    throw new InvalidCastException(
                        String.Format("Memento is of type {0}, but expected {1}.", memento.Memento.GetType(), typeof(FocusFaderPathMemento))
                        );
                }
                // A null path is saved when the last value was not a path, and loading it keeps
                // the current display.
                if (pathMemento.Path == null)
                {
                    return;
                }
                // Load skips the slave and repeat checks that Input makes, and does not mark the
                // data unsaved.
                SendToDisplays(pathMemento.Path);
            }

            void IProjectItem.WaitForLoadCompletion()
            {
            }
            void IProjectItem.Clear()
            {
                SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.kNone, 0));
            }

            bool IProjectItem.CheckValidDataVersion(int majorVersion)
            {
                // Accepts any major version up to the current one, for example 0 or 1 but not 2.
                // The minor version is not checked.
                return majorVersion <= (this as IProjectItem).DataMajorVersion();
            }

            #endregion
        }

    }

}
