/*
 * IniFile keeps string key/value pairs in memory and loads them from, or saves them to, an XML
 * file in SystemFilePaths.IniFileDir. The file has an "initialisation" root with one element per
 * key. Values are stored as strings and converted to the requested type when read. Every member
 * that touches the dictionary locks it, so one instance can be shared across threads.
 * GlobalSettings is a bag of boolean flags that is persisted separately through
 * FileSerializableObject.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
   #region Primary class

   public class IniFile
   {
      private readonly string _filename;
      private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
      private readonly object _saveLock = new object();

      public IniFile(string fileName)
      {
         _filename = fileName;
      }

      public string Filename => _filename;

      /// <summary>
      /// Merges into the current entries rather than replacing them, and keeps any existing key.
      /// Returns false if the file is missing or cannot be opened or parsed. Returns true for a
      /// readable file even when it adds nothing.
      /// </summary>
      public bool TryLoad()
      {
         var filePath = Path.Combine(SystemFilePaths.IniFileDir, Filename);

         if (File.Exists(filePath))
         {
            XDocument xml;

            try
            {
               using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
               {
                  xml = XDocument.Load(fs);
               }
            }
            catch (Exception)
            {
               return false;
            }

            if (xml?.Root != null)
            {
               lock (_properties)
               {
                  // Descendants walks every level, so nested elements become entries of their own
                  // and a parent's value is the joined text of its children. When element names
                  // repeat, the first occurrence wins.
                  foreach (var element in xml.Root.Descendants())
                  {
                     if (!_properties.ContainsKey(element.Name.ToString()))
                        _properties.Add(element.Name.ToString(), element.Value);
                  }
               }
            }

            return true;
         }

         return false;
      }

      public bool TrySave()
      {
         try
         {
            // Creates the directory if needed before saving, so the first save succeeds without
            // it.
            SystemFilePaths.CheckCreateDataDir(SystemFilePaths.IniFileDir);
            var filePath = Path.Combine(SystemFilePaths.IniFileDir, Filename);
            XDocument xml;

            // The document is built under the lock and saved outside it, so callers are not held
            // up by disk writes; saves of the file take their own lock, one at a time.
            lock (_saveLock)
            {
               lock (_properties)
               {
                  // Each key becomes an element name, so a key that is not a valid XML name (for
                  // example one containing a space) makes XElement throw, and TrySave returns
                  // false.
                  xml = new XDocument(new XElement("initialisation", from v in _properties select new XElement(v.Key, v.Value)));
               }

               xml.Save(filePath);
            }
         }
         catch (Exception)
         {
            return false;
         }

         return true;
      }

      /// <summary>
      /// Converts the stored string with Convert.ChangeType under the current culture: "42" as int
      /// gives 42. "abc" as int fails, giving default(T) and false, just as a missing key does.
      /// </summary>
      public bool TryGet<T>(string key, out T value)
      {
         lock (_properties)
         {
            string temp;
            if (_properties.TryGetValue(key, out temp))
            {
               try
               {
                  value = (T) Convert.ChangeType(temp, typeof(T));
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
      /// For a string out argument this overload wins over the generic one and returns the raw
      /// stored text, or null on a miss.
      /// </summary>
      public bool TryGet(string key, out string value)
      {
         lock (_properties)
         {
            return _properties.TryGetValue(key, out value);
         }
      }

      /// <summary>
      /// Stores value.ToString(), so a null value throws. A bool is stored as "True", which
      /// TryGet&lt;bool&gt; reads back as true.
      /// </summary>
      public void Set<T>(string key, T value)
      {
         lock (_properties)
         {
            if (_properties.ContainsKey(key))
               _properties[key] = value.ToString();
            else
               _properties.Add(key, value.ToString());
         }
      }

      public void Remove(string key)
      {
         lock (_properties)
         {
            _properties.Remove(key);
         }
      }

      public void Clear()
      {
         lock (_properties)
         {
            _properties.Clear();
         }
      }
   }

   #endregion

   #region Helper class

   /// <summary>
   /// Every flag starts false, so an instance read from a file that lacks a setting leaves that
   /// setting off.
   /// </summary>
   public sealed class GlobalSettings : FileSerializableObject<GlobalSettings>
   {
      private bool _pretendOnAConsole;
      private bool _showEmbeddedSetupMenus;
      private bool _connectToDsp;
      private bool _downloadDspCode;
      private bool _allowTaCoAutoConnectAsEngineer;
      private bool _displayFullScreen;
      private bool _convertMouseEventsToTouch;

      #region Serializable Properties

      public bool PretendOnAConsole
      {
         get { return _pretendOnAConsole; }
         set { _pretendOnAConsole = value; }
      }

      public bool ShowEmbeddedSetupMenus
      {
         get { return _showEmbeddedSetupMenus; }
         set { _showEmbeddedSetupMenus = value; }
      }

      public bool ConnectToDsp
      {
         get { return _connectToDsp; }
         set { _connectToDsp = value; }
      }

      public bool DownloadDspCode
      {
         get { return _downloadDspCode; }
         set { _downloadDspCode = value; }
      }

      public bool AllowTaCoAutoConnectAsEngineer
      {
         get { return _allowTaCoAutoConnectAsEngineer; }
         set { _allowTaCoAutoConnectAsEngineer = value; }
      }

      public bool DisplayFullScreen
      {
         get { return _displayFullScreen; }
         set { _displayFullScreen = value; }
      }

      public bool ConvertMouseEventsToTouch
      {
         get { return _convertMouseEventsToTouch; }
         set { _convertMouseEventsToTouch = value; }
      }

      #endregion
   }

   #endregion
}
