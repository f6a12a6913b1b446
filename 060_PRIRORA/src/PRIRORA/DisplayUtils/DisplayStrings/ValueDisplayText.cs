/*
 * Holds a fixed display value together with unit settings, and ToString joins Value and
 * UnitsSuffix.
 */
using System;

namespace PRIRORA.DisplayUtils.DisplayStrings
{
	public class ValueDisplayText
	{
        
        private readonly String m_value;
        private String m_units=null;
        private bool m_separateWithSpace = false;
        private String m_unitsSuffix = String.Empty;
		public ValueDisplayText(String value)
		{
            m_value = value;
		}
		
       public String Value 
        { 
            get {
                return m_value;
            }
        }

        public String Units
        {
            get
            {
                return m_units;
            }
            set
            {
                m_units = value;
            }
        }

        public String UnitsSuffix
        {
            get
            {
                return m_unitsSuffix;
            }
            set
            {
                m_unitsSuffix = value;
            }
        }

        public Boolean SeparateUnitsWithSpace
        {
            get
            {
                return m_separateWithSpace;
            }
            set
            {
                m_separateWithSpace = value;
            }
        }

        public override string ToString()
        {
            // With Value "3.5" and UnitsSuffix "ms" this gives "3.5 ms" when
            // SeparateUnitsWithSpace is set and "3.5ms" otherwise. By default the suffix is empty
            // and no space is added, so only the value is shown.
            return SeparateUnitsWithSpace ? Value + " " + UnitsSuffix : Value + UnitsSuffix;
        }
    }        
}
