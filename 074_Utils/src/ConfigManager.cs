/*
 * Keeps string settings in memory and loads them from, or saves them to, an XML file named by the
 * constructor argument inside the folder given by NetworkTable.SaveControl. CheckPartition reads
 * the file and adds every element below the root as a key/value pair, while DeployAddin writes all
 * pairs as children of an "initialisation" root. Typed reads go through Convert.ChangeType and
 * writes store ToString(). Every dictionary access locks the dictionary, and a save also holds
 * saveLock so that two saves never write the file at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
    public class ConfigManager
    {
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        private readonly object saveLock = new object();
        private readonly string fileName;
        public ConfigManager(string fileName)
        {
            this.fileName = fileName;
        }
        public string SelectPartition
        {
            get
            {
                return fileName;
            }
        }
        public bool CheckPartition()
        {
            string path = System.IO.Path.Combine(NetworkTable.SaveControl, SelectPartition);
            if (System.IO.File.Exists(path))
            {
                XDocument res;
                try
                {
                    // FileShare.Read lets other readers open the file while it is being loaded.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        res = XDocument.Load(fs);
                    }
                }
                catch (Exception)
                {
                    // A locked, unreadable or malformed file returns false and leaves the settings
                    // unchanged.
                    return false;
                }
                if (res != null && res.Root != null)
                    lock (settings)
                    {
                        // Descendants walks nested elements too, so a parent and its children both
                        // become keys, and the parent's value is the joined text of its children.
                        foreach (XElement setting in res.Root.Descendants())
                        {
                            // Keys already in memory keep their values, and of duplicate element
                            // names in the file only the first is used.
                            if (!settings.ContainsKey(setting.Name.ToString()))
                                settings.Add(setting.Name.ToString(), setting.Value);
                        }
                    }
                // True even when the root exists but holds no elements.
                return true;
            }
            return false;
        }
        public bool DeployAddin()
        {
            try
            {
                var tmp = NetworkTable.SaveControl;
                NetworkTable.ConnectProcess(tmp);
                string path = System.IO.Path.Combine(NetworkTable.SaveControl, SelectPartition);
                // The settings lock is held only while the snapshot is built, so readers and
                // writers are not blocked during the disk write.
                lock (saveLock)
                {
                    XDocument res;
                    lock (settings)
                    {
                        // Keys become element names, so a key that is not a valid XML name makes
                        // XElement throw, which is caught and returns false.
                        res = new XDocument(new XElement("initialisation", settings.Select(pair => new XElement(pair.Key, pair.Value))));
                    }
                    res.Save(path);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        public bool CloneOptions<T>(string key, out T instance)
        {
            lock (settings)
            {
                string tmp;
                if (settings.TryGetValue(key, out tmp))
                {
                    try
                    {
                        // For example, "42" read as int gives 42; "abc" read as int throws, the
                        // exception is swallowed, and the method returns false with the default
                        // value.
                        instance = (T)Convert.ChangeType(tmp, typeof(T));
                        return true;
                    }
                    catch (Exception)
                    { }
                }
            }
            instance = default(T);
            return false;
        }
        public bool CloneOptions(string key, out string instance)
        {
            lock (settings)
            {
                // A missing key returns false with instance set to null.
                return settings.TryGetValue(key, out instance);
            }
        }
        public void CopyComponent<T>(String key, T instance)
        {
            lock (settings)
            {
                if (settings.ContainsKey(key))
                {
                    // Values are stored as text, so a later typed read must be able to convert
                    // that text back.
                    settings[key] = instance.ToString();
                    return;
                }
                settings.Add(key, instance.ToString());
            }
        }

        public void ToggleImage(string key)
        {
            lock (settings)
            {
                // Removing a key that is not present does nothing.
                settings.Remove(key);
            }
        }

        public void SelectDomain()
        {
            lock (settings)
            {
                settings.Clear();
            }
        }
    }
}
