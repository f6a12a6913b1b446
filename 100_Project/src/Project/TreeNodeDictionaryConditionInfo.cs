using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ModelCompatibility;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;
using ModelSRate = PRIRORA.NetworkTypes.SampleRate;

// ReSharper disable once CheckNamespace

namespace Project
{
	/// <summary>
	/// Tests the data (ReadMetadata) in the current archive for compatibility with the current NC and sample rate. Throws an exception (converted to error at the next level up)
	/// if it's not OK. 
	/// </summary>
	class TreeNodeDictionaryConditionInfo : WorkElement
	{
		/// <summary>
		/// Path containing the metadata to check.
		/// </summary>
		private readonly string m_PathToCheck;

		/// <summary>
		/// Ctor, holds the project json path.
		/// </summary>
		/// <param name="parent">Owning WE</param>
		/// <param name="projJsonDataPath">Path containing the project.json file</param>
		public TreeNodeDictionaryConditionInfo(WorkElement parent, string projJsonDataPath)
			: base(parent, "Read client metadata")
		{
			m_PathToCheck = projJsonDataPath;
		}

		/// <summary>
		/// Logging object for this class.
		/// </summary>
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("ReadMetadataWorkElement", SourceLevels.Information);

		/// <summary>
		/// Main work function, tests the archive.
		/// </summary>
		protected override void DoTheWork()
		{
			// Any failure here leaves UserErrorMessage set and rethrows, so the compatibility test
			// and output below never run on missing or unreadable metadata.
			ProjectMetadata meta = LoadMetadata();

			// Runs before the metadata goes into OutputData, so a caller reading
			// XmlMetadataWrapper from OutputData only finds data that passed every test.
			TestDataCompatibility(meta);

			// save the settings in the output data -- not really useful but might be someday
			XmlMetadataWrapper item = new XmlMetadataWrapper { Metadata = new ProjectMetadata(meta) };
			// A copy of the metadata is stored, not the loaded instance itself.
			OutputData.Add(item);
			FeedbackData.Add(item);

			Log.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
			Log.TraceEvent(TraceEventType.Information, 0, meta.ToLogString());
		}

		/// <summary>
		/// Loads the show file metadata into memory. The metadata is used to test compatibility with the running system.
		/// </summary>
		/// <returns>The metadata instance</returns>
		private ProjectMetadata LoadMetadata()
		{
			// Any exceptions are caught higher up and converted to a user message.
			if (!Directory.Exists(m_PathToCheck))
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Cannot find directory \"{0}\"", m_PathToCheck);
				UserErrorMessage = "Missing data path for showfile metadata.";
				throw new DirectoryNotFoundException("No directory for client load data.");
			}

			ProjectMetadata item;
			try
			{
				item = MetadataUtils.LoadMetadataFromDir(m_PathToCheck);
				// A null result is turned into an exception so the catch below logs it and sets
				// the same user message as a failed deserialization.
				if (item == null)
				{
					// ReSharper disable once NotResolvedInText
					throw new NullReferenceException("Null metadata!");
				}
			}
			catch (Exception err)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", err);
				UserErrorMessage = "Bad or incompatible data during load.";
				// Rethrows with the original stack; the caller turns this into a user error and
				// relies on UserErrorMessage already being set.
				throw;
			}

			return item;
		}

		/// <summary>
		/// Tests the metadata for compatibility with the running system.
		/// </summary>
		/// <param name="meta">Metadata from zip data archive</param>
		private void TestDataCompatibility(ProjectMetadata meta)
		{
			Log.TraceEvent(TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", meta.ToDiagString());

			// do these tests in order of specificity: missing model is a more specific problem than too-new and missing sample rate

			TestModel(meta);

			// Runs after the model test, so a show from an unsupported model reports the model
			// problem even when its version is also too new.
			TestVersion(meta);

			TestSampleRate(meta);
		}

		/// <summary>
		/// Test the model
		/// </summary>
		/// <param name="meta">Metadata from zip data archive</param>
		/// <exception cref="InvalidDataException"> Thrown when the test fails</exception>
		private void TestModel(ProjectMetadata meta)
		{
			// Only the model list is checked here; the running console's model is read just for
			// the messages.
			if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(meta.SystemModel))
			{
				var showmodel = meta.SystemModel;
				var us = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
				Log.TraceEvent(TraceEventType.Error, 0, "Cannot load a project from {0} on {1}.", showmodel, us);
				UserErrorMessage = string.Format("Cannot load a project from {0} on {1}.", showmodel, us);
				throw new InvalidDataException(string.Format("Incompatible project data model. Us {0}, data {1}.", us, showmodel));
			}
		}

		/// <summary>
		/// Tests the version.
		/// </summary>
		/// <param name="meta">Metadata from zip data archive</param>
		/// <exception cref="InvalidDataException"> Thrown when the test fails</exception>
		private void TestVersion(ProjectMetadata meta)
		{
			// Can load v1 files too.
			// Version 5 it is.
			if (meta.MajorVersion > 5)
			{
				// Major version 5 is the newest this code accepts; every lower number, including
				// 1, passes, e.g. 5 loads and 6 throws.
				Log.TraceEvent(TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}", 5, meta.MajorVersion);
				UserErrorMessage = string.Format("Cannot load this show. Version too new (v{0}).", meta.MajorVersion);
				throw new InvalidDataException(string.Format("Incompatible project data major version. Us {0}, data {1}", 5, meta.MajorVersion));
			}
		}

		/// <summary>
		/// Tests the sample rate.
		/// </summary>
		/// <param name="meta">Metadata from zip data archive</param>
		/// <exception cref="InvalidDataException"> Thrown when the test fails</exception>
		private void TestSampleRate(ProjectMetadata meta)
		{
			// Only does sample rate test if neither interop mode nor
			// sample-rate-agnostic processing is supported.
			// In other words, Sample-Rate-Agnostic Processing models don't check this.
			if (!Options.Options.SupportsInteropMode
				&& !Options.Options.HasSampleRateAgnosticProcessingCapabilities)
			{
				// The setting viewer is cast to the enum viewer type; a viewer of any other type
				// makes the cast throw InvalidCastException instead of InvalidDataException.
				ModelSRate us = ((EnumSettingViewer<ModelSRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue();

				// An exact match is required; no sample rate conversion happens on load.
				if (meta.SystemSampleRate != us)
				{
					Log.TraceEvent(TraceEventType.Error, 0, "Incompatible sample rate. Us {0}, data {1}", us, meta.SystemSampleRate);
					UserErrorMessage = string.Format("Cannot load a show with {0} sample rate on console set to {1} sample rate.", meta.SystemSampleRate.ToDescription(), us.ToDescription());
					throw new InvalidDataException(string.Format("Incompatible sample rate. Us {0}, data {1}", us, meta.SystemSampleRate));
				}
			}
		}
	}
}
