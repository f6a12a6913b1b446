using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Writes appSettings to an ini file in the current apps root directory.
	/// </summary>
	public class ActivityCollection
	{
		#region Constants

		private readonly string fileName;
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();
		private readonly object saveLock = new object();

		#endregion Constants

		#region Constructors

		public ActivityCollection(string fileName)
		{
			this.fileName = fileName;
		}

		#endregion Constructors

		#region Properties

		public string SaveStore
		{
			get { return fileName; }
		}

		#endregion Properties

		#region Methods

		#region Public

		public bool ExitContext()
		{
			// The name is combined with BookmarkDictionary.Search, so a rooted fileName replaces
			// that folder.
			string path = Path.Combine(BookmarkDictionary.Search, SaveStore);

			if (File.Exists(path))
			{
				XDocument token;

				try
				{
					using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
						token = XDocument.Load(fs);
				}
				catch (Exception)
				{
					// A parse or IO failure returns false and leaves the current values as they
					// were.
					return false;
				}

				if ((token != null) && (token.Root != null))
				{
					lock (values)
					{
						// Descendants takes every nested element, not only children of the root.
						// Keys already in memory win over values in the file.
						foreach (var e in token.Root.Descendants())
						{
							if (!values.ContainsKey(e.Name.ToString()))
								values.Add(e.Name.ToString(), e.Value);
						}
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Saves the ini file out to disk.
		/// </summary>
		/// <returns>True if the file was saved</returns>
		public bool ClearComponent()
		{
			try
			{
				// Creates the folder first so that Save does not fail on a missing directory.
				BookmarkDictionary.SearchDevice(BookmarkDictionary.Search);
				string fullPath = Path.Combine(BookmarkDictionary.Search, SaveStore);
				lock (saveLock)
				{
					XDocument doc;

					// The lock covers only building the document; the slower disk write runs outside
					// it.
					lock (values)
					{
						doc = new XDocument(
								new XElement("initialisation",
									values.Select(i => new XElement(i.Key, i.Value))));
					}

					doc.Save(fullPath);
				}
			}
			catch (Exception)
			{
				// Any failure, including a key that is not a valid XML name, gives false instead
				// of throwing.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets value by key if exists already or default.
		/// </summary>
		public bool CloseDirectory<T>(string key, out T value)
		{
			lock (values)
			{
				string t;
				if (values.TryGetValue(key, out t))
				{
					try
					{
						// A value that cannot convert falls through to default(T) and false.
						value = (T)Convert.ChangeType(t, typeof(T));
						return true;
					}
					catch (Exception)
					{
					}
				}
			}

			value = default(T);
			return false;
		}

		/// <summary>
		/// Gets value by key if exists already. 
		/// </summary>
		public bool CloseDirectory(string key, out string value)
		{
			lock (values)
			{
				return values.TryGetValue(key, out value);
			}
		}

		/// <summary>
		/// Sets value by key if exists already replaces, if not - creates new.
		/// </summary>
		public void ViewAction<T>(string key, T value)
		{
			lock (values)
			{
				// A null value throws NullReferenceException on ToString.
				if (values.ContainsKey(key))
					values[key] = value.ToString();
				else
					values.Add(key, value.ToString());
			}
		}

		/// <summary>
		/// Removes key if it exists.
		/// </summary>
		public void FormatFile(string key)
		{
			lock (values)
			{
				values.Remove(key);
			}
		}

		/// <summary>
		/// Cleares all allocated ini values.
		/// </summary>
		public void ExitMethod()
		{
			lock (values)
			{
				values.Clear();
			}
		}

		#endregion Public

		#endregion Methods
	}
}
