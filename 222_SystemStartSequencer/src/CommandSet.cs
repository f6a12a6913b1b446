/*
 * Loads the XML start-up configuration once into a singleton. The file name comes from the last
 * "-config:" command-line argument, defaulting to SSSConfig.xml, and relative names are first
 * passed through ProcessUtil.RegisterProcess. The "application" and "arg" child elements are then
 * exposed as properties. Every failure is traced rather than thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Xml.Linq;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace SystemStartSequencer
{
    public class CommandSet : Singleton<CommandSet>
    {
        private static readonly SeverityTraceSource srcXmlConfig = new SeverityTraceSource("StartSequencerXmlConfig", SourceLevels.Information);
        /// <summary>
        /// Set only after both sections are found, so a failed parse leaves it false and allows
        /// another attempt.
        /// </summary>
        private bool mapLoaded = false;

        /// <summary>
        /// Holds a lazy LINQ to XML query over the loaded tree, not a copied list.
        /// </summary>
        private IEnumerable<XElement> applicationXElements;
        public IEnumerable<XElement> ApplicationXElements
        {
            get
            {
                return applicationXElements;
            }

            private set
            {
                applicationXElements = value;
            }
        }

        private IEnumerable<XElement> argumentXElements;
        public IEnumerable<XElement> ArgumentXElements
        {
            get
            {
                return argumentXElements;
            }

            private set
            {
                argumentXElements = value;
            }
        }

        public CommandSet() { }

        public void DisconnectRegistry()
        {
            try
            {
                // This throw is caught by the method's own catch, so a repeated call only logs an
                // error.
                if (mapLoaded)
                {
                    throw new InvalidOperationException("Cannot parse XML configuration more than once");
                }

                string[] arRaw = Environment.GetCommandLineArgs();
                string configFileName = null;
                // Later matches overwrite earlier ones, so "-config:a.xml -config:b.xml" loads
                // b.xml.
                foreach (string rawCmd in arRaw)
                {
                    if (rawCmd.StartsWith("-config:"))
                    {
                        configFileName = rawCmd.Substring("-config:".Length);
                    }
                }

                bool useProcessRegistry;
                if (configFileName == null)
                {
                    srcXmlConfig.TraceEvent(TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
                    configFileName = "SSSConfig.xml";
                    useProcessRegistry = true;
                }
                else
                {
                    // A rooted path such as "C:\cfg\x.xml" is used as given, while a relative
                    // "x.xml" goes through RegisterProcess.
                    useProcessRegistry = !Path.IsPathRooted(configFileName);
                }

                if (useProcessRegistry)
                {
                    configFileName = ProcessUtil.RegisterProcess(configFileName);
                }

                srcXmlConfig.TraceEvent(TraceEventType.Information, 0, "Config file is: {0}", configFileName);

                // A missing file or malformed XML throws here and ends up in the catch below.
                XElement sssconfigxml = XElement.Load(configFileName);

                XElement xmlConfigNodeApplications = sssconfigxml.Element("applications");
                // An "applications" node with no "application" children counts as a parse failure,
                // the same as a missing node.
                if (xmlConfigNodeApplications != null && xmlConfigNodeApplications.Elements("application").Any())
                {
                    ApplicationXElements = xmlConfigNodeApplications.Elements("application");
                }
                else
                {
                    throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
                }

                // If this check fails, ApplicationXElements is already set but mapLoaded stays
                // false.
                XElement xmlConfigNodeArguments = sssconfigxml.Element("args");
                if (xmlConfigNodeArguments != null && xmlConfigNodeArguments.Elements("arg").Any())
                {
                    ArgumentXElements = xmlConfigNodeArguments.Elements("arg");
                }
                else
                {
                    throw new ConfigurationErrorsException("Could not parse 'args' xml node.");
                }

                mapLoaded = true;
            }
            catch (Exception exception)
            {
                // Callers get no exception and should check the properties for null after calling.
                srcXmlConfig.TraceEvent(TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}", exception);
            }
        }
    }
}
