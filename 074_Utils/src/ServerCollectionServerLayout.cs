/*
 * Holds string settings in memory and persists them as an XML file named by DeployIcon inside
 * SystemFilePaths.IniFileDir. PrintStub merges the file's elements into the dictionary,
 * DisconnectAspect writes the whole dictionary back under an "initialisation" root, and the
 * accessors read, convert, set and remove entries. Every access to the dictionary locks on it.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    public class ServerCollectionServerLayout
    {
        private readonly string iniFileName;

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ServerCollectionServerLayout(string iniFileName)
        {
            this.iniFileName = iniFileName;
        }

        public string DeployIcon
        {
            get
            {
                return iniFileName;
            }
        }

        public bool PrintStub()
        {
            bool value;
            string filename;

            // Returns false both for a missing file and, below, for an unreadable or malformed
            // one, so callers cannot tell the two apart.
            filename = Path.Combine(SystemFilePaths.IniFileDir, DeployIcon);
            if (File.Exists(filename))
            {
                XDocument document;

                document = null;
                try
                {
                    // FileShare.Read lets other readers open the file while it is parsed.
                    using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        document = XDocument.Load(stream);
                    }
                }
                catch (Exception)
                {
                    // On failure the dictionary is left as it was.
                    return false;
                }

                if (document?.Root != null)
                {
                    lock (values)
                    {
                        // Descendants covers nested elements at every depth, and a parent's Value
                        // joins all its text; the first occurrence of a name wins and keys already
                        // in memory are kept, so loading merges rather than replaces.
                        foreach (var node in document.Root.Descendants())
                        {
                            if (!values.ContainsKey(node.Name.ToString()))
                            {
                                values.Add(node.Name.ToString(), node.Value);
                            }
                        }
                    }
                }

                value = true;
            }
            else
            {
                value = false;
            }

            return value;
        }

        public bool DisconnectAspect()
        {
            try
            {
                SystemFilePaths.CheckCreateDataDir(SystemFilePaths.IniFileDir, null, null, null);
                var filename = Path.Combine(SystemFilePaths.IniFileDir, DeployIcon);
                XDocument document;
                lock (values)
                {
                    // Keys become element names, so a key that is not a valid XML name throws here
                    // and the method returns false.
                    document = new XDocument(
                        new XElement(
                            "initialisation",
                            from kvp in values
                            select new XElement(kvp.Key, kvp.Value)));
                }

                // The document is built under the lock but saved outside it, so disk I/O does not
                // hold up other callers; an existing file is overwritten.
                document.Save(filename);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false with default(T) when the key is absent or the conversion fails. The read
        /// is locked, like the writes.
        /// </summary>
        public bool QuoteReference<T>(string key, out T value)
        {
            string o;
            bool found;
            lock (values)
            {
                found = this.values.TryGetValue(key, out o);
            }

            if (found)
            {
                try
                {
                    // Uses the current culture, e.g. "42" to int gives 42 and "abc" gives false;
                    // Nullable targets also fail, as Convert.ChangeType does not handle them.
                    value = (T)Convert.ChangeType(o, typeof(T));
                    return true;
                }
                catch (Exception)
                {
                }
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// String overload: no conversion, and value is null when the key is absent.
        /// </summary>
        public bool QuoteReference(string key, out string value)
        {
            lock (values)
            {
                return this.values.TryGetValue(key, out value);
            }
        }

        public void UncheckMethod<T>(string key, T value)
        {
            lock (values)
            {
                if (this.values.ContainsKey(key))
                {
                    // Stored via ToString, which is also culture-dependent; a null value throws
                    // NullReferenceException.
                    this.values[key] = value.ToString();
                }
                else
                {
                    this.values.Add(key, value.ToString());
                }
            }
        }

        public void GenerateDockingPane(string key)
        {
            lock (values)
            {
                // Removing an absent key does nothing.
                values.Remove(key);
            }
        }

        public void DisableWindow()
        {
            lock (values)
            {
                // Affects only memory until DisconnectAspect saves.
                values.Clear();
            }
        }
    }
}
