/*
 * Holds the data for one enum member's parameter: the factory that builds it and its other
 * attributes.
 */
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice;

internal sealed class ParameterFieldInfo
{
	/// <summary>
	/// Both properties start null, and Empty is one shared instance whose properties can still be
	/// set.
	/// </summary>
	public static readonly ParameterFieldInfo Empty = new ParameterFieldInfo();

	private ParameterFactory factory;

	private object[] behaviours;

	public ParameterFactory Factory
	{
		get
		{
			return factory;
		}
		set
		{
			factory = value;
		}
	}

	public object[] Behaviours
	{
		get
		{
			return behaviours;
		}
		set
		{
			behaviours = value;
		}
	}
}
