using System;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Subclasses act as self-registering initializers: their parameterless constructors run for
	/// side effects.
	/// </summary>
	public class BuilderEditor
	{
		public static void ReplaceCondition()
		{
			try
			{
				// The calling assembly is the one scanned, so this must be called directly from
				// that assembly.
				Type[] types = Assembly.GetCallingAssembly().GetTypes();
				foreach (Type type in types)
				{
					if (typeof(BuilderEditor).IsAssignableFrom(type) && !type.IsAbstract)
					{
						// BuilderEditor itself matches too and is constructed. A type with no
						// parameterless constructor gets null and is skipped.
						type.GetConstructor(Type.EmptyTypes)?.Invoke(null);
					}
				}
			}
			catch (ReflectionTypeLoadException ex)
			{
				throw new Exception(ex.LoaderExceptions.Aggregate("RTLE exceptions: ", (string text, Exception error) => text + " " + error));
			}
		}
	}
}
