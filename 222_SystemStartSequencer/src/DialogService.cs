/*
 * Loads the start-up XML configuration once and exposes its application and argument entries.
 * OrderDisk picks the file from a -config: command-line argument or a default name, resolves
 * relative paths, loads the document and checks that both the applications and args sections hold
 * entries. Any failure is logged through the shared trace source rather than thrown. Callers read
 * ApplicationXElements and ArgumentXElements afterwards and find them null when loading did not
 * get that far.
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
    public class DialogService : Singleton<DialogService>
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("StartSequencerXmlConfig", SourceLevels.Information);
        /// <summary>
        /// Set only after both sections are found, so a failed attempt can be retried.
        /// </summary>
        private bool configParsed;
        public DialogService()
        {
        }

        /// <summary>
        /// A repeated call after success throws inside the try block, so it only logs an error.
        /// </summary>
        public void OrderDisk()
        {
            try
            {
                if (configParsed)
                {
                    throw new InvalidOperationException("Cannot parse XML configuration more than once");
                }
                var parameters = Environment.GetCommandLineArgs();
                string filename = null;
                bool isRelative;
                XElement xAppsElem;
                XElement xArgsElem;

                // Every argument is scanned, so if -config: appears twice the last one wins, e.g.
                // -config:a.xml -config:b.xml loads b.xml.
                foreach (var arg in parameters)
                {
                    if (arg.StartsWith("-config:"))
                    {
                        filename = arg.Substring("-config:".Length);
                    }
                }

                if (filename == null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
                    filename = "SSSConfig.xml";
                    isRelative = true;
                }
                else 
                {
                    isRelative = !Path.IsPathRooted(filename);
                }

                // Rooted paths are loaded as given; relative ones, including the default, go
                // through the executable-relative conversion first.
                if (isRelative)
                {
                    filename = ProcessUtil.ExecutableRelativePathToAbsolute(filename);
                }

                traceSource.TraceEvent(TraceEventType.Information, 0, "Config file is: {0}", filename);

                XElement config = XElement.Load(filename);
                xAppsElem = config.Element("applications");
                // Element and Elements match direct children only, so at least one application
                // element must sit under applications under the root.
                if (xAppsElem != null && xAppsElem.Elements("application").Any())
                {
                    ApplicationXElements = xAppsElem.Elements("application");
                }
                else
                {
                    throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
                }

                // If applications was set but this check fails, ApplicationXElements keeps its
                // value while ArgumentXElements stays null.
                xArgsElem = config.Element("args");
                if (xArgsElem != null && xArgsElem.Elements("arg").Any())
                {
                    ArgumentXElements = xArgsElem.Elements("arg");
                }
                else
                {
                    throw new ConfigurationErrorsException("Could not parse 'args' xml node.");
                }

                this.configParsed = true;
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}", e);
            }
        }

        public IEnumerable<XElement> ApplicationXElements
        {
            get
            {
                return this.applicationXElements;
            }
            private set
            {
                this.applicationXElements = value;
            }
        }

        public IEnumerable<XElement> ArgumentXElements
        {
            get
            {
                return this.argumentXElements;
            }
            private set
            {
                this.argumentXElements = value;
            }
        }

        private IEnumerable<XElement> applicationXElements;
        private IEnumerable<XElement> argumentXElements;
    }
}
