/*
 * Abstract base for IRepresentsNameValue whose long name, short name and format component are all
 * empty strings; it holds no state, and only derived types can construct it.
 */
using System;

namespace PRIRORA.DisplayUtils
{
    internal abstract class ActionCollection : PRIRORA.DisplayUtils.IRepresentsNameValue
	{
		protected ActionCollection ()
		{
		}
		
		public string LongName 
        { 
            get 
            { 
                return String.Empty; 
            } 
        }
		
		public string ShortName 
        { 
            get 
            { 
                return String.Empty; 
            } 
        }
		
		public string FormatComponent 
        { 
            get 
            { 
                return String.Empty; 
            } 
        }
	}
}
