/*
 * Holds string settings in memory by name, guarded by a lock on the dictionary. BatchBuildTemplate
 * fills them from an XML file in the settings directory. The UncheckAction overloads read them,
 * and ExitXmlFile, SearchComponent and UncheckRegistry change them. SortPlugin writes them all
 * back as child elements of an "initialisation" root, and changes reach the file only then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib {
    public class SymbolAspectToken {
        private readonly string fileName;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        /// <summary>
        /// Serialises saves of this instance, so two of its saves never write the file at the same
        /// time.
        /// </summary>
        private readonly object saveLock = new object();

        #region Handler
        public string PublishClient => this.fileName;

        //Constructor
        /// <summary>
        ///     Initializes a new instance of the <see cref="T:Utils.SymbolAspectToken" /> class.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public SymbolAspectToken(string fileName) {
            this.fileName = fileName;
        }

        public bool BatchBuildTemplate() {
            // Path.Combine returns the file name unchanged when it is already rooted, so an
            // absolute name bypasses the settings directory.
            string path = Path.Combine(SystemFilePaths.IniFileDir, this.PublishClient);
            if (File.Exists(path)) {
                XDocument document = null;
                try {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        document = XDocument.Load(stream);
                } catch (Exception) {
                    return false;
                }
                if (document?.Root != null) {
                    lock (this.values) {
                        // Descendants takes elements at every depth. A name seen twice keeps its
                        // first value, and keys already in memory are not overwritten by the file.
                        foreach (XElement element in document.Root.Descendants()) {
                            if (!this.values.ContainsKey(element.Name.ToString()))
                                this.values.Add(element.Name.ToString(), element.Value);
                        }
                    }
                }
                // Returns true once the file has parsed, even if it added nothing.
                return true;
            }
            // ReSharper disable once RedundantIfElseBlock
            else return false;
        }
        public bool SortPlugin() {
            try {
                SystemFilePaths.CheckCreateDataDir(SystemFilePaths.IniFileDir, null, null, null);

                string path = Path.Combine(SystemFilePaths.IniFileDir, this.PublishClient);

                lock (saveLock) {
                    XDocument document;
                    // The document is built as a snapshot under the values lock and written
                    // outside it, so readers and setters are not blocked by disk I/O.
                    lock (this.values) {
                        document = new XDocument(
                            new XElement("initialisation",
                                // ReSharper disable once PossibleNullReferenceException
                                from entry in this.values
                                select new XElement(entry.Key, entry.Value)));
                    }
                    document.Save(path);
                }
            } catch (Exception) {
                // Any failure gives false, including a key that is not a valid XML element name,
                // which XElement rejects.
                return false;
            }
            return true;
        }
        public bool UncheckAction<T>(string key, out T value) {
            // Read under the lock; a failed conversion returns false with the default value.
            bool found;
            string text;
            lock (this.values)
                found = this.values.TryGetValue(key, out text);
            if (found)
                try {
                    // The conversion uses the current culture: reading "42" as int gives true and
                    // 42, while "abc" gives false and 0.
                    value = (T)Convert.ChangeType(text, typeof(T));
                    return true;
                } catch (Exception) {
                }
            value = default(T);
            return false;
        }
        public bool UncheckAction(string key, out string value) {
            lock (this.values)
                return this.values.TryGetValue(key, out value);
        }
        public void ExitXmlFile<T>(string key, T value) {
            lock (this.values) {
                if (this.values.ContainsKey(key))
                    this.values[key] = value.ToString();
                else
                    this.values.Add(key, value.ToString());
            }
        }
        public void SearchComponent(string key) {
            lock (this.values) {
                this.values.Remove(key);
            }
        }
        /// <summary>
        /// Clears memory only; the file keeps its contents until the next save.
        /// </summary>
        public void UncheckRegistry() {
            lock (this.values) {
                this.values.Clear();
            }
        }

        #endregion
    }
}
