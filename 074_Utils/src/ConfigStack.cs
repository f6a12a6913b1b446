using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///   Holds configuration values that are persisted to an XML file.
    /// </summary>
    public class ConfigStack
    {
        /// <summary>
        /// Only a file name; ListView and CleanFunction combine it with
        /// SystemFilePaths.IniFileDir to get the full path.
        /// </summary>
        private readonly string fileName;

        /// <summary>
        ///   Maps configuration keys to their stored values.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly object saveLock = new object();
        public ConfigStack(string fileName)
        {
            this.fileName = fileName;
        }

        public string PublishProject
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        ///   Reads through the config XML file to fetch the previous configuration, and load into <see cref="values" />.
        /// </summary>
        public bool ListView()
        {
            // A missing file is reported as false and leaves the stored values untouched.
            string filePath = Path.Combine(SystemFilePaths.IniFileDir, PublishProject);
            if (!File.Exists(filePath))
            {
                return false;
            }

            XDocument document;
            // Any open or parse failure returns false rather than throwing, so callers only see
            // success or failure.
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    document = XDocument.Load(fileStream);
                }
            }
            catch (Exception)
            {
                return false;
            }
            if (document != null && document.Root != null)
            {
                lock (values)
                {
                    // Descendants walks every nested element, not only direct children, so nested
                    // elements become flat keys by local tag name.
                    foreach (XElement metaElement in document.Root.Descendants())
                    {
                        // Keys already in memory win over the file, so a load never overwrites
                        // values set before it; a repeated tag keeps its first value.
                        if (!values.ContainsKey(metaElement.Name.ToString()))
                        {
                            values.Add(metaElement.Name.ToString(), metaElement.Value);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        ///   Saves the previously used configurations in an XML file.
        /// </summary>
        public bool CleanFunction()
        {
            try
            {
                // Called before the save on the same folder, ahead of building the path.
                SystemFilePaths.CheckCreateDataDir(SystemFilePaths.IniFileDir);
                string filePath = Path.Combine(SystemFilePaths.IniFileDir, PublishProject);
                lock (saveLock)
                {
                    XDocument document;
                    // The document is built under the lock so a snapshot of the values is written; the
                    // file save itself runs outside the lock.
                    lock (values)
                    {
                        document = new XDocument(
                            new XElement("initialisation",
                                values.Select(kvp => new XElement(kvp.Key, kvp.Value))));
                    }
                    document.Save(filePath);
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, including the save, is reported as false instead of throwing.
                return false;
            }
        }

        /// <summary>
        /// Attempts to fetch the requested value from the stored values. T must be castable from string.
        /// Returns true if it was successful and sets result to retrieved value.
        /// Returns false if key not found or the value cannot be converted, and sets result to default(T).
        /// </summary>
        /// <typeparam name="T">Type of value expected from the stored values.</typeparam>
        /// <param name="key">Key of value to retrieve.</param>
        /// <param name="value">Retrieved value, default(T) if not found.</param>
        /// <returns>True if key found.</returns>
        public bool JoinMemory<T>(string key, out T value)
        {
            lock (values)
            {
                string valueString;
                if (values.TryGetValue(key, out valueString))
                {
                    try
                    {
                        // Convert.ChangeType uses the current culture, so numbers written under
                        // one culture may fail to parse under another and fall to the default.
                        value = (T)Convert.ChangeType(valueString, typeof(T));
                        return true;
                    }
                    catch (Exception)
                    {
                        // invalid cast; fall through to return the default value
                    }
                }
            }
            // Reached both when the key is missing and when conversion throws.
            value = default(T);
            return false;
        }

        /// <summary>
        ///   Gets the value in the <see cref="values" /> dictionary corresponding to the <paramref name="key" /> passed in.
        /// </summary>
        /// <param name="key">The key of the required value.</param>
        /// <param name="value">The required output value if the value has been successfully obtained from the <see cref="values" /> dictionary.</param>
        /// <returns>
        ///   <c>true</c> if the required value is obtained from the <see cref="values" /> dictionary, <c>false</c> otherwise
        /// </returns>
        public bool JoinMemory(string key, out string value)
        {
            lock (values)
            {
                return values.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// Add new values to key in the stored values. If key is not already present, new value is created.
        /// T must have accurate/meaningfull implementation of ToString() method available.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="key">Key of value.</param>
        /// <param name="value">Value in string representation.</param>
        public void UpdateDirectory<T>(string key, T value)
        {
            lock (values)
            {
                // A null value throws NullReferenceException here, inside the lock, before the
                // dictionary changes.
                if (values.ContainsKey(key))
                {
                    values[key] = value.ToString();
                }
                else
                {
                    values.Add(key, value.ToString());
                }
            }
        }

        /// <summary>
        ///   Checks if the <paramref name="key" /> is present in the <see cref="values" /> dictionary. If it is, removes it.
        /// </summary>
        /// <param name="key">The requested key in the <see cref="values" /> dictionary.</param>
        public void EnableDisk(string key)
        {
            lock (values)
            {
                values.Remove(key);
            }
        }

        /// <summary>
        ///   Clears the <see cref="values" /> dictionary of all data.
        /// </summary>
        public void AddOutline()
        {
            lock (values)
            {
                values.Clear();
            }
        }
    }
}
