/*
 * Loads the sequencer's XML configuration once per process through a singleton. The file is chosen
 * from a "-config:" command-line argument, or defaults to SSSConfig.xml. The
 * applications/application and args/arg element sequences are then exposed as properties. A
 * successful load requires both sections to be present and non-empty. Any failure is logged rather
 * than thrown.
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
    public class TreeNodeContext : Singleton<TreeNodeContext>
    {
        private static SeverityTraceSource fixOrder = new SeverityTraceSource("StartSequencerXmlConfig", SourceLevels.Information);
        /// <summary>
        /// Set only after both sections parse, so a failed attempt may be retried while a
        /// successful one blocks any later call.
        /// </summary>
        bool extensionManager;
        IEnumerable<XElement> methodManager;
        IEnumerable<XElement> filterMapReferences;

        /// <summary>
        /// Errors, including a repeated call, are caught and logged as warnings. After a failure
        /// the properties may be null. A partial result is also possible: applications set while
        /// arguments stay null, if only the args section is bad.
        /// </summary>
        public void DisposeBuilder()
        {
            try
            {
                if (extensionManager)
                {
                    throw new InvalidOperationException("Cannot parse XML configuration more than once");
                }

                string[] commandLineArgs = Environment.GetCommandLineArgs();

                string configName = null;
                // Every argument is checked, so the last match wins. For example, "-config:a.xml
                // -config:b.xml" selects b.xml. The prefix match is case-sensitive.
                foreach (var arg in commandLineArgs)
                {
                    if (arg.StartsWith("-config:"))
                    {
                        configName = arg.Substring("-config:".Length);
                    }
                }

                if (configName == null)
                {
                    fixOrder.TraceEvent(TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
                    configName = "SSSConfig.xml";
                    configName = ProcessUtil.ExitProject(configName);
                }
                else if (!Path.IsPathRooted(configName))
                {
                    // Relative names go through ProcessUtil.ExitProject, the same as the default
                    // name; rooted paths are used unchanged.
                    configName = ProcessUtil.ExitProject(configName);
                }

                fixOrder.TraceEvent(TraceEventType.Verbose, 0, "Config file is: {0}", configName);

                XElement xdoc = XElement.Load(configName);

                // The loaded element is the document root, so "applications" and "args" must be
                // its direct children.
                XElement appsNode = xdoc.Element("applications");
                if (appsNode != null && appsNode.Elements("application").Any())
                {
                    // Stores a lazy query over the loaded tree; it is re-evaluated each time it is
                    // enumerated.
                    this.ApplicationXElements = appsNode.Elements("application");
                }
                else
                {
                    throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
                }

                XElement argsNode = xdoc.Element("args");
                if (argsNode != null && argsNode.Elements("arg").Any())
                {
                    this.ArgumentXElements = argsNode.Elements("arg");
                }
                else
                {
                    throw new ConfigurationErrorsException("Could not parse 'args' xml node.");
                }

                extensionManager = true;
            }
            catch (Exception e)
            {
                fixOrder.TraceEvent(TraceEventType.Warning, 0, "Init: Cannot parse XML config, exception {0}", e);
            }
        }        

        /// <summary>
        /// Null until a successful DisposeBuilder; only that method assigns it.
        /// </summary>
        public IEnumerable<XElement> ApplicationXElements
        {
            get { return this.methodManager; }
            private set { this.methodManager = value; }
        }
        public IEnumerable<XElement> ArgumentXElements
        {
            get { return this.filterMapReferences; }
            private set { this.filterMapReferences = value; }
        }
    }
}
