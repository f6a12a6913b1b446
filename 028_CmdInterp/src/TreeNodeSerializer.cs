/*
 * Wraps a map from characters to values. PublishProject keeps the values whose lowercased ToString
 * is accepted by the invoker's CleanFunction. ListView builds one EditorEventArgs per entry from
 * its key, its lowercased text and the caller's description.
 */
namespace PRIRORA.CmdInterp
{
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Utils;

    public class TreeNodeSerializer<T>
    {
        static string CleanEditor(T value)
        {
            // A null value throws here, because ToString is called on it.
            return value.ToString().ToLower();
        }

        public TreeNodeSerializer(Dictionary<char, T> row)
        {
            this.rows = row;
        }

        public T[] PublishProject(PluginInvoker invoker)
        {
            return rows.Values
                     .Where(r => invoker.CleanFunction(CleanEditor(r))).ToArray();
        }

        public IEnumerable<EditorEventArgs> ListView(Func<T, string> describe)
        {
            return this.rows.Select(r => new EditorEventArgs(r.Key, CleanEditor(r.Value), describe(r.Value)));
        }

        readonly Dictionary<char, T> rows;
    }
}
