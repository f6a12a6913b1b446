/*
 * Generic pair of a device type and a ports value, with private setters and value semantics. Two
 * instances are equal when both members are equal by their default comparers, and the hash mixes
 * both members the same way, so equal pairs hash equally.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Blacklight
{
	internal sealed class ImageService<T0, T1>
	{
		public ImageService(T0 deviceType, T1 ports)
		{
			this.deviceType = deviceType;
			this.ports = ports;
		}

		public T0 deviceType { get; private set; }

		public T1 ports { get; private set; }

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("{ deviceType = ");
			builder.Append(deviceType);
			builder.Append(", ports = ");
			builder.Append(ports);
			builder.Append(" }");
			return builder.ToString();
		}

		public override bool Equals(object value)
		{
			// Returns false for null or for any other type, including other generic
			// instantiations.
			ImageService<T0, T1> cast = value as ImageService<T0, T1>;
			return cast != null
				&& EqualityComparer<T0>.Default.Equals(deviceType, cast.deviceType)
				&& EqualityComparer<T1>.Default.Equals(ports, cast.ports);
		}

		public override int GetHashCode()
		{
			int hash = 911562571;
			hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(deviceType);
			hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(ports);
			return hash;
		}
	}

}
