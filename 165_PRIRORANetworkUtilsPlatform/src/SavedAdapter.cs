/*
 * Keeps one ConnectionInfoMemento in memory, backed by an XML file in the configuration directory
 * named after saveName. The getters read only the cached memento and return empty strings until it
 * is loaded or saved. IsSavedMementoValid loads from disk lazily, and SaveAdapterMemento updates
 * the cache and writes the file only when the value changes and disk saving is requested.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
	public class SavedAdapter
	{
		private readonly SeverityTraceSource m_trace;
		private readonly string m_adapterSaveFilePath;
		private ConnectionInfoMemento m_savedMemento;

		public SavedAdapter(SeverityTraceSource trace, string saveName)
		{
			m_trace = trace;
			// For saveName "Lan" the path is ConfigFileDir combined with "Lan.xml".
			m_adapterSaveFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, saveName + ".xml");
		}

		/// <summary>
		/// Getters never trigger a load; call IsSavedMementoValid or LoadConnectionMemento first to
		/// read from disk.
		/// </summary>
		public string GetAdapterUniqueIdentifier()
		{
			return m_savedMemento == null ? string.Empty : m_savedMemento.UniqueIdentifier;
		}

		public string GetAdapterConnectionName()
		{
			return m_savedMemento == null ? string.Empty : m_savedMemento.ConnectionName;
		}

		public string GetAdapterGuidStr()
		{
			return m_savedMemento == null ? string.Empty : m_savedMemento.GuidStr;
		}

		public bool IsSavedMementoValid()
		{
			// Reads the file only while nothing is cached; once a memento is held, later file
			// changes are not picked up here.
			return m_savedMemento != null || LoadConnectionMemento();
		}

		/// <summary>
		/// A missing file leaves any cached memento in place, so it can still return true. If
		/// deserialization throws, the exception is logged, false is returned and the previous
		/// memento is kept because the assignment never happens.
		/// </summary>
		public bool LoadConnectionMemento()
		{
			try
			{
				if (File.Exists(m_adapterSaveFilePath))
				{
					// reload the saved memento
					m_trace.TraceEvent(TraceEventType.Verbose, 0, "ConnectionInfoMemento: loading file path \"" + m_adapterSaveFilePath + "\"");
					m_savedMemento = FileSerializableObject<ConnectionInfoMemento>.DeserializeViaXmlSerializer(m_adapterSaveFilePath);
				}
				else
				{
					m_trace.TraceEvent(TraceEventType.Warning, 0, "ConnectionInfoMemento: the file path \"" + m_adapterSaveFilePath + "\" was not found");
				}

				return m_savedMemento != null;
			}
			catch (Exception e)
			{
				m_trace.TraceEvent(TraceEventType.Warning, 0, "ConnectionInfoMemento: failed to load from file {0}", e);
				return false;
			}
		}

		public void SaveAdapterMemento(ConnectionInfoMemento newAdapterMemento, bool saveAdapterSelectionOnDisk)
		{
			// An equal memento changes nothing and causes no disk write.
			if (m_savedMemento != null && m_savedMemento.Equals(newAdapterMemento))
			{
				return;
			}

			// The cache is updated before the write, so a failed or skipped write still changes
			// what the getters return.
			m_savedMemento = newAdapterMemento;

			if (!saveAdapterSelectionOnDisk)
			{
				return;
			}

			try
			{
				FileSerializableObject<ConnectionInfoMemento>.SerializeViaXmlSerializer(newAdapterMemento, m_adapterSaveFilePath);
				m_trace.TraceEvent(TraceEventType.Information, 0, "SaveAdapterMemento: saving connection info memento to file {0}", m_adapterSaveFilePath);
			}
			catch (Exception e)
			{
				m_trace.TraceEvent(TraceEventType.Error, 0, "SaveAdapterMemento: failed to save {0} to file", e);
			}
		}
	}
}
