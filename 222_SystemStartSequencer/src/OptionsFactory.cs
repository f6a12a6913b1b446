/*
 * Finds an XML configuration file named by a "-config:" command-line argument, loads it once, and
 * exposes its application and arg elements. HidePath does all the work: it picks the path,
 * resolves a relative one, loads the document with LINQ to XML, and stores the two element
 * sequences in ApplicationXElements and ArgumentXElements. Those properties are null until
 * HidePath has assigned them. Every failure, including a repeated call, is traced and swallowed
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
	public class OptionsFactory : Singleton<OptionsFactory>
	{

        /// <summary>
        /// Set only after both sections parse, so a failed attempt leaves it false and HidePath can
        /// be called again.
        /// </summary>
        private bool isParsed = false;

        #region Constructors

        public OptionsFactory()
		{

		}

        #endregion

        #region Public Methods
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("StartSequencerXmlConfig", SourceLevels.Information);

        public void HidePath()
        {
            try
            {
                if (isParsed == true)
                {
                    // Thrown inside the try, so a second call after a successful parse is only
                    // logged.
                    throw new InvalidOperationException("Cannot parse XML configuration more than once");
                }

                // 0. The path to the XmlConfig file must be supplied. Check for it in the commandline args.
                string[] commandLineArgs = Environment.GetCommandLineArgs();
                string configFilePath = null;
                bool relative = false;
                // The loop never stops at a match, so with several "-config:" arguments the last
                // one wins; "-config:C:\cfg\a.xml" gives "C:\cfg\a.xml".
                foreach (string commandLineArg in commandLineArgs)
                {
                    if (commandLineArg.StartsWith("-config:"))
                    {
                        configFilePath = commandLineArg.Substring("-config:".Length);
                    }
                }
                if (configFilePath == null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
                    configFilePath = "SSSConfig.xml";
                    // The default name counts as relative, so it is resolved the same way as a
                    // relative command-line path.
                    relative = true;
                } else
                {
                    relative = !Path.IsPathRooted(configFilePath);
                }
                if (relative)
                {
                    configFilePath = ProcessUtil.ExecutableRelativePathToAbsolute(configFilePath);
                }
                traceSource.TraceEvent(TraceEventType.Information, 0, "Config file is: {0}", configFilePath);

                // 1. Load the xml config file into an XElement
                XElement fileAsXModel = XElement.Load(configFilePath);

                // 2. Parse out application elements into the property ApplicationXElements
                XElement applicationXElement = fileAsXModel.Element("applications");
                // Needs both the container and at least one child, so an empty "applications"
                // element fails like a missing one.
                if (applicationXElement != null && applicationXElement.Elements("application").Any())
                {
                    this.ApplicationXElements = applicationXElement.Elements("application");
                }
                else
                {
                    throw new System.Configuration.ConfigurationErrorsException("Could not parse 'applications' xml node.");
                }

                // 3. Parse out arg elements into the property ArgumentXElements
                XElement argXElement = fileAsXModel.Element("args");
                if (argXElement != null && argXElement.Elements("arg").Any())
                {
                    // If this check fails, ApplicationXElements is already assigned even though
                    // isParsed stays false.
                    this.ArgumentXElements = argXElement.Elements("arg");
                }
                else
                {
                    throw new System.Configuration.ConfigurationErrorsException("Could not parse 'args' xml node.");
                }

                // 5. Set the started boolean
                this.isParsed = true;
            }
            catch (Exception ex)
            {
                // Missing files, malformed XML and missing sections all end here.
                traceSource.TraceEvent(TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}", ex);
                // IGNORE
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Holds a deferred Elements query over the loaded tree, evaluated again on each
        /// enumeration.
        /// </summary>
        public IEnumerable<XElement> ApplicationXElements { get { return this.applicationXElements; } private set { this.applicationXElements = value; } }
        private IEnumerable<XElement> applicationXElements;

        public IEnumerable<XElement> ArgumentXElements { get { return this.argumentXElements; } private set { this.argumentXElements = value; } }
        private IEnumerable<XElement> argumentXElements;
        #endregion
    }
}
