using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Configuration;
using System.Diagnostics;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// Pulls data in from the SSS config file. Implements singleton pattern.
    /// </summary>
    public class FunctionSet : Singleton<FunctionSet>
    {
        #region Singleton Pattern
        public FunctionSet()
        {

        }

        #endregion


        private static readonly SeverityTraceSource _Logger = new SeverityTraceSource("StartSequencerXmlConfig", SourceLevels.Information);
        private Boolean configParsed = false;

        /// <summary>
        /// We use lazy initialization of this object because it is dependent upon arguments 
        /// being present or default. We cannot handle an error from this on import, we must 
        /// handle thingo in Application Main routine.
        /// </summary>
        public void InsertImage()
        {
            try
            {
                // A second call lands in the catch below and is only logged.
                if (configParsed) throw new InvalidOperationException("Cannot parse XML configuration more than once");
                string[] args = Environment.GetCommandLineArgs();
                string fileName = null;
                XElement rootElement, argsElement;
                Boolean notPath;


                // The last "-config:" argument wins. The value may be empty, which then counts as
                // relative.
                foreach (String arg in args)
                {
                    if (arg.StartsWith("-config:"))
                        fileName = arg.Substring("-config:".Length);

                }


                if (fileName == null)
                {

                    FunctionSet._Logger.TraceEvent(TraceEventType.Information, 0,
                      "Config file not supplied. Defaulting to SSSConfig.xml.");
                    fileName = "SSSConfig.xml";
                    notPath = true;
                }
                else
                {
                    // A rooted path is used as given. Relative names, including the default, go
                    // through TestAddin.
                    notPath = !Path.IsPathRooted(fileName); // may be absolute or local relative path
                }


                if (notPath)
                    fileName = ProcessUtil.TestAddin(fileName);

                FunctionSet._Logger.TraceEvent(TraceEventType.Information, 0,
                  "Config file is: {0}", fileName);

                // The loaded file must hold both an "applications" and an "args" element, each
                // with at least one child, or the parse fails.
                XElement xml_root = XElement.Load(fileName);

                rootElement = xml_root.Element("applications");
                // ApplicationXElements is assigned before the args check runs. If args is missing,
                // it stays set even though parsing failed.
                if (rootElement != null && rootElement.Elements("application").Any())
                    ApplicationXElements = rootElement.Elements("application");
                else
                { // Bad xml document
                    throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
                }


                argsElement = xml_root.Element("args");
                // An empty or missing args list is an error, not an empty argument set.
                if (argsElement != null && argsElement.Elements("arg").Any())
                    ArgumentXElements = argsElement.Elements("arg");
                else
                { // No arguments were provided
                    throw new ConfigurationErrorsException("Could not parse 'args' xml node.");
                }


                // Only a full success sets this flag. After a failure the method may be run again.
                configParsed = true;
            }
            catch (Exception e)
            {
                // Every failure is only logged and never rethrown. Callers have to check the
                // properties for null.
                FunctionSet._Logger.TraceEvent(TraceEventType.Error, 0,
                  "Init: Cannot parse XML config, exception {0}", e);
            }
        }
        /// <summary>
        /// Applications Linq to Xml document.
        /// </summary>
        public IEnumerable<XElement> ApplicationXElements
        {
            // Stays null until InsertImage finds at least one application element.
            get;
            private set;
        }

        /// <summary>
        /// Stays null until InsertImage finds at least one arg element.
        /// </summary>
        public IEnumerable<XElement> ArgumentXElements
        {
            get;
            private set;
        }

    }


}
