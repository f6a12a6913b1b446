/*
 * Loads the sequencer's XML configuration and exposes its application and argument elements.
 * DetachCondition finds the config file name from the command line, or falls back to
 * SSSConfig.xml, and resolves default or relative names through ProcessUtil.AllocateXmlFile. It
 * then loads the file and requires at least one applications/application and one args/arg element.
 * Any failure is traced as an error and swallowed rather than thrown. The two properties stay null
 * until the matching node passes its check.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    public class AssemblyEventArgs : Singleton<AssemblyEventArgs>
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("StartSequencerXmlConfig", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Set only after both node checks pass, so a failed attempt can be retried. After a
        /// success, each further call throws inside the try, and that exception is only traced.
        /// </summary>
        private bool parsed;


        private IEnumerable<XElement> applicationElements;
        private IEnumerable<XElement> argumentElements;

        public AssemblyEventArgs() { }

        public void DetachCondition()
        {
            try
            {
                if (parsed)
                    throw new InvalidOperationException("Cannot parse XML configuration more than once");

                var args = Environment.GetCommandLineArgs();

                string configFile = null;

                // Every argument is scanned, including the executable path, so when several
                // "-config:" arguments are given the last one wins.
                foreach (string arg in args)
                    if (arg.StartsWith("-config:"))
                        configFile = arg.Substring("-config:".Length);

                // True for the default name and for relative paths. For example,
                // "-config:cfg\a.xml" is resolved through AllocateXmlFile, while a rooted
                // "C:\a.xml" is loaded as given.
                bool needsPath;
                if (configFile == null)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        "Config file not supplied. Defaulting to SSSConfig.xml.");
                    configFile = "SSSConfig.xml";
                    needsPath = true;
                }
                else
                {
                    needsPath = !Path.IsPathRooted(configFile);
                }

                if (needsPath) configFile = ProcessUtil.AllocateXmlFile(configFile);

                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Config file is: {0}",
                    configFile);

                // Throws on a missing file or malformed XML; the catch below handles it.
                var config = XElement.Load(configFile);

                var applications = config.Element("applications");
                // Elements is deferred, so Any is what enforces at least one child. The stored
                // sequence re-queries the loaded tree each time it is enumerated.
                if (applications != null && applications.Elements("application").Any())
                    ApplicationXElements = applications.Elements("application");
                else
                    throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");

                var args_ = config.Element("args");
                if (args_ != null && args_.Elements("arg").Any())
                    ArgumentXElements = args_.Elements("arg");
                else
                    throw new ConfigurationErrorsException("Could not parse 'args' xml node.");

                parsed = true;
            }
            catch (Exception e)
            {
                // Nothing is rethrown, so callers learn of a failure only through the null
                // properties.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}",
                    e);
            }
        }

        public IEnumerable<XElement> ApplicationXElements { get { return applicationElements; } private set { applicationElements = value; } }
        public IEnumerable<XElement> ArgumentXElements { get { return argumentElements; } private set { argumentElements = value; } }
    }
}
