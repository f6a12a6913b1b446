/*
 * Keeps a string-to-string settings map in memory and stores it as a flat XML file at RegisterPath
 * combined with MenuItemSet.CheckPane. OrderStore merges the file into the map, SearchMenuItem
 * writes the whole map back under an "initialisation" root, and the other methods read, set,
 * remove or clear entries. Every access to the map locks on the map itself. Saving also holds
 * saveLock outside that lock, so two saves never write the file at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
    public class DatabaseEditor
    {
        private readonly string fileName;

        /// <summary>
        /// Keys become XML element names on save. Values are kept as strings and converted when
        /// read.
        /// </summary>
        private readonly Dictionary<string, string> values =
            new Dictionary<string, string>();
        private readonly object saveLock = new object();

        public DatabaseEditor(string fileName)
            => this.fileName = fileName;

        public string RegisterPath => this.fileName;

        public Boolean OrderStore()
        {
            var value = Path.Combine(MenuItemSet.CheckPane, RegisterPath);

            // A missing file returns false and leaves the map untouched.
            if (!File.Exists(value)) return false;

            XDocument data;

            // Any I/O or XML parse error makes the load return false without changing the map.
            try
            {
                using (var stream = new FileStream(value,
                                FileMode.Open,                                   // 文件已存在时打开它
                                FileAccess.Read,                                 // 从文件中读取数据
                                FileShare.Read))                                 // 允许其他的读取到访问文件 
                {
                    data = XDocument.Load(stream);
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Descendants walks every nested element, not just the root's children, and a parent's
            // Value joins all the text below it. Keys already in memory win over the file, so
            // loading after DetachPane keeps the newer value. Of two same-named elements in the
            // file, the first one is kept.
            if (data?.Root != null)
                lock (this.values)
                    foreach (XElement element in data.Root.Descendants())
                        if (!this.values.ContainsKey(element.Name.ToString()))
                            this.values.Add(element.Name.ToString(), element.Value);
            return true;
        }

        public Boolean SearchMenuItem()
        {

            try
            {
                MenuItemSet.JoinConnection(MenuItemSet.CheckPane, null, null, null);

                string filePath = Path.Combine(MenuItemSet.CheckPane, RegisterPath);

                // The document is built from a snapshot taken under the map lock and saved outside
                // that lock, so reads and writes of the map do not wait on disk I/O.
                lock (saveLock)
                {
                    XDocument file;
                    lock (this.values)
                    {
                        file = new XDocument(
                                new XElement("initialisation", this.values.Select(
                                        ToElement)));
                    }
                    // A key that is not a valid XML name makes ToElement throw, and that, like any
                    // other save error, returns false.
                    file.Save(filePath);
                }
            }
            catch (Exception)
            {
                return false ;
            }


            return true ;
        }

        /// <summary>
        /// Converts the stored text with Convert.ChangeType using the current culture, so "42" read
        /// as int gives 42. A missing key or a failed conversion returns false, with result set to
        /// default(T).
        /// </summary>
        public bool HideActivity<T>(string element, out T result)
        {
            lock (this.values)
            {
                if (this.values.TryGetValue(element, out string value))
                {
                    try
                    {
                        result = (T)Convert.ChangeType(value, typeof(T));
                        return true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            result = default(T);
            return false;
        }

        public bool HideActivity(
               string element, out string result)
        {
            lock (this.values)
                return this.values.TryGetValue(element, out result);
        }

        /// <summary>
        /// Stores value.ToString(), so a null reference value throws. An existing key is
        /// overwritten.
        /// </summary>
        public void DetachPane<T>(string element, T value)
        {
            lock (this.values)
            {
                if (this.values.ContainsKey(element))
                    this.values[element] = value.ToString();
                else
                    this.values.Add(element, value.ToString());
            }
        }

        /// <summary>
        /// Removing a key that is not present does nothing.
        /// </summary>
        public void ShowXmlFile(string element)
        {
            lock (this.values)
                this.values.Remove(element);
        }

        public void ProcessTeltanex()
        {
            lock (this.values)
                this.values.Clear();
        }

        /// <summary>
        /// Turns one entry into an element named by the key, with the value as its text.
        /// </summary>
        private static XElement ToElement(KeyValuePair<string, string> element)
        => new XElement(element.Key, element.Value);
    }
}
