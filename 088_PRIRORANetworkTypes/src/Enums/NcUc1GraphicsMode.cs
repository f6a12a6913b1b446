/*
 * Graphics mode codes from 0x00 to 0x06, with None as zero.
 */
namespace PRIRORA.NetworkTypes.Enums
{
	public enum NcUc1GraphicsMode {
		None = 0x00,
		Main = 0x01,
		Presets = 0x02,
		FullMenu = 0x03,
		Routing = 0x04,
		Transport = 0x05,
		ExtendedFunction = 0x06,
	}
}
