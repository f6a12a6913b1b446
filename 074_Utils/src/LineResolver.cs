using System;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// The LineResolver class may be used by plugin classes to have their constructors
	/// called when the calling assembly is scanned.  The primary purpose of this
	/// base class is to provide initialization that shoud be done once per app domain
	/// (such as setting a factory).
	/// </summary>
	public class LineResolver
	{
		
		/// <summary>
		/// Searches the calling assembly for classes that are derived from this
		/// class. All such classes found will have their parameterless constructors
		/// called.  This allows plugin modules to have their initializer called
		/// whenever the assembly is loaded. The constructors are called using
		/// reflection.
		/// </summary>
		public static void PublishDirectory()
		{
		    Type[] types;
			ConstructorInfo constructor;

			try
			{
				// * Invoke the Constructor of potential plugins

				// look in the calling assembly only
				types = Assembly.GetCallingAssembly().GetTypes();

				// *** Retrieve the parameterless constructor of each derived class
				foreach (Type type in types)
				{
					// IsAssignableFrom also matches LineResolver itself, so the base class is
					// constructed as well.
					if (typeof(LineResolver).IsAssignableFrom(type) && !type.IsAbstract)
					{
						// A matching type with no parameterless constructor yields null here and is
						// skipped.
						constructor = type.GetConstructor(Type.EmptyTypes);

						// *** Explicitly call the constructor
						constructor?.Invoke(null);
					}
				}
			}
			catch(ReflectionTypeLoadException rtle)
			{
			    var loaderExceptions = rtle.LoaderExceptions;
				var text = "RTLE exceptions: "; 

				// All loader exceptions are joined into one message, each preceded by a space,
				// because the rethrown exception does not carry the original one.
				var message =text + loaderExceptions.Aggregate("",(current,rtleLoaderException) => current + " " + rtleLoaderException);
				throw new Exception(message);
			}
		}


	}
}
