/*
 * Mutable holder pairing an optional parameter factory with a field's other attributes, as filled
 * in by MenuHelperOutlineAttribute. Empty is one shared instance whose properties start null.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Behaviours;

namespace PRIRORA.IODevice
{
	internal sealed class NodeInfoOutlineAttribute
	{
		public static readonly NodeInfoOutlineAttribute Empty = new NodeInfoOutlineAttribute();

		private ParameterFactory factory;

		private object[] behaviours;

		public NodeInfoOutlineAttribute()
		{
		}

		public ParameterFactory Factory
		{
			get
			{
				return this.factory;
			}
			set
			{
				this.factory = value;
			}
		}

		public object[] Behaviours
		{
			get
			{
				return this.behaviours;
			}
			set
			{
				this.behaviours = value;
			}
		}
	}
}
