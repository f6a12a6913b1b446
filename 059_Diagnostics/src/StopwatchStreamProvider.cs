/*
 * Turns the public static properties of a type into name and value rows and formats them as text.
 * ActionContext.RemoveImage reads each property by reflection into an OptionsSite. CloneDevice
 * hands the rows to a FormSerializer with a "name" column and a "value" column. The value column
 * comes from SelectPartition, which renders a collection through TextFileService.CloneDevice with
 * a "," separator and any other object with ToString, then cuts multi-line text to its first line
 * plus "...".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// A name and value pair for display.
    /// </summary>
    public sealed class OptionsSite
    {
        public OptionsSite(){}
        public string Name { get; set; }
        public object Value { get; set; }

        internal object SelectPartition
        {
            get
            {
                var obj = this.Value;
                return obj == null ? null : FirstLine(ToText(obj));
            }
        }

        private static string ToText(object value)
        {
            // if it is a collection
            var collectionObj = value as ICollection;
            if (collectionObj != null)
            {
                return TextFileService.CloneDevice(collectionObj, false, false, ",");
            }
            return value.ToString();
        }

        private static object FirstLine(string text)
        {
            var lines = text.Split(new[] { '\n' });
            // Single-line text comes back unchanged. For "abc\r\ndef", the split gives "abc\r" and
            // "def", the first part is cut at the '\r', and the result is "abc...".
            return lines.Length <= 1 ? text : new string(lines[0].TakeWhile(c=>c !=  '\n' && c!= '\r').ToArray()) + "...";
        }
    }

    /// <summary>Lists and formats the public static properties of a type.
    /// </summary>
    public static class ActionContext
    {
        public static IEnumerable<OptionsSite> RemoveImage(Type type)
        {
            // The Select is lazy, so each property getter runs only when the rows are enumerated,
            // and an exception from a getter appears at that point.
            return type.GetProperties(BindingFlags.Static | BindingFlags.Public).Select(property => new OptionsSite() { Name = property.Name, Value = property.GetValue(null) } );
        }

        public static string CloneDevice(IEnumerable<OptionsSite> items)
        {
            using (var writer =
                new FormSerializer<OptionsSite>(
                    new OptionsService<OptionsSite>("name", input => input.Name),
                    new OptionsService<OptionsSite>("value", input => input.SelectPartition)))
            {
                return writer.CheckPartition(items, false);
            }
        }
    }
}
