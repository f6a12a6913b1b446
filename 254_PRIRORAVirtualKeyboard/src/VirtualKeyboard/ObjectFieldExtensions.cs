/*
 * Reads a field by name from any object through reflection, searching public and non-public
 * instance fields up the inheritance chain and throwing FieldAccessException when no type declares
 * it.
 */
using System;
using System.Reflection;

namespace VirtualKeyboard
{
	internal static class ObjectFieldExtensions
	{
		public static object GetFieldValue(this object key, string fieldName)
		{
			var type = key.GetType();
			FieldInfo info = null;
			// GetField does not return private fields declared on base classes, so each base type
			// is checked in turn, most derived first.
			while (type != null)
			{
				info = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (info != null)
				{
					break;
				}

				type = type.BaseType;
			}

			if (info == null)
			{
				throw new FieldAccessException("Field " + fieldName + " was not found on type " + key.GetType());
			}

			return info.GetValue(key);
		}
	}
}
