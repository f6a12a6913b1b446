using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Security.Cryptography;

namespace SystemStartSequencer
{
	/// <summary>
	/// Reads the applications and arguments from the XML configuration file (-config)
	/// </summary>
	public class ProcessType : Singleton<ProcessType>
	{
		/// <summary>
		/// Indicates whether the configuration file has already been parsed
		/// </summary>
		private bool configurationParsed;

		/// <summary>
		/// Backing field for <see cref="ApplicationXElements"/>
		/// </summary>
		private IEnumerable<XElement> applicationXElements;

		/// <summary>
		/// Backing field for <see cref="ArgumentXElements"/>
		/// </summary>
		private IEnumerable<XElement> argumentXElements;

		// Tracesource for this class
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("StartSequencerXmlConfig", System.Diagnostics.SourceLevels.Information);

		/// <summary>
		/// Initialises the required classes by parsing the config file
		/// </summary>
		public void ResolveToolbox()
		{
			try
			{
				// A second call throws, but the catch below only logs it, so the caller never sees
				// an exception.
				if (this.configurationParsed)
				{
					throw new InvalidOperationException("Cannot parse XML configuration more than once");
				}

				string[] commandLineArgs = Environment.GetCommandLineArgs();
				string filePath = null;
				bool pathNotRooted;
				// Includes the program path as the first element. If several "-config:" arguments
				// are given, the last one wins.
				foreach (string argument in commandLineArgs)
				{
					if (argument.StartsWith("-config:"))
					{
						filePath = argument.Substring("-config:".Length);
					}
				}

				if (filePath == null)
				{
					traceSource.CopyComponent(System.Diagnostics.TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
					filePath = "SSSConfig.xml";
					pathNotRooted = true;
				}
				else
				{
					pathNotRooted = !Path.IsPathRooted(filePath);
				}

				// Relative paths, including the default name, are passed through
				// ProcessUtil.AddForm before loading.
				if (pathNotRooted)
				{
					filePath = ProcessUtil.AddForm(filePath);
				}

				traceSource.CopyComponent(System.Diagnostics.TraceEventType.Information, 0, "Config file is: {0}", filePath);

				XElement rootElement = XElement.Load(filePath);

				XElement appsElement = rootElement.Element("applications");
				// Both sections must exist and be non-empty. If only "args" fails,
				// ApplicationXElements stays set while configurationParsed remains false.
				if ((appsElement != null) && appsElement.Elements("application").Any())
				{
					// Elements returns a lazy query over the loaded tree, and it is evaluated
					// again on each enumeration.
					this.ApplicationXElements = appsElement.Elements("application");
				}
				else
				{
					throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
				}

				XElement argsElement = rootElement.Element("args");
				if ((argsElement != null) && argsElement.Elements("arg").Any())
				{
					this.ArgumentXElements = argsElement.Elements("arg");
				}
				else
				{
					throw new ConfigurationErrorsException("Could not parse 'args' xml node.");
				}

				this.configurationParsed = true;
			}
			catch (Exception e)
			{
				// Every failure, including a missing or malformed file, is logged instead of
				// thrown. Start-up then continues with null properties.
				traceSource.CopyComponent(System.Diagnostics.TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}", e);
			}
		}

		/// <summary>
		/// Gets the applications Xml element
		/// </summary>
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

		/// <summary>
		/// Gets the XML arguments Xml element
		/// </summary>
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
	}
}
