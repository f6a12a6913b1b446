/*
 * Loads the start sequencer's XML configuration and keeps its application and argument elements
 * for other code to read through two properties. The file comes from a -config: command-line
 * argument or defaults to SSSConfig.xml. ProcessPane logs and swallows every failure, which leaves
 * the properties as they were and the object unopened, so callers must allow for null properties.
 */
namespace SystemStartSequencer
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.IO;
	using System.Linq;

	using PRIRORA.Severity;

	using PRIRORA.TalbeVik;

	using PRIRORA.UtilsLib;

	using XElement = System.Xml.Linq.XElement;

	/// <summary>
	/// The start sequencer xml config.
	/// </summary>
	public class EditorHelper : Singleton<EditorHelper>
	{
		/// <summary>
		/// The trace source.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("StartSequencerXmlConfig", System.Diagnostics.SourceLevels.Information);

		/// <summary>
		/// The opened.
		/// </summary>
		private bool opened;

		/// <summary>
		/// The applications.
		/// </summary>
		private IEnumerable<XElement> applications;

		/// <summary>
		/// The arguments.
		/// </summary>
		private IEnumerable<XElement> arguments;

		/// <summary>
		/// Gets the Application xml nodes defined in SSS.xml.
		/// </summary>
		public IEnumerable<XElement> ApplicationXElements
		{
			get
			{
				return this.applications;
			}

			private set
			{
				this.applications = value;
			}
		}

		/// <summary>
		/// Gets the arguments defined in sss.xml.
		/// </summary>
		public IEnumerable<XElement> ArgumentXElements
		{
			get
			{
				return this.arguments;
			}

			private set
			{
				this.arguments = value;
			}
		}

		/// <summary>
		/// Parses the SSS xml config file.
		/// </summary>
		public void ProcessPane()
		{
			try
			{
				// A successful parse cannot be repeated. The exception thrown here is caught and
				// logged below like any other failure.
				if (this.opened)
				{
					throw new InvalidOperationException("Cannot parse XML configuration more than once");
				}

				string[] args = Environment.GetCommandLineArgs();
				String xmlConfigFile = null;

				// Every -config: argument overwrites the previous one, so the last one wins.
				foreach (var arg in args)
				{
					if (arg.StartsWith("-config:"))
					{
						xmlConfigFile = arg.Substring("-config:".Length);
					}
				}

				// rootedPath is true when the name still has to go through
				// ProcessUtil.TogglePackage: the default name, or any path that is not rooted. An
				// absolute -config: path is used as given.
				bool rootedPath;
				if (xmlConfigFile == null)
				{
					traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
					xmlConfigFile = "SSSConfig.xml";
					rootedPath = true;
				}
				else
				{
					rootedPath = !Path.IsPathRooted(xmlConfigFile);
				}

				if (rootedPath)
				{
					xmlConfigFile = ProcessUtil.TogglePackage(xmlConfigFile);
				}

				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Config file is: {0}", xmlConfigFile);
				// XElement.Load throws on a missing file or malformed XML, and that is caught
				// below.
				XElement xElement = XElement.Load(xmlConfigFile);

				XElement applicationsNode = xElement.Element("applications");
				if (applicationsNode != null && applicationsNode.Elements("application").Any())
				{
					// Elements() is lazy, so the stored sequence re-reads the loaded tree each
					// time it is enumerated.
					this.ApplicationXElements = applicationsNode.Elements("application");
				}
				else
				{
					throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
				}

				XElement argsNode = xElement.Element("args");
				if (argsNode != null && argsNode.Elements("arg").Any())
				{
					this.ArgumentXElements = argsNode.Elements("arg");
				}
				else
				{
					throw new ConfigurationErrorsException("Could not parse 'args' xml node.");
				}

				// Set only after both sections are found. Any earlier failure leaves it false, so
				// a later call can try again.
				this.opened = true;
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}", ex);
			}
		}
	}
}
