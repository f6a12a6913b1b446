/*
 * Exception type carrying a message and, optionally, the inner exception behind it.
 */
using System;

namespace Project
{
	public class ImageServiceServerLayout : Exception
	{
		public ImageServiceServerLayout(string message, Exception inner) : base(message, inner)
		{ }
		public ImageServiceServerLayout(string message) : base(message)
		{ }
	}
}
