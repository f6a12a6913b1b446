namespace PRIRORA.DisplayUtils {
	/// <summary>
	/// A control's name and format pieces for display. A control can offer both long and short
	/// names.
	/// </summary>
	public interface IRepresentsNameValue {
		/// <summary>
		/// Long name of control
		/// </summary>
		string LongName {
			get;
		}

		/// <summary>
		/// Short name of control
		/// </summary>
		string ShortName {
			get;
		}

		/// <summary>
		/// Component of format string associated with this control
		/// </summary>
		string FormatComponent {
			// Part of a larger format string that this control fills in.
			get;
		}
	}
}
