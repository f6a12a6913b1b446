/*
 * Abstract name-value representation whose long name, short name and format component are always
 * empty strings.
 */
using PRIRORA.DisplayUtils.DisplayStrings;

namespace PRIRORA.DisplayUtils;

internal abstract class PluginCollectionDriveConverter : IRepresentsNameValue
{
	protected PluginCollectionDriveConverter()
	{
	}

	public string LongName => string.Empty;

	public string ShortName => string.Empty;

	public string FormatComponent => string.Empty;
}
