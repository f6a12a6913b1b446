/*
 * Holds string settings in memory keyed by name and persists them as an XML file at SearchServer
 * combined onto BookmarkTreePaneSite.RebuildMethod. OrderDisk merges the file into the map, the
 * accessors read, convert, set and remove entries under a lock on the map, and RebuildStore writes
 * the whole map back; nothing reaches disk until RebuildStore is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
    public class ProjectStackPaneSite
    {
        readonly string fileName;
        readonly Dictionary<string, string> values = new();
        private readonly object saveLock = new object();

        public ProjectStackPaneSite(string childHandler)
        {
            this.fileName = childHandler;
        }

        public string SearchServer => fileName;

        public bool OrderDisk()
        {
            string iniFileName = Path.Combine(BookmarkTreePaneSite.RebuildMethod, SearchServer);

            // A missing file, or one that cannot be opened or parsed, returns false and leaves the
            // map unchanged.
            if (File.Exists(iniFileName))
            {
                XDocument? doc = null;
                try
                {
                    using (var fs = new FileStream(iniFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        doc = XDocument.Load(fs);
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                if (doc is {Root: not null})
                {
                    lock (values)
                    {
                        // Every descendant, not just direct children, becomes an entry named after
                        // its element with the element's whole text as value; keys already present
                        // are kept, so earlier values and the first duplicate in the file win.
                        foreach (var e in doc.Root.Descendants())
                        {
                            if (!values.ContainsKey(e.Name.ToString()))
                            {
                                values.Add(e.Name.ToString(), e.Value);
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        public bool RebuildStore()
        {
            // Any exception, such as a key that is not a valid XML element name, becomes a false
            // result.
            try
            {
                BookmarkTreePaneSite.DeployDisk(BookmarkTreePaneSite.RebuildMethod, null, null, null);
                string iniFileName = Path.Combine(BookmarkTreePaneSite.RebuildMethod, SearchServer);

                // saveLock serializes concurrent saves, while the map lock is held only while
                // building the document, so readers and writers are not blocked during the disk
                // write.
                lock (saveLock)
                {
                    XDocument doc;
                    lock (values)
                    {
                        doc = new XDocument(
                            new XElement("initialisation",
                                from ele in values select ToElement(ele)));
                    }

                    doc.Save(iniFileName);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public bool AttachAssistant<T>(string childHandler, out T? sessionPosition)
        {
            string? strVal;
            bool found;
            lock (values)
            {
                found = values.TryGetValue(childHandler, out strVal);
            }

            if (found)
            {
                try
                {
                    // Conversion runs outside the lock via Convert.ChangeType; a stored "42" read
                    // as int gives 42 and true, while "abc" gives default and false.
                    sessionPosition = (T) Convert.ChangeType(strVal, typeof(T));
                    return true;
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            sessionPosition = default;
            return false;
        }

        public bool AttachAssistant(string childHandler, out string? sessionPosition)
        {
            lock (values)
            {
                var returnVal = values.TryGetValue(childHandler, out sessionPosition);
                return returnVal;
            }
        }

        public void DisconnectServer<T>(string childHandler, T sessionPosition)
        {
            lock (values)
            {
                if (values.ContainsKey(childHandler))
                {
                    // A null value throws here because ToString is called on it; otherwise the
                    // value's text replaces any earlier entry.
                    values[childHandler] = sessionPosition!.ToString()!;
                }
                else
                {
                    values.Add(childHandler, sessionPosition!.ToString()!);
                }
            }
        }

        public void AttachContext(string childHandler)
        {
            lock (values)
            {
                values.Remove(childHandler);
            }
        }

        public void CloseConfig()
        {
            lock (values)
            {
                values.Clear();
            }
        }

        static XElement ToElement(KeyValuePair<string, string> entry)
        {
            return new XElement(entry.Key, entry.Value);
        }
    }
}
