/*
 * Reads the start sequencer's XML configuration once per process and exposes its application and
 * argument elements to callers through the singleton instance. UnregisterMenuItem picks the file
 * from a "-config:" command-line argument or falls back to SSSConfig.xml, loads it, and requires
 * non-empty applications and args sections. Every failure is written to the trace source instead
 * of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    public class AspectResolver : Singleton<AspectResolver>
    {
        /// <summary>
        /// XML has been parsed
        /// </summary>
        private bool handlerList;
        /// <summary>
        /// Holds the application elements; stays null until the applications section has been
        /// found.
        /// </summary>
        private IEnumerable<XElement> fontList;
        /// <summary>
        /// Holds the argument elements; stays null until the args section has been found.
        /// </summary>
        private IEnumerable<XElement> categoryHeader;
        
        /// <summary>
        /// Status trace source
        /// </summary>
        static readonly SeverityTraceSource cancelAvailable = new SeverityTraceSource("StartSequencerXmlConfig", SourceLevels.Information);
        
        public IEnumerable<XElement> ApplicationXElements
        {
            get { return fontList; }
            private set { fontList = value; }
        }

        public IEnumerable<XElement> ArgumentXElements
        {
            get { return categoryHeader; }
            private set { categoryHeader = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AspectResolver()
        {
        }

        /// <summary>
        /// Loads and reads the specified XML config file
        /// </summary>
        public void UnregisterMenuItem()
        {
            // Every exception, including the repeat-call guard below, lands in the catch block and
            // is only traced, so callers see null properties rather than an exception.
            try
            {
                // Check if we have already parsed an XML file
                if (handlerList)
                {
                    throw new InvalidOperationException("Cannot parse XML configuration more than once");
                }

                var cmdLine = Environment.GetCommandLineArgs();
                string path = null;
                // The loop never breaks, so the last "-config:" argument wins; "-config:a.xml
                // -config:b.xml" yields b.xml.
                foreach (var command in cmdLine)
                {
                    if (command.StartsWith("-config:"))
                    {
                        path = command.Substring("-config:".Length);
                    }
                }

                // Check if we have a valid path, else fall back to the default file
                if (path == null)
                {
                    cancelAvailable.TraceEvent(TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
                    path = "SSSConfig.xml";
                }
                // Rooted paths such as "C:\cfg\x.xml" are used as given; only relative ones go
                // through ProcessUtil.CleanCommand.
                var relativePath = !Path.IsPathRooted(path);
                if (relativePath)
                {
                    path = ProcessUtil.CleanCommand(path);
                }
                cancelAvailable.TraceEvent(TraceEventType.Information, 0, "Config file is: {0}", path);
                XElement data = XElement.Load(path);
                // Get the applications
                XElement applications = data.Element("applications");
                // An applications element with no application children counts as missing.
                if (applications != null && applications.Elements("application").Any())
                {
                    // Elements returns a query over the loaded tree, evaluated again each time the
                    // property is enumerated.
                    ApplicationXElements = applications.Elements("application");
                }
                else
                {
                    throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
                }

                // Get system arguments
                XElement arguments = data.Element("args");
                if (arguments != null && arguments.Elements("arg").Any())
                {
                    // When this branch is not reached, ApplicationXElements has already been set
                    // even though the parse is reported as failed.
                    ArgumentXElements = arguments.Elements("arg");
                }
                else
                {
                    throw new ConfigurationErrorsException("Could not parse 'args' xml node.");
                }

                // Set only after both sections succeed, so a failed attempt can be retried.
                handlerList = true;
            }
            catch (Exception ex)
            {
                cancelAvailable.TraceEvent(TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}", ex);
            }
        }
    }
}
