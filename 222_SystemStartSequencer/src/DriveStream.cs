/*
 * Reads an XML configuration once per process and exposes its application and arg elements through
 * one shared instance. ConnectLine picks the file from a "-config:" command-line argument or a
 * default name, resolves relative paths beside the executable, then loads it and checks both
 * sections. Call it before reading the properties: every error, a repeat call included, is only
 * traced, so the properties may stay null or half set.
 */
namespace SystemStartSequencer
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Xml.Linq;

	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	public class DriveStream : Singleton<DriveStream>
	{
		private bool isParsed;
		private IEnumerable<XElement> applicationXElements;
		private IEnumerable<XElement> argumentXElements;
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource($"StartSequencerXmlConfig", SourceLevels.Information);

		public void ConnectLine()
		{
			try
			{
				if (this.isParsed)
				{
					throw new InvalidOperationException("Cannot parse XML configuration more than once");
				}

				var commandLineArgs = Environment.GetCommandLineArgs();
				string configFile = null;

				// If "-config:" appears more than once, the last wins, e.g. "-config:a.xml
				// -config:b.xml" loads b.xml.
				foreach (var arg in commandLineArgs)
				{
					if (arg.StartsWith("-config:"))
					{
						configFile = arg.Substring("-config:".Length);
					}
				}

				bool shouldAddPath;
				if (configFile is null)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, "Config file not supplied. Defaulting to SSSConfig.xml.");
					configFile = "SSSConfig.xml";
					shouldAddPath = true;
				}
				else
				{
					// A rooted path such as C:\cfg\x.xml is used as given, while "cfg\x.xml" is
					// resolved against the executable.
					shouldAddPath = !Path.IsPathRooted(configFile);
				}

				if (shouldAddPath)
				{
					configFile = ProcessUtil.ExecutableRelativePathToAbsolute(configFile);
				}

				traceSource.TraceEvent(TraceEventType.Information, 0, "Config file is: {0}", configFile);
				var xconfig = XElement.Load(configFile);
				var xAppList = xconfig.Element("applications");

				if (xAppList != null && xAppList.Elements("application").Any())
				{
					this.ApplicationXElements = xAppList.Elements("application");
				}
				else
				{
					throw new ConfigurationErrorsException("Could not parse 'applications' xml node.");
				}

				var xArgList = xconfig.Element("args");

				if (xArgList != null && xArgList.Elements("arg").Any())
				{
					this.ArgumentXElements = xArgList.Elements("arg");
				}
				else
				{
					throw new ConfigurationErrorsException("Could not parse 'args' xml node.");
				}

				// Set only after both sections are found, so a failed load leaves this false and
				// can be retried.
				this.isParsed = true;
			}
			catch (Exception e)
			{
				// Exceptions stop here, so callers must check the properties for null.
				traceSource.TraceEvent(TraceEventType.Error, 0, "Init: Cannot parse XML config, exception {0}", e);
			}
		}

		public IEnumerable<XElement> ApplicationXElements { get => this.applicationXElements; private set => this.applicationXElements = value; }

		public IEnumerable<XElement> ArgumentXElements { get => this.argumentXElements; private set => this.argumentXElements = value; }
	}
}
