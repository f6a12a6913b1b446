/*
 * Three attribute types derive from AssignableControlAttribute and differ only in the fixed prefix
 * they add to the second constructor argument before passing both strings to the base constructor;
 * each also has a one-argument form that reuses the header as that suffix.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
	internal class ControlServiceActivityQueue : AssignableControlAttribute
	{
		/// <summary>
		/// A null currentKeywords leaves just the prefix, because string concatenation treats null
		/// as empty.
		/// </summary>
		public ControlServiceActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MadiBridge.Device." + currentKeywords)
		{
		}	
		
		/// <summary>
		/// For example, ("Gain") reaches the base constructor as ("Gain",
		/// "MadiBridge.Device.Gain").
		/// </summary>
		public ControlServiceActivityQueue(string queryHeader) : this(queryHeader, queryHeader)
		{
			
		}
				
	}
		
	internal class LineSettingsActivityQueue : AssignableControlAttribute
	{
		public LineSettingsActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MadiBridge.GpioInput." + currentKeywords)
		{
		}	
		
		public LineSettingsActivityQueue(string queryHeader) : this(queryHeader, queryHeader)
		{
			
		}
				
	}
		
	internal class SelectionConverterActivityQueue : AssignableControlAttribute
	{
		public SelectionConverterActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MadiBridge.GpioOutput." + currentKeywords)
		{
		}	
		
		public SelectionConverterActivityQueue(string queryHeader) : this(queryHeader, queryHeader)
		{
			
		}
				
	}

}
