/*
 * Loads the start sequencer's XML configuration for the singleton. DeleteAssistant picks the file
 * from a -config: command-line argument or a default name and resolves non-rooted paths. It then
 * exposes the application and argument elements through two properties. Failures are traced, not
 * thrown, so callers must check the properties for null after calling it.
 */
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SystemStartSequencer
{
    public class PathOptions : Singleton<PathOptions>
    {
        #region Constructor

        /// <summary>
        /// Set only after both node sets load; a second call after success throws inside the try,
        /// so that error is traced, not propagated.
        /// </summary>
        private bool parsed;
        private IEnumerable<XElement> optionsAvailable;
        private IEnumerable<XElement> activeKeywords;

        private static readonly SeverityTraceSource optionsCache =
            new SeverityTraceSource("StartSequencerXmlConfig", SourceLevels.Information, true, false);

        public PathOptions()
        {
        }

        #endregion

        public void DeleteAssistant()
        {
            try
            {
                if (parsed)
                {
                    throw new InvalidOperationException("Cannot parse XML configuration more than once");
                }

                string[] arguments = Environment.GetCommandLineArgs();
                string xmlLocation = null;

                // When several -config: arguments are given, the last one wins; with -config:a.xml
                // -config:b.xml, b.xml is loaded.
                foreach (string argument in arguments)
                {
                    if (argument.StartsWith("-config:"))
                    {
                        xmlLocation = argument.Substring("-config:".Length);
                    }
                }

                bool needsProcessing;
                if (xmlLocation == null)
                {
                    optionsCache.TraceEvent(TraceEventType.Information, 0,
                        "Config file not supplied. Defaulting to SSSConfig.xml.");
                    xmlLocation = "SSSConfig.xml";
                    needsProcessing = true;
                }
                else
                {
                    // A rooted path such as C:\cfg\x.xml is used as given; relative paths and the
                    // default name go through ProcessUtil.ProcessTeltanex.
                    needsProcessing = !Path.IsPathRooted(xmlLocation);
                }

                if (needsProcessing)
                {
                    xmlLocation = ProcessUtil.ProcessTeltanex(xmlLocation);
                }

                optionsCache.TraceEvent(TraceEventType.Information, 0, "Config file is: {0}", xmlLocation);
                // XElement.Load throws on a missing or malformed file; the catch below traces that
                // and leaves both properties unchanged.
                XElement configXElement = XElement.Load(xmlLocation);

                XElement applications = configXElement.Element("applications");
                if (applications != null && applications.Elements("application").Any())
                {
                    // Stored before the args check. A file with applications but no args therefore
                    // leaves this property set, while ArgumentXElements stays null and parsed
                    // stays false.
                    ApplicationXElements = applications.Elements("application");
                }
                else
                {
                    throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
                }

                XElement arguments2 = configXElement.Element("args");
                if (arguments2 != null && arguments2.Elements("arg").Any())
                {
                    ArgumentXElements = arguments2.Elements("arg");
                }
                else
                {
                    throw new ConfigurationErrorsException("Could not parse 'args' xml node.");
                }

                parsed = true;
            }
            catch (Exception exception)
            {
                // Every failure, including a repeated call, ends here and is only traced, so the
                // caller gets no exception.
                optionsCache.TraceEvent(TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}",
                    exception);
            }
        }

        /// <summary>
        /// A lazy LINQ sequence over the loaded tree, enumerated on each use; it is null until
        /// applications load.
        /// </summary>
        public IEnumerable<XElement> ApplicationXElements
        {
            get { return optionsAvailable; }
            private set { optionsAvailable = value; }
        }

        public IEnumerable<XElement> ArgumentXElements
        {
            get { return activeKeywords; }
            private set { activeKeywords = value; }
        }
    } // PathOptions
} // SystemStartSequencer
