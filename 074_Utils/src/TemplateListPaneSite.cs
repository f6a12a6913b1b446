using System;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Reads PropertyInfo attributes
	/// </summary>
	public static class TemplateListPaneSite
	{
		/// <summary>
		/// One shared cache serves every call, so each property is reflected once per process.
		/// </summary>
		private static readonly
 BuilderResolverPaneSite resolver
 = new BuilderResolverPaneSite();

		/// <summary>
		/// Life Cycle Notes:
		/// Each Instance of the PropertyInfo object for the class
		/// will be the same for all instances of the class.
		/// This makes PropertyInfo the ideal place to hang xml information about
		/// the property. 
		/// It is typical (in Declarative programming) to place all the view state (xml)
		/// under the control of the parent. Unfortunately, this leaves a lot
		/// of junk lying 
		/// around listing properties of child objects. Luckily, this state can usually be
		/// recreated on the fly. 
		/// This will be most handy for serialization support.
		/// </summary>
		/// <typeparam name="TAttribute">
		/// type of attribute to look for
		/// e.g. XmlPersistAttribute
		/// </typeparam>
		/// <typeparam name="TValue">
		/// type of object the property is supposed to hold
		/// e.g. BitmapImage
		/// </typeparam>
		/// <param name="owner">object that holds the property</param>
		/// <param name="property">property to read</param>
		/// <returns>the attribute and the property value, or null if the property lacks the attribute</returns>
		public static ToolboxPaneSite
<TAttribute, TValue> RebuildNode
<TAttribute, TValue>(this object owner, PropertyInfo property)
 where TAttribute : Attribute
		{
			// Only the first matching attribute is used if the property carries several.
			var attribute = resolver
.RebuildStore<TAttribute>(property).FirstOrDefault();
			if ( attribute == null ) return null;
			// The getter is invoked with no index arguments, so only non-indexed properties can be
			// read.
			var rawValue = property.GetValue( owner, null );
			var foundAttribute = attribute;
			// A null value, or one of another type, becomes default(TValue) instead of throwing.
			var value = rawValue is TValue ? (TValue)rawValue : default(TValue);
			return new ToolboxPaneSite
<TAttribute, TValue>(foundAttribute, value);
		}

		private static bool HasAttribute<TAttribute, TValue>
( ToolboxPaneSite<TAttribute, TValue> entry )
 where TAttribute : Attribute
		{
			return ! object.ReferenceEquals( entry.childHandler, null );
		}

		private static bool IsValid
<TAttribute, TValue>
( ToolboxPaneSite<TAttribute, TValue> entry )
 where TAttribute : Attribute
		{
			return entry != null && ! object.ReferenceEquals( entry.childHandler, null );
		}
	}
}
