/*
 * Gets, processes and checks for a value of type TNative; each method returns a bool.
 */
namespace PRIRORA.IODevice
{
	public interface INativeValueConverter<TNative>
	{
		bool GetCurrentNativeValue(out TNative nativeValue);
		bool ProcessNativeValue(TNative nativeValue);
		bool HasNativeValue();
	}
}
