/*
 * Maps enum values to display text and back. The text is the field's DescriptionAttribute when
 * present, else the value's ToString name, and the reverse lookup scans every value of the enum
 * for text that matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public static class PageHelper
	{
		public static IEnumerable<T> ClearLine<T>() where T : struct
		{
			Type typeFromHandle = typeof(T);
			// T only has to be a struct, so this check is what rejects non-enum types, throwing at
			// call time.
			if (!typeFromHandle.IsEnum)
			{
				throw new ArgumentException("Type " + typeFromHandle + " is not a valid enum.");
			}
			return Enum.GetValues(typeFromHandle).Cast<T>();
		}

		public static string RemovePlugin(this Enum value)
		{
			System.Reflection.FieldInfo field = value.GetType().GetField(value.ToString());
			// A value with no field of its own name, such as a flags combination or an undefined
			// number, has no FieldInfo and falls back to ToString.
			if (field == null)
			{
				return value.ToString();
			}
			DescriptionAttribute[] array = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (array.Length == 0)
			{
				return value.ToString();
			}
			return array.First<DescriptionAttribute>().Description;
		}

		public static bool PublishServer<T>(this string e, out T value) where T : struct
		{
			T[] array = (from i in PageHelper.ClearLine<T>()
						  where string.Equals(e, OutlineInfo<T>.ClearLine(i))
						  select i).ToArray<T>();
			// Matching is ordinal and case-sensitive, and succeeds only for exactly one match; no
			// match or several, such as two members sharing a description, give false and
			// default(T).
			bool result = array.Length == 1;
			T found;
			if (!result)
			{
				T t = default(T);
				found = t;
			}
			else
			{
				found = array.First<T>();
			}
			value = found;
			return result;
		}
	}
	public static class OutlineInfo<T> where T : struct
	{
		public static string ClearLine(T e)
		{
			System.Reflection.FieldInfo field = e.GetType().GetField(e.ToString());
			if (field == null)
			{
				return e.ToString();
			}
			DescriptionAttribute[] array = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (array.Length == 0)
			{
				return e.ToString();
			}
			return array.First<DescriptionAttribute>().Description;
		}
	}
}
