/*
 * Keeps the legends of registered assigner functions in step with path display numbers.
 * BuildAssistant records each function under its numbering regularity and writes its legend at
 * once. The static constructor subscribes to the shared viewer's MapChanged event, which refreshes
 * only the functions registered for the regularity that changed. Registrations are kept for the
 * life of the process.
 */
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class SymbolEditor
    {
        private class EditorProvider
        {
            private readonly AssignerFunction _assignerFunction;
            private readonly string _legendPrefix;
            private readonly AssignerRegularity _numberingRegularity;
            private readonly int _numberingRegular;
            /// <summary>
            /// The display number last written into the legend; Refresh uses it to skip a legend
            /// write when nothing changed.
            /// </summary>
            private int _lastDisplayNum;

            public EditorProvider(AssignerFunction assignerFunction, string legendPrefix, AssignerRegularity numberingRegularity, int numberingRegular)
            {
                _assignerFunction = assignerFunction;
                _legendPrefix = legendPrefix;
                _numberingRegularity = numberingRegularity;
                _numberingRegular = numberingRegular;

                // Starts at a sentinel that differs from -1 and from ordinary display numbers, so
                // the first Refresh always writes the legend.
                LastDisplayNum = int.MinValue;
            }

            public AssignerFunction AssignerFunction
            {
                get { return _assignerFunction; }
            }

            public string LegendPrefix
            {
                get { return _legendPrefix; }
            }

            public AssignerRegularity NumberingRegularity
            {
                get { return _numberingRegularity; }
            }

            public int NumberingRegular
            {
                get { return _numberingRegular; }
            }

            public int LastDisplayNum
            {
                get { return _lastDisplayNum; }
                set { _lastDisplayNum = value; }
            }
        }

        /// <summary>
        /// Groups providers by numbering regularity, so a map change touches only the providers
        /// whose regularity changed.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, List<EditorProvider>> AssignerRegularityEditorProvidersMap;
        private static readonly PathNumMapViewer NumMapViewer;

        static SymbolEditor()
        {
            AssignerRegularityEditorProvidersMap = new Dictionary<AssignerRegularity, List<EditorProvider>>();

            NumMapViewer = PathNumMapViewer.TheViewer;
            // The subscription is made once, when the class is first used, and is never removed.
            NumMapViewer.MapChanged += NumMapViewerOnMapChanged;
        }

        public static void BuildAssistant(AssignerFunction assignerFunction, string legendPrefix, AssignerRegularity numberingRegularity, int numberingRegular)
        {
            List<EditorProvider> editorProviders;
            if (!AssignerRegularityEditorProvidersMap.TryGetValue(numberingRegularity, out editorProviders))
            {
                editorProviders = new List<EditorProvider>();
                // Lists are created on first use; registering the same function twice adds a
                // second provider.
                AssignerRegularityEditorProvidersMap.Add(numberingRegularity, editorProviders);
            }

            var editorProvider = new EditorProvider(assignerFunction, legendPrefix, numberingRegularity, numberingRegular);

            editorProviders.Add(editorProvider);

            Refresh(editorProvider);
        }

        private static void Refresh(EditorProvider editorProvider)
        {
            // Asks the viewer for the current display number of this path.
            int displayNum = NumMapViewer.GetDisplayNumber(editorProvider.NumberingRegularity, editorProvider.NumberingRegular);
            if (displayNum != editorProvider.LastDisplayNum)
            {
                // A number of -1 shows as "-". For example, the prefix "Ch" gives "Ch12" for 12
                // and "Ch-" for -1.
                string displayLegend = editorProvider.LegendPrefix + ((displayNum == -1) ? "-" : displayNum.ToString());

                editorProvider.AssignerFunction.ReplaceLegends(new string[] { displayLegend }, true);

                editorProvider.LastDisplayNum = displayNum;
            }
        }

        private static void NumMapViewerOnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            List<EditorProvider> editorProviders;
            // Events for regularities that have no registrations are ignored.
            if (AssignerRegularityEditorProvidersMap.TryGetValue(e.Regularity, out editorProviders))
            {
                foreach (var editorProvider in editorProviders)
                {
                    Refresh(editorProvider);
                }
            }
        }
    }
}
