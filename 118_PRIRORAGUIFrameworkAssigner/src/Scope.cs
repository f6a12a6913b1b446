using System.Windows;

using PRIRORA.UIFramework.Assigner;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIFramework.Assigner
{
	/// <summary>
	/// Represents a scope of all attached properties used by
	/// a GraphicalAssigner child.
	/// 
	///	<para/>
	/// The GraphicalAssigner pre-defines the following
	/// attached properties,
	///	<code>
	/// CtrlRegular="0"
	///	CtrlRegularity="NOTHING"
	///	CtrlIndex="0"
	///	CtrlPrefix=""
	///	CtrlPrefix2=""
	///	</code>
	///	<br/>
	/// To nest multiple Scope objects, use GraphicalAssignerScope
	/// properties. GraphicalAssigner should be the root of every
	/// control hierarchy that it manages.
	/// </summary>
	public static class Scope
	{
		/// <summary>
		/// Represents the preffered regular.
		/// </summary>
		public static readonly DependencyProperty CtrlRegularProperty = DependencyProperty.RegisterAttached("CtrlRegular",
																							  typeof(int),
																							  typeof(FrameworkElement),
																							  new FrameworkPropertyMetadata(0,
																							                                FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// The regularity of a channel set.
		/// 
		/// Example:
		///	with Regularity.XYZ the channel set is considered to have 3 channels 
		///	and CtrlRegular can be used to describe which of the three to control.
		///	Consequently using Regularity.CHANNEL the channel set is considered
		///	to have each channels with CtrlRegular controlling only one channel.
		///	
		///	@see Regularity
		/// </summary>
		public static readonly DependencyProperty CtrlRegularityProperty = DependencyProperty.RegisterAttached("CtrlRegularity",
																								  typeof(AssignerRegularity),
																								  typeof(FrameworkElement),
																								  new FrameworkPropertyMetadata(AssignerRegularity.NotSet,
																								                                FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// " The CtrlIndex represents the index of the defined Composite property.
		///	 
		///	 Example:
		///	 <br/>
		///	 CtrlIndex is roughly equal to the index of the argument property in
		///	 a command. A CtrlIndex of 0 being the first independent argument and
		///	 channel set, from which the first independent channel could be controlled.
		/// </summary>
		public static readonly DependencyProperty CtrlIndexProperty = DependencyProperty.RegisterAttached("CtrlIndex",
																							   typeof(int),
																							   typeof(FrameworkElement),
																							   new FrameworkPropertyMetadata(0,
																							                                 FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// The CtrlPrefix can be used initially to group and control some
		/// property groups.
		/// 
		/// GraphicalAssigner controllers with a height quality
		/// can use it's assigner to find the property group associated
		/// with this control.
		/// 
		/// GraphicalAssigner controllers with a low quality may have to fall
		/// back on _default
		/// </summary>
		public static readonly DependencyProperty CtrlPrefixProperty = DependencyProperty.RegisterAttached("CtrlPrefix",
																								 typeof(string),
																								 typeof(FrameworkElement),
																								 new FrameworkPropertyMetadata("",
																								                               FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// The second CtrlPrefix, this prefix usually follows the CtrlPrefix1 when defined.
		/// 
		/// The CtrlPrefix2 can be used to group and control some property groups.
		/// GraphicalAssigner controllers with a height quality
		/// can use it's assigner to find the property group associated
		/// with this control.
		/// 
		/// GraphicalAssigner controllers with a low quality may have to fall
		/// back on _default
		/// </summary>
		public static readonly DependencyProperty CtrlPrefix2Property = DependencyProperty.RegisterAttached("CtrlPrefix2",
																								  typeof(string),
																								  typeof(FrameworkElement),
																								  new FrameworkPropertyMetadata("",
																								                                FrameworkPropertyMetadataOptions.Inherits));


		/// <summary>
		/// Writes a local value on this element only; descendants without their own value inherit
		/// it, because the property is registered with FrameworkPropertyMetadataOptions.Inherits.
		/// </summary>
		public static void SetCtrlRegular(FrameworkElement element, int value)
		{
			element.SetValue(CtrlRegularProperty, value);
		}

		/// <summary>
		/// Returns the nearest value set on this element or an ancestor in the tree, or the default
		/// 0 when none is set.
		/// </summary>
		public static int GetCtrlRegular(FrameworkElement element)
		{
			return (int)element.GetValue(CtrlRegularProperty);
		}

		public static void SetCtrlRegularity(FrameworkElement element, AssignerRegularity value)
		{
			element.SetValue(CtrlRegularityProperty, value);
		}

		/// <summary>
		/// Yields AssignerRegularity.NotSet when neither the element nor any ancestor sets a
		/// regularity.
		/// </summary>
		public static AssignerRegularity GetCtrlRegularity(FrameworkElement element)
		{
			return (AssignerRegularity)element.GetValue(CtrlRegularityProperty);
		}
		/// <summary>
		/// As with the other setters, a value set here overrides the inherited one for this element
		/// and its whole subtree.
		/// </summary>
		public static void SetCtrlIndex(FrameworkElement element, int value)
		{
			element.SetValue(CtrlIndexProperty, value);
		}

		public static int GetCtrlIndex(FrameworkElement element)
		{
			return (int)element.GetValue(CtrlIndexProperty);
		}

		public static void SetCtrlPrefix(FrameworkElement element, string value)
		{
			element.SetValue(CtrlPrefixProperty, value);
		}

		/// <summary>
		/// Defaults to an empty string rather than null, so an unset prefix adds nothing when
		/// prefixes are joined.
		/// </summary>
		public static string GetCtrlPrefix(FrameworkElement element)
		{
			return (string)element.GetValue(CtrlPrefixProperty);
		}


		/// <summary>
		/// The value stored here is appended directly after CtrlPrefix with no separator when a
		/// scope is built.
		/// </summary>
		public static void SetCtrlPrefix2(FrameworkElement element, string value)
		{
			element.SetValue(CtrlPrefix2Property, value);
		}

		public static string GetCtrlPrefix2(FrameworkElement element)
		{
			return (string)element.GetValue(CtrlPrefix2Property);
		}

		/// <summary>
		/// Gets all the attached data from this FrameworkElement and turns
		/// them all into an AssignerScope.
		/// </summary>
		/// <param name="element">the framework element.</param>
		/// <returns>the corresponding scope.</returns>
		public static AssignerScope GetAssignerScope(this FrameworkElement element)
		{
			// Each call returns a new AssignerScope filled from the values visible at this moment;
			// later property changes do not update it.
			AssignerScope scope = new AssignerScope();
			scope.Regularity = GetCtrlRegularity(element);
			scope.Regular    = GetCtrlRegular(element);
			scope.Index      = GetCtrlIndex(element);
			// Plain concatenation with no separator: prefixes "Mix" and "Bus" give "MixBus", and
			// if both are unset the name prefix is the empty string.
			scope.NamePrefix = GetCtrlPrefix(element) + GetCtrlPrefix2(element);

			// Inherited values resolve only after the element is in the tree, so calling this
			// before it is attached can return the defaults.
			return scope;
		}
	}
}
