/*
 * Holds one shared default, 500.0, that any code may reassign.
 */
namespace PRIRORA.UtilsLib {
	public class GlobalDefaults {
		public static double DefaultValue = 500.0;
	}
}
