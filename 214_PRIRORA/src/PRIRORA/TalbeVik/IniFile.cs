/*
 * Keeps string settings in an in-memory dictionary and stores them as a flat XML document named
 * Filename in the shared ini directory. TryLoad merges the file into the dictionary, TrySave
 * writes the whole dictionary back, and the getters, Set, Remove and Clear touch only memory,
 * converting with the invariant culture. Every dictionary access happens under a lock on the
 * dictionary, and saves are serialised by a second lock. Nothing reaches disk until TrySave is
 * called.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JetBrains.Annotations;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    public class IniFile
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("IniFile");

        public string Filename
        {
            get
            {
                return fileName;
            }
        }

        private readonly string fileName;

        public IniFile(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// Returns false when the file is missing or cannot be opened or parsed, and true once it
        /// parses, even if nothing is added. Every element at any depth becomes a key, and a key
        /// already in memory is kept, so values set before loading win over the file and a repeated
        /// element name keeps its first value.
        /// </summary>
        [MustUseReturnValue("Do you want to use the return value?")]
        public bool TryLoad()
        {
            var filePath = Path.Combine(SystemFilePaths.IniFileDir, Filename);

            if (File.Exists(filePath))
            {
                XDocument doc;

                try
                {
                    // FileShare.Read lets other readers open the file while it is being loaded.
                    using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        doc = XDocument.Load(fileStream);
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "TryLoad threw {0}", ex);
                    return false;
                }

                if (doc != null && doc.Root != null)
                {
                    lock (values)
                    {
                        foreach (var elem in doc.Root.Descendants())
                        {
                            if (!values.ContainsKey(elem.Name.ToString()))
                                values.Add(elem.Name.ToString(), elem.Value);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the ini directory if needed and returns false on any exception. A key that is
        /// not a valid XML name, such as "2nd key", makes the XElement constructor throw, so the
        /// whole save fails.
        /// </summary>
        [MustUseReturnValue("Do you want to use the return value?")]
        public bool TrySave()
        {
            try
            {
                Directory.CreateDirectory(SystemFilePaths.IniFileDir);
                var savePath = Path.Combine(SystemFilePaths.IniFileDir, Filename);

                // Serialises saves, so two tasks never write this file at the same moment.
                lock (saveLock)
                {
                    XDocument doc;

                    lock (values)
                    {
                        // The document is built from a snapshot taken under the values lock, so
                        // Set calls made while it is written do not change this save.
                        doc = new XDocument(new XElement("initialisation", values.Select(
                                                             keyValue =>
                                                             new XElement(keyValue.Key, keyValue.Value))));
                    }

                    // Written outside the values lock so a slow disk doesn't block readers and
                    // writers of the values.
                    doc.Save(savePath);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TrySave threw {0}", ex);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Converts the stored text with Convert.ChangeType and the invariant culture. A failed
        /// conversion, such as "1.5" requested as int, is traced and gives false with the default
        /// value, the same result as a missing key.
        /// </summary>
        [MustUseReturnValue("Do you want to use the return value?")]
        public bool TryGet<T>(string key, out T value)
        {
            lock (values)
            {
                string strValue;
                if (values.TryGetValue(key, out strValue))
                {
                    try
                    {
                        value = (T) Convert.ChangeType(strValue, typeof (T), CultureInfo.InvariantCulture);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "TryGet threw {0}", ex);
                    }
                }
            }

            value = default(T);
            return false;
        }
        
        /// <summary>
        /// Returns the raw stored text with no conversion; value is null when the key is absent.
        /// </summary>
        [MustUseReturnValue("Do you want to use the return value?")]
        public bool TryGet(string key, out string value)
        {
            lock (values)
            {
                return values.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// Adds or overwrites the value in memory only.
        /// </summary>
        public void Set<T>(string key, T value)
        {
            lock (values)
            {
                var text = value is IFormattable
                               ? ((IFormattable) value).ToString(null, CultureInfo.InvariantCulture)
                               : value.ToString();
                if (values.ContainsKey(key))
                {
                    // Stored with the invariant culture, matching how TryGet parses; a value is
                    // not null-checked, so null throws.
                    values[key] = text;
                }
                else
                {
                    values.Add(key, text);
                }
            }
        }

        /// <summary>
        /// Removing a key that is absent does nothing; the file changes only at the next TrySave.
        /// </summary>
        public void Remove(string key)
        {
            lock (values)
            {
                values.Remove(key);
            }
        }

        /// <summary>
        /// Clears the local copy only: won't delete the file
        /// </summary>
        public void Clear()
        {
            lock (values)
            {
                values.Clear();
            }
        }

        /// <summary>
        /// Maps element names to their text; it is read and written only under a lock on itself.
        /// </summary>
        private readonly Dictionary<string, string> values =
            new Dictionary<string, string>();

        private readonly object saveLock = new object();
    }
}
