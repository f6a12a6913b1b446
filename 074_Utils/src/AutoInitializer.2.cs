/*
 * Creates one instance of each concrete type in the calling assembly that is or derives from
 * AutoInitializer and has a public parameterless constructor, so the initialization work lives in
 * those constructors and the instances are discarded.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.CodeDom.Compiler;

namespace PRIRORA.UtilsLib
{
	public class AutoInitializer
	{
		public AutoInitializer()
		{
		}

		public static void InitializeAll()
		{
			try
			{
				Type[] types = Assembly.GetCallingAssembly().GetTypes();
				foreach (Type type in types)
				{
					if (typeof(AutoInitializer).IsAssignableFrom(type) && !type.IsAbstract)
					{
						ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
						if (constructor != null)
							constructor.Invoke(null);
					}
				}
			}
			catch (ReflectionTypeLoadException e)
			{
				Exception[] loaderExceptions = e.LoaderExceptions;

				// Each loader error is appended after a space, so two errors produce the prefix
				// followed by both exceptions' text.
				string prefix = "RTLE exceptions: ";
				string message = loaderExceptions.Aggregate(prefix, (text, exception) => text + " " + exception);
				throw new Exception(message);
			}
		}
	}
}
