namespace PRIRORA.UtilsLib
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;

    #endregion

    /// <summary>
    /// Code to save/restore settings to a file.
    /// They are saved as strings, but retreived with the appropriate type.
    /// </summary>
    public class PersistedSettings
    {
        /// <summary>
        /// Cached version of the file name
        /// </summary>
        private readonly string fileName;

        /// <summary>
        /// In memory list of name/value pairs
        /// </summary>
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();

        /// <summary>
        /// Function to convert contents of dictionary to xml structure.
        /// </summary>
        private static Func<KeyValuePair<string, string>, XElement> toXElement;

        /// <summary>
        ///   Initializes a new instance of the <see cref="PersistedSettings" /> class. 
        ///   Values are read from the file by calling Load.
        /// </summary>
        /// <param name="fileName">
        /// The settings file name.
        /// </param>
        public PersistedSettings(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        ///   Gets the filename of the setting file.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        /// Read value/pair settings from xml file.
        /// </summary>
        /// <returns>
        /// Whether the read operation was successful (if the file exists)
        /// </returns>
        public bool Load()
        {
            // We read in from the file in this instance
            bool readInFromTheFile = false;

            // The file name is resolved under XmlFileLayout.LoadMemory, so FileName alone is not
            // the path on disk.
            string fileName = Path.Combine(XmlFileLayout.LoadMemory, FileName);

            if (File.Exists(fileName))
            {
                XDocument doc = null;
                try
                {
                    using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        doc = XDocument.Load(stream);
                    }
                }
                catch (Exception)
                {
                    // An unreadable or malformed file returns false with the in-memory settings
                    // unchanged, which looks the same as a missing file.
                    return false;
                }

                if (doc != null && doc.Root != null)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(settings, ref lockTaken);

                        // Descendants returns every nested element too, so each element name
                        // becomes a key and its Value is the text of all its children.
                        foreach (XElement element in doc.Root.Descendants())
                        {
                            // Only parse items that are not already in the dictionary
                            // and therefore we can assume the in-memory ones are obviously
                            // more up-to-date than the disc ones.
                            if (!settings.ContainsKey(element.Name.ToString()))
                            {
                                settings.Add(element.Name.ToString(), element.Value);
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(settings);
                        }
                    }
                }

                // True also when the document has no root, as long as it loaded.
                readInFromTheFile = true;
            }

            return readInFromTheFile;
        }

        /// <summary>
        ///   Write out all settings to the xml file.
        /// </summary>
        /// <returns>
        /// Whether the save was successful or not.
        /// </returns>
        public bool Save()
        {
            XDocument document;

            bool lockTaken = false;

            try
            {
                // This runs before the document is built; any exception from it makes Save return
                // false.
                XmlFileLayout.UncheckTemplate(XmlFileLayout.LoadMemory, null, null, null);

                string fileName = Path.Combine(XmlFileLayout.LoadMemory, FileName);

                try
                {
                    Monitor.Enter(settings, ref lockTaken);

                    // The static delegate is created once and reused, instead of allocating a new
                    // one on each save.
                    if (toXElement == null)
                    {
                        toXElement = ToXElement;
                    }

                    // Save a document with values.
                    document = new XDocument(
                        new XElement(
                            "initialisation",
                            from entry in settings select toXElement(entry)));
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(settings);
                    }
                }

                document.Save(fileName);
            }
            catch (Exception)
            {
                // Any failure, including keys that are not valid XML names, returns false with no
                // detail.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Try getting the value stored for the specified key.
        ///   Does not distinguish if no value was returned because it is not defined or the value is
        ///   not convertable.
        /// </summary>
        /// <typeparam name="T">Type to convert to</typeparam>
        /// <param name="key">
        ///   The key of the setting.
        /// </param>
        /// <param name="value">
        ///   The value of the setting, if found.
        /// </param>
        /// <returns>
        /// True if the setting was parsed.
        /// </returns>
        public bool TryGetValue<T>(string key, out T value)
        {
            // This read takes the same lock as the writers.
            string text;
            bool found;
            lock (settings)
            {
                found = settings.TryGetValue(key, out text);
            }

            if (found)
            {
                try
                {
                    // ChangeType uses the current culture, so numbers written under one culture
                    // may fail to parse under another; failures return false with value set to
                    // default.
                    value = (T)Convert.ChangeType(text, typeof(T));
                    return true;
                }
                catch (Exception)
                {
                    // don't care about the exception. value just wasn't available.
                }
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Try getting the value stored for the specified key.
        ///   Does not distinguish if no value was returned because it is not defined or the value is
        ///   not convertable.
        /// </summary>
        /// <param name="key">
        ///   The key of the setting.
        /// </param>
        /// <param name="value">
        ///   The value of the setting, if found.
        /// </param>
        /// <returns>
        /// True if the setting was parsed.
        /// </returns>
        public bool TryGetValue(string key, out string value)
        {
            lock (settings)
            {
                return settings.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// Stores a setting in memory.
        /// </summary>
        /// <typeparam name="T">Type to save</typeparam>
        /// <param name="key">
        ///   The key of the setting.
        /// </param>
        /// <param name="value">
        ///   The value of the setting.
        /// </param>
        public void SetValue<T>(string key, T value)
        {
            bool lockTaken = false;

            try
            {
                Monitor.Enter(settings, ref lockTaken);

                // Set or update the value stored.
                if (settings.ContainsKey(key))
                {
                    // value.ToString() throws for a null value, and that exception reaches the
                    // caller.
                    settings[key] = value.ToString();
                }
                else
                {
                    settings.Add(key, value.ToString());
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(settings);
                }
            }
        }

        /// <summary>
        /// Stops a setting being remembered (in memory only)
        /// </summary>
        /// <param name="key">The key of the setting.</param>
        public void Remove(string key)
        {
            bool lockTaken = false;

            try
            {
                Monitor.Enter(settings, ref lockTaken);

                settings.Remove(key);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(settings);
                }
            }
        }

        /// <summary>
        /// Stops all settings being remembered (in memory only)
        /// </summary>
        public void Clear()
        {
            bool lockTaken = false;

            try
            {
                Monitor.Enter(settings, ref lockTaken);

                settings.Clear();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(settings);
                }
            }
        }

        /// <summary>
        /// Converts from dictionary to xml.
        /// </summary>
        /// <param name="entry">
        /// Name/value
        /// </param>
        /// <returns>
        /// Name/value as XElement.
        /// </returns>
        private static XElement ToXElement(KeyValuePair<string, string> entry)
        {
            return new XElement(entry.Key, entry.Value);
        }
    }
}
