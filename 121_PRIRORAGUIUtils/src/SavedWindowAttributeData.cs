using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// A singleton to save the location and size of the main application widow to 
    /// a file, and to fetch it again from that file.
    /// </summary>
    public class SavedWindowAttributeData
    {
        /// <summary>
        /// The description of the data being saved.
        /// Note that this class is serialized to a file using XML, using the default functions.
        /// </summary>
        public class WindowAttributesMemento : FileSerializableObject<WindowAttributesMemento>
        {
            /// <summary>
            /// The parameterless constructor is needed for XML deserialisation.
            /// </summary>
            public WindowAttributesMemento() { }

            /// <summary>
            /// Files at version 1 hold no usable Style; LoadFromFile substitutes MaximizedStyle for
            /// them.
            /// </summary>
            public int FileVersion { get; set; }

            public WindowStyle Style { get; set; }

            public WindowState State { get; set; }

            public double Top { get; set; }

            public double Left { get; set; }

            public double Width { get; set; }

            public double Height { get; set; }
        }

        #region private data
        /// <summary>
        /// The current version of the saved window attributes file
        /// </summary>
        private const int RequiredFileVersion = 2;

        private const double MaximizedPosition = 0.0;

        private const double MaximizedSize = 0.0;

        private const WindowStyle MaximizedStyle = WindowStyle.SingleBorderWindow;

        private readonly SeverityTraceSource trace;
        private readonly string FilePath;

        private int FileVersion;
        private double myWidth;
        private double myHeight;
        private WindowState myState;
        private WindowState savedState;
        private WindowStyle savedStyle;
        private double savedTop;
        private double savedLeft;
        private double savedWidth;
        private double savedHeight;
        #endregion

        /// <summary>
        /// The one instance of this singleton.
        /// </summary>
        private static SavedWindowAttributeData theInstance = null;

        /// <summary>
        /// Creates the single instance of the window attributes saved with this application.
        /// </summary>
        /// <param name="trace">trace to build trace source from for this module's internal use</param>
        /// <param name="systemStartSequencerId">System Start Sequencer Id</param>
        public SavedWindowAttributeData(SeverityTraceSource trace, string systemStartSequencerId)
        {
            // Only one instance may exist, because the constructor also sets the static instance.
            PriroraAssert.Assert(theInstance == null, "SavedWindowAttributeData already created, only 1 can be created");

            this.trace = trace;
            // The file name is prefixed with the sequencer id, so each id keeps its own file in
            // the config directory.
            FilePath = Path.Combine(SystemFilePaths.ConfigFileDir, systemStartSequencerId + "SavedWindowAttributeData.xml");
            theInstance = this;
        }

        /// <summary>
        /// The instance property of this singleton.
        /// </summary>
        /// <exception cref="T:PRIRORA.UtilsLib.PriroraAssert.PriroraAssertionFailure">Thrown when the instance is not yet
        /// created.</exception>
        public static SavedWindowAttributeData TheSavedWindowAttributeData
        {
            get 
            {
                PriroraAssert.Assert(theInstance != null, "It's only valid to call instance after it has been created.");
                return theInstance;
            }
        }
        #region Accessors

        public WindowState State { get { return savedState; } }

        public WindowStyle Style { get { return savedStyle; } }

        public double Top { get { return savedTop; } }

        public double Left { get { return savedLeft; } }

        public double Width { get { return savedWidth; } }

        public double Height { get { return savedHeight; } }
        #endregion

        #region Persistency methods

        public void SetDefaults(double defaultHeight, double defaultWidth, WindowState defaultState)
        {
            myHeight = defaultHeight;
            myWidth = defaultWidth;
            // A minimised default is stored as Normal, so a reset never reopens the window
            // minimised.
            myState = defaultState == WindowState.Minimized ? WindowState.Normal : defaultState;
        }

        /// <summary>
        /// Attempts to load the last attributes saved to file.
        /// </summary>
        /// <returns><see langword="true"/> if successful.
        /// Otherwise, the attributes are unchanged.  Failures are most likely because the file is not yet created.</returns>
        public bool LoadWindowAttributes()
        {
            // On failure the saved values keep their previous contents, which are zeros if nothing
            // was loaded or saved.
            return LoadFromFile() != null;
        }

        public void SaveWindowAttributes(double top, double left, double width, double height, WindowState state, WindowStyle style)
        {
			// A minimised window is saved as Normal, so the next session never starts minimised.
			state = state == WindowState.Minimized ? WindowState.Normal : state;
			// Writes only when something differs from the values last loaded or saved, so repeated
			// calls with the same values do not touch the file.
			if (!(savedTop.Equals(top)
                && savedLeft.Equals(left)
                && savedWidth.Equals(width)
                && savedHeight.Equals(height)
                && savedState.Equals(state)
                && savedStyle.Equals(style)))
            {
                // Windows reports a minimised window at about -32000,-32000. That position is
                // stored as 0,0 so the window reopens on screen.
                if ((top <= -32000) && (left <= -32000))
                {
                    left = top = 0;
                }
                var saveMe = new WindowAttributesMemento
                {
                    FileVersion = RequiredFileVersion,
                    Top = top,
                    Left = left,
                    Width = width,
                    Height = height,
                    State = state,
                    Style = style
                };
                DoSave(saveMe);
            }
        }

        public void ResetToDefaults()
        {
            // Uses the size and state given to SetDefaults; before SetDefaults is called these are
            // 0 and Normal.
            SaveWindowAttributes(MaximizedPosition, MaximizedPosition, myWidth, myHeight, myState, MaximizedStyle);
        }

        #endregion

        #region file I/O

        private WindowAttributesMemento LoadFromFile()
        {
            try
            {
                // Read attributes from file
                WindowAttributesMemento result = null;
                // A missing file is logged as verbose and yields null without throwing.
                if (File.Exists(FilePath))
                {
                    result = (WindowAttributesMemento)WindowAttributesMemento.DeserializeViaXmlSerializer(FilePath);
                    //store in memory for latter comparison
                    FileVersion = result.FileVersion;
                    savedTop = result.Top;
                    savedLeft = result.Left;
                    savedWidth = result.Width;
                    savedHeight = result.Height;
                    savedState = result.State;
                    // Version 1 files predate the style field, so the default style is used for
                    // them.
                    if (FileVersion == 1)
                    {
                        savedStyle = MaximizedStyle;

                    }
                    else
                    {
                        savedStyle = result.Style;
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "ConnectionNameMemento: the file path \"" + FilePath + "\" was not found");
                }

                return result;
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("ConnectionNameMemento: failed to load from file {0}", e));
                return null;
            }
        }

        private void DoSave(WindowAttributesMemento data)
        {
            try
            {
                // The in-memory copy is updated only after a successful write. After a failed save
                // the next call still sees a difference and tries again.
                WindowAttributesMemento.SerializeViaXmlSerializer(data, FilePath);
                
                //store locally
                FileVersion = data.FileVersion;
                savedTop = data.Top;
                savedLeft = data.Left;
                savedWidth = data.Width;
                savedHeight = data.Height;
                savedState = data.State;
                savedStyle = data.Style;
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("ConnectionNameMemento: failed to save the file {0}", e), trace);
            }
        }
    }
    #endregion
}
