/*
 * Loads an XML configuration file and exposes its application and argument elements through a
 * singleton. UpdateTreeNode takes the file name from a -config: command-line argument or defaults
 * to SSSConfig.xml, and passes relative names through ProcessUtil.SortOptions. It then requires
 * non-empty 'applications' and 'args' sections. Each property is null until its section is read,
 * and the configParsed flag refuses a second parse after a success. Every failure, including a
 * repeated call, is traced as an error instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Configuration;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using System.Diagnostics;
using System.Xml.Linq;

namespace SystemStartSequencer
{
    public class ServerSite : Singleton<ServerSite>
    {
        /// <summary>
        /// Set only after both sections parse, so a failed attempt leaves later calls free to
        /// retry.
        /// </summary>
        private bool configParsed;
        private IEnumerable<XElement> applicationXElements;
        private IEnumerable<XElement> argumentXElements;

        public ServerSite()
        {
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "StartSequencerXmlConfig",
            System.Diagnostics.SourceLevels.Information, true, false);

        /// <summary>
        /// Read Configuration file and populate our parameters
        /// </summary>
        public void UpdateTreeNode()
        {
            try
            {
                if (this.configParsed)
                {
                    throw new InvalidOperationException("Cannot parse XML configuration more than once");
                }

                //Get the config file name from the command line and read in its values. 
                //If no config file is specified then default to SSSConfig.xml.
                string[] args = System.Environment.GetCommandLineArgs();
                string configFile = null;
                foreach (var arg in args)
                {
                    if (arg.StartsWith("-config:"))
                    {
                        // Strips the eight-character prefix, so -config:C:\cfg.xml gives
                        // C:\cfg.xml; with several such arguments the last one wins.
                        configFile = arg.Substring(String.Concat("-config:").Length);
                    }
                }

                // Rooted paths are used as given; the default name and relative names go through
                // ProcessUtil.SortOptions.
                if (configFile == null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
                    configFile = "SSSConfig.xml";
                    configFile = ProcessUtil.SortOptions(configFile);
                }
                else if (!Path.IsPathRooted(configFile))
                {
                    configFile = ProcessUtil.SortOptions(configFile);
                }

                traceSource.TraceInformation("Config file is: {0}", configFile);

                // Throws on a missing file or malformed XML, which the catch below turns into a
                // trace.
                XElement xe = XElement.Load(configFile);

                // parse applications
                {
                    var applications = xe.Element("applications");
                    if (null != applications && (applications.Elements("application").Any()))
                    {
                        // If the args check below fails, this assignment stays in place while
                        // configParsed remains false.
                        this.ApplicationXElements = applications.Elements("application");
                    }
                    else
                    {
                        throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
                    }
                }

                // parse argument list
                {
                    var args2 = xe.Element("args");
                    if ((null != args2) && (args2.Elements("arg").Any()))
                    {
                        this.ArgumentXElements = args2.Elements("arg");
                    }
                    else
                    {
                        throw new ConfigurationErrorsException("Could not parse 'args' xml node.");
                    }
                }
                this.configParsed = true;

            }
            catch (Exception ex)
            {
                // The exception is swallowed, so callers learn of failure only from the trace or
                // from null properties.
                traceSource.TraceEvent(TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}", ex);
            }
        }

        /// <summary>
        /// Elements returns a deferred query over the loaded tree, evaluated anew on each
        /// enumeration.
        /// </summary>
        public IEnumerable<XElement> ApplicationXElements {
            get { return applicationXElements; }
            private set { applicationXElements = value; } 
        }
        public IEnumerable<XElement> ArgumentXElements {
            get { return argumentXElements; }
            private set { argumentXElements = value; } 
        }
    }
}
