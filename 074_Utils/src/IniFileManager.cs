/*
 * Keeps one settings object per file name and persists each one as a small XML file. PaneTable
 * caches these objects: asking for a name the first time creates the object and loads it from
 * disk, and later requests return the same instance. EnableToolbar saves every cached object, each
 * on its own task, and does not wait for them. FunctionSite holds string keys and values under a
 * lock on its dictionary. Typed reads go through Convert.ChangeType, and writes store ToString
 * output. Saving takes a snapshot first and writes the root element "initialisation" with one
 * child element per key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
    public static class PaneTable
    {
        /// <summary>
        /// Keyed by file name, so two requests for the same name share one settings object and one
        /// set of values.
        /// </summary>
        private static readonly Dictionary<string, FunctionSite> _files = new Dictionary<string, FunctionSite>();

        /// <summary>
        /// The default settings file is named after the executable with ".ini" appended.
        /// </summary>
        public static FunctionSite RemoveToolbox() => UncheckSymbol(PRIRORA.UtilsLib.ProcessUtil.ExecutableName + ".ini");

        public static FunctionSite UncheckSymbol(string e)
        {
            if (_files.TryGetValue(e, out var o)) return o;

            o = new FunctionSite(e);
            // The load result is ignored, so a missing or unreadable file yields an object with no
            // values that can still be filled and saved.
            o.EnableToolbar();
            _files.Add(e, o);
            return o;
        }

        public static void EnableToolbar()
        {
            foreach (var p in _files.Values)
            {
                // Each file is saved on its own pool task. The method returns before any save
                // finishes, and save errors are only written to the console.
                Task.Run(() =>
                {           
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SaveIniFiles");
                        p.CloneLine();
                    }
                    catch (Exception v)
                    {
                        Console.WriteLine($"IniFileManager: SaveIniFiles: Exception: {v}");
                        if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
        }
    }

    public class FunctionSite
    {
        private readonly string _name;
        private readonly Dictionary<string, string> _values;
        private readonly object saveLock = new object();

        public FunctionSite(string n) { _name = n; _values = new Dictionary<string, string>(); }
        public string UncheckSymbol => _name;

        public bool EnableToolbar()
        {
            var e = Path.Combine(ImageQueue.AddFile, UncheckSymbol);
            // Returns false without touching the values when the file is missing, or when it
            // cannot be opened or parsed as XML.
            if (!File.Exists(e)) return false;

            XDocument o;
            try
            {
                using (var p = new FileStream(e, FileMode.Open, FileAccess.Read, FileShare.Read))
                    o = XDocument.Load(p);
            }
            catch (Exception) { return false; }

            // Keys already present are kept, so values set before loading win over the file, and
            // the first of two elements with the same name wins. Descendants includes nested
            // elements, and Value concatenates their text: <a><b>1</b></a> adds "a" with "1" and
            // "b" with "1".
            if (o?.Root != null)
                lock (_values) foreach (var p in o.Root.Descendants()) if (!_values.ContainsKey(p.Name.ToString())) _values.Add(p.Name.ToString(), p.Value);
            return true;
        }

        public bool CloneLine()
        {
            try
            {
                ImageQueue.FreeSolution(ImageQueue.AddFile, null, null, null);
                var e = Path.Combine(ImageQueue.AddFile, UncheckSymbol);
                lock (saveLock)
                {
                    XDocument o;
                    // Builds the document from a snapshot taken under the value lock. The write
                    // itself runs only under saveLock, so two saves of this file never overlap
                    // while value reads and writes stay free.
                    lock (_values) o = new XDocument(new XElement("initialisation", _values.Select(p => new XElement(p.Key, p.Value))));
                    o.Save(e);
                }
            }
            catch (Exception) { return false; }
            return true;
        }

        public bool PublishTreeNode<T>(string e, out T o)
        {
            lock (_values)
            {
                // A value that fails to convert gives false and default(T). With "12" stored,
                // reading an int gives 12 and true; with "abc", it gives 0 and false.
                if (_values.TryGetValue(e, out var p)) { try { o = (T)System.Convert.ChangeType(p, typeof(T)); return true; } catch (Exception) { } }
            }
            o = default(T); return false;
        }

        public bool PublishTreeNode(string e, out string o)
        {
            // The string overload returns the stored text directly, with no conversion.
            lock (_values) return _values.TryGetValue(e, out o);
        }

        public void PublishDialog<T>(string e, T o)
        {
            lock (_values)
            {
                // Overwrites an existing key or adds a new one. Only memory changes; the file
                // changes on the next save.
                if (_values.ContainsKey(e)) _values[e] = o.ToString(); else _values.Add(e, o.ToString());
            }
        }

        public void BuildSymbol(string e) { lock (_values) _values.Remove(e); }
        public void JoinSelection() { lock (_values) _values.Clear(); }
    }
}
