/*
 * A singleton that owns the master selected path and the text functions showing its number and
 * regularity. SelectPartition must run first, because it builds the two number texts, the two
 * regularity texts and the MasterSelectedPathFunction that holds the lists, then subscribes to the
 * "Overview" store. Path values reach MasterSelectedPathFunction.Input, which displays them and
 * pushes them to every text function. It also saves and restores the path as a project item. When
 * the overview changes and SaveMenu no longer finds the displayed path, everything is reset to the
 * None/0 path.
 */
using Project;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace GraphicsAssigner
{
    public class IconServiceServerLayout : Singleton<IconServiceServerLayout>
    {
        /// <summary>
        /// Client-side id of the master selected path function. It is passed to the
        /// MasterSelectedPathFunction constructor and exposed through DisposeCommand.
        /// </summary>
        private static readonly NetworkFunctionId masterSelectedPathId
          = new NetworkFunctionId("MasterSelectedPath",
          AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.Client);

        /// <summary>
        /// Shared None/0 value used to reset the master path and its text functions in
        /// OnOverviewChanged.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs noPath =
          new RegularityRegularValueEventArgs(AssignerRegularity.None, 0);

        public static NetworkFunctionId DisposeCommand
        {
            get
            {
                return masterSelectedPathId;
            }
        }

        /// <summary>
        /// Null until SelectPartition runs. OnOverviewChanged checks for null before using it.
        /// </summary>
        private QueueOptions overviewOptions;

        private MasterSelectedPathFunction masterSelectedPath;
        private List<PathNumberTextFunction> pathNumberTexts;
        private List<RegularityTextFunction> regularityTexts;

        public IconServiceServerLayout() : base()
        {
        }

        public void SelectPartition()
        {
            // Two number texts for the same path: the short one shows "{0}" or "-", and the long
            // one shows "{0:000}" or "---". For example, display number 7 gives "7" and "007".
            pathNumberTexts = new List<PathNumberTextFunction>()
            {
              new PathNumberTextFunction("MasterSelectedPathShortFormatRegular",
              "{0}", "-"),
              new PathNumberTextFunction("MasterSelectedPathLongFormatRegular",
              "{0:000}", "---")
            };

            regularityTexts = new List<RegularityTextFunction>()
            {
              new RegularityTextFunction("MasterSelectedPathShortFormatRegularity", false),
              new RegularityTextFunction("MasterSelectedPathLongFormatRegularity", true)
            };

            // Built after both lists because the constructor keeps references to these same list
            // instances and updates their items in Input, Load and Clear.
            masterSelectedPath = new MasterSelectedPathFunction(pathNumberTexts, regularityTexts);

            overviewOptions = Singleton<DeviceServerLayout>.Instance.DeployStore("Overview") as QueueOptions;
            // Subscribed last, so the handler can rely on masterSelectedPath and both lists
            // already existing.
            overviewOptions.handlerDisposed += OnOverviewChanged;
        }

        /// <summary>
        /// The first and second arguments are not used. The check uses only the path last displayed
        /// by the master function, and does nothing if no path has been displayed or the
        /// subscription is not set up.
        /// </summary>
        private void OnOverviewChanged(int first, int second)
        {
            RegularityRegularValueEventArgs path =
              masterSelectedPath.LastDisplayedValue as RegularityRegularValueEventArgs;
            if (path == null || overviewOptions == null)
            {
                return;
            }
            // A result of -1 resets the master display and all text functions to None/0.
            // SendToDisplays is called directly rather than through Input, so the equality check
            // is skipped and unsavedData is left unchanged.
            if (overviewOptions.SaveMenu(0, path.Regular, path.Regularity) == -1)
            {
                masterSelectedPath.SendToDisplays(noPath);

                foreach (PathNumberTextFunction numberText in pathNumberTexts)
                {
                    numberText.SetPath(noPath.Regularity, noPath.Regular);
                }

                foreach (RegularityTextFunction labelText in regularityTexts)
                {
                    labelText.SourceRegularity = noPath.Regularity;
                }
            }
        }

        /// <summary>
        /// Assigner function that receives the master selected path value and sends it to displays.
        /// </summary>
        private sealed class MasterSelectedPathFunction : AssignerFunction, IProjectItem
        {
            /// <summary>
            /// These are the outer singleton's list instances, so the outer class and this function
            /// update the same text functions.
            /// </summary>
            private readonly List<PathNumberTextFunction> pathNumberTexts;
            private readonly List<RegularityTextFunction> regularityTexts;

            /// <summary>
            /// Save file minor version number
            /// </summary>
            private const int MinorVersion = 1;

            /// <summary>
            /// Major version number of the master selected path save data;
            /// minor increments don't invalidate old version files,
            /// major increments do.
            /// </summary>
            private const int MajorVersion = 1;

            /// <summary>
            /// Set only by Input. Load and Clear change the displayed path without marking it
            /// unsaved, and ClearUnsavedDataFlag resets it.
            /// </summary>
            private bool unsavedData;

            public MasterSelectedPathFunction(List<PathNumberTextFunction> numberTexts,
              List<RegularityTextFunction> labelTexts)
              : base(IconServiceServerLayout.masterSelectedPathId, DisplayAs.Regular22,
                     null, InputValidity.FullyValid)
            {
                pathNumberTexts = numberTexts;
                regularityTexts = labelTexts;

                // Registration with the project client and its LZ4 data-contract serialization for
                // MasterSelectedPathMemento happens only when a client exists. Without one, this
                // item is not registered with any client.
                if (Singleton<StubProviderServerLayout>.Instance.Client != null)
                {
                    Singleton<StubProviderServerLayout>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.Serializable);

                    Singleton<StubProviderServerLayout>.Instance.Client.AddDataContractLz4Serialization(
                      this,
                      new List<Type> { typeof(MasterSelectedPathMemento) }
                    );
                }
            }

            private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MasterSelectedPath", true);

            /// <summary>
            /// Values that are not paths are ignored. A path equal to LastDisplayedValue is also
            /// ignored, so resending the same path neither redisplays it nor marks the project
            /// unsaved.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                RegularityRegularValueEventArgs path = e as RegularityRegularValueEventArgs;
                if (path == null)
                {
                    return;
                }
                if (path.Equals(LastDisplayedValue))
                {
                    return;
                }
                SendToDisplays(path);

                unsavedData = true;

                foreach (PathNumberTextFunction numberText in pathNumberTexts)
                {
                    numberText.SetPath(path.Regularity, path.Regular);
                }

                foreach (RegularityTextFunction labelText in regularityTexts)
                {
                    labelText.SourceRegularity = path.Regularity;
                }
            }


            #region IProjectItem members

            /// <summary>
            /// The same string is used as the item name and, through FileName, as its file name.
            /// </summary>
            string IProjectItem.Name()
            {
                return "MasterSelectedPath";
            }

            string IProjectItem.FileName()
            {
                return ((IProjectItem)this).Name();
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

            /// <summary>
            /// Path is null if nothing has been displayed yet or the last displayed value is not a
            /// path. The memento records the current unsaved flag together with major and minor
            /// version 1.
            /// </summary>
            void IProjectItem.Save(out ProjectItemMemento memento)
            {
                var saved = new MasterSelectedPathMemento()
                {
                    Path = LastDisplayedValue as RegularityRegularValueEventArgs
                };
                IProjectItem item = this;
                memento = new ProjectItemMemento(saved, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
            }

            /// <summary>
            /// A missing memento only logs a warning and leaves the current path in place. A
            /// memento with no payload, or a payload of the wrong type, throws. A saved null Path
            /// also leaves the current state unchanged.
            /// </summary>
            void IProjectItem.Load(ProjectItemMemento memento)
            {
                if (memento == null)
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "No project data for project item {0}", ((IProjectItem)this).Name());
                    return;
                }

                if (memento.Memento == null)
                {
                    throw new System.NullReferenceException("Memento is null.");
                }

                MasterSelectedPathMemento saved = memento.Memento as MasterSelectedPathMemento;

                if (saved == null)
                {
                    throw new System.InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", memento.Memento.GetType(), typeof(MasterSelectedPathMemento)));
                }

                if (saved.Path == null)
                {
                    return;
                }

                // A saved path whose regularity IsSlaveRegularity reports as slave is not
                // restored. None/0 is displayed in its place.
                RegularityRegularValueEventArgs path = AssignerRegularityHelper.IsSlaveRegularity(saved.Path.Regularity)
                        ? new RegularityRegularValueEventArgs(AssignerRegularity.None, 0)
                        : saved.Path;
                SendToDisplays(path);

                foreach (PathNumberTextFunction numberText in pathNumberTexts)
                {
                    numberText.SetPath(path.Regularity, path.Regular);
                }

                foreach (RegularityTextFunction labelText in regularityTexts)
                {
                    labelText.SourceRegularity = path.Regularity;
                }
            }

            void IProjectItem.WaitForLoadCompletion()
            {
            }

            /// <summary>
            /// Resets the master path and all text functions to None/0, the same reset
            /// OnOverviewChanged performs, without touching unsavedData.
            /// </summary>
            void IProjectItem.Clear()
            {
                RegularityRegularValueEventArgs path = new RegularityRegularValueEventArgs(AssignerRegularity.None, 0);
                SendToDisplays(path);

                foreach (PathNumberTextFunction numberText in pathNumberTexts)
                {
                    numberText.SetPath(path.Regularity, path.Regular);
                }

                foreach (RegularityTextFunction labelText in regularityTexts)
                {
                    labelText.SourceRegularity = path.Regularity;
                }
            }

            /// <summary>
            /// Accepts any version up to MajorVersion. With MajorVersion 1, versions 0 and 1 return
            /// true and 2 returns false.
            /// </summary>
            bool IProjectItem.CheckValidDataVersion(int version)
            {
                return version <= ((IProjectItem)this).DataMajorVersion();
            }

            #endregion
        }

        /// <summary>
        /// Same logic as ActionAttributeServerLayout, with SetPath storing the path. Each instance
        /// subscribes to MapChanged when constructed.
        /// </summary>
        private class PathNumberTextFunction : AssignerFunction
        {
            private readonly string numberFormat;
            private readonly string emptyText;

            private AssignerRegularity regularity;
            private int regular;
            /// <summary>
            /// Starts at -1 to match the initial noPathText value, so a first lookup of -1 sends
            /// nothing.
            /// </summary>
            private int displayNumber = -1;

            public PathNumberTextFunction(string name,
              string format, string noPathText)
              : base(name, AssignerRegularity.Regular, 0, 0,
                     DisplayAs.Text, new TextValueEventArgs(noPathText))
            {
                numberFormat = format;
                emptyText = noPathText;
                PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
            }

            protected override void Input(ValueEventArgs e)
            {
            }

            public void SetPath(AssignerRegularity pathRegularity, int pathRegular)
            {
                regularity = pathRegularity;
                regular = pathRegular;
                UpdateDisplay();
            }

            private void OnMapChanged(object sender,
              AssignerRegularityEventArgs args)
            {
                // Only map changes for the stored regularity trigger a lookup. UpdateDisplay then
                // sends text only if the number actually changed.
                if (args.Regularity == regularity)
                {
                    UpdateDisplay();
                }
            }

            /// <summary>
            /// Updates the text display based on the source regularity and path number.
            /// </summary>
            private void UpdateDisplay()
            {
                // -1 from the viewer means there is no number to show, so emptyText is sent
                // instead.
                int number = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
                if (displayNumber == number)
                {
                    return;
                }
                displayNumber = number;
                SendToDisplays(displayNumber != -1
                    ? new TextValueEventArgs(string.Format(numberFormat, displayNumber))
                    : new TextValueEventArgs(emptyText));
            }
        }

        /// <summary>
        /// Same logic as ConfigManagerServerLayout, with the regularity set through
        /// SourceRegularity and the initial text being the short label of None.
        /// </summary>
        private class RegularityTextFunction : AssignerFunction
        {
            private readonly bool useLongLabel;
            private AssignerRegularity regularity;

            public RegularityTextFunction(string name, bool longLabel)
              : base(name, AssignerRegularity.Regular, 0, 0,
                     DisplayAs.Text, new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.None)))
            {
                useLongLabel = longLabel;
            }

            protected override void Input(ValueEventArgs e)
            {
            }


            public AssignerRegularity SourceRegularity
            {
                set
                {
                    // Assigning the same regularity again sends nothing. The master function
                    // assigns it on every accepted path, so an unchanged regularity does not
                    // resend the label.
                    if (regularity != value)
                    {
                        regularity = value;
                        UpdateDisplay();
                    }
                }
            }

            /// <summary>
            /// Updates the text display based on the source regularity.
            /// </summary>
            private void UpdateDisplay()
            {
                string label = useLongLabel
                    ? AssignerRegularityHelper.LongLabel(regularity)
                    : AssignerRegularityHelper.Label(regularity);
                SendToDisplays(new TextValueEventArgs(label));
            }
        }
    }
}
