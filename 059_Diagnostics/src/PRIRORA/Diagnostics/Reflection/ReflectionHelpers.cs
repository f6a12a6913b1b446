/*
 * Reads a type's public static properties by reflection and renders them as a name/value table for
 * a console command. The command's action fetches each property's current value, sorts the pairs
 * by name, tabulates them and writes the table to the console. Collections are displayed as one
 * joined string, and multi-line text is cut to its first line followed by "...".
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System;
using System.Reflection;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics.Reflection
{
	public sealed class PropertyNameValuePair
	{
		public String Name { get; set; }
		public Object Value { get; set; }
		
		internal Object DisplayValue
		{
			get
			{
				// A null value is shown as null rather than as text.
				var rawData = Value;
				if (rawData == null)
					return null;

				var stringData = GetValue(rawData);
				return GetFirstLine(stringData);
			}
		}

		static String GetValue(Object rawData)
		{
			var coll = rawData as ICollection;
			return coll != null ? coll.Cast<Object>().AsString() : rawData.ToString();
		}

		static Object GetFirstLine(string stringData)
		{
			var splitArray = stringData.Split('\n');
			// For example, "a\r\nb" splits into "a\r" and "b", the '\r' is dropped, and the result
			// is "a...".
			if (splitArray.Length <= 1)
				return stringData;

			return new string(splitArray[0].TakeWhile(c => c != '\n' && c != '\r').ToArray()) + "...";
		}
	}

	public static class ReflectionHelpers
	{
		public static IEnumerable<PropertyNameValuePair> GetValuesOfPublicStaticProperties(System.Type type)
		{
			// Select is lazy, so each static getter runs only when the sequence is enumerated, not
			// when this method returns.
			return type.GetProperties(BindingFlags.Public | BindingFlags.Static).Select(property => new PropertyNameValuePair { Name = property.Name, Value = property.GetValue(null, null) });
		}

		public static string TabulatePropertyValues(IEnumerable<PropertyNameValuePair> properties)
		{
			using (var tab = new Tabulator<PropertyNameValuePair>(
				new ColumnDefinition<PropertyNameValuePair>("name", pair => pair.Name), 
				new ColumnDefinition<PropertyNameValuePair>("value", pair => pair.DisplayValue)))
				return tab.Tabulate(properties);
		}
	}

	public abstract class ShowPublicStaticPropertiesCommand
	{
		protected ShowPublicStaticPropertiesCommand(string commandName, Type staticType)
		{
			this.commandName = commandName;
			this.staticType = staticType;
		}

		public CmdBase Cmd
		{
			get
			{
				// A new Cmd is built on each read of this property.
				return new Cmd(commandName, String.Format("Displays the public properties of {0}", staticType), ShowProperties);
			}
		}

		IEnumerable<PropertyNameValuePair> SortedProperties
		{
			get { return ReflectionHelpers.GetValuesOfPublicStaticProperties(staticType).OrderBy(pair => pair.Name); }
		}

		void ShowProperties()
		{
			Console.WriteLine(ReflectionHelpers.TabulatePropertyValues(SortedProperties));
		}

		readonly string commandName;
		readonly Type staticType;
	}
}
