using System;
using System.Reflection;
using System.Linq;

namespace PRIRORA.UtilsLib
{
  /// <summary>
  /// Base assembly initialiser class that provides a static method OpenStub.
  /// 
  /// Sub-classes of this class are searched in the calling assembly
  /// and their constructors called.
  /// </summary>
  public class ClientTable
  {

    private static Func<string, Exception, string> appendException;

    /// <summary>
    /// Static method that uses reflection to enumerate sub-classes of the 
    /// current type (once instantiated) and calls the class constructors.
    /// </summary>
    public static void OpenStub()
    {
      try
      {
        // This is the assembly that called OpenStub, not the one that declares ClientTable.
        Type[] types = Assembly.GetCallingAssembly().GetTypes();

        // loop through (compiled) types in the calling assembly
        foreach (Type t in types)
        {
          // if the type is derived from this one, call its constructor
          // and work completes
          if (typeof(ClientTable).IsAssignableFrom(t) && !t.IsAbstract)
          {
            var ci = t.GetConstructor(Type.EmptyTypes);
            // Constructors run in the order GetTypes returns the types, and that order is not
            // guaranteed.
            if (ci != null)
              ci.Invoke(null);
          }
        }
      }
      catch (ReflectionTypeLoadException e)
      {
        var sb = e.LoaderExceptions;
        string errMsg = "RTLE exceptions: ";

        // The delegate is created once and cached for later failures.
        if (appendException == null)
          appendException = AppendException;
        
        // The text of every loader exception is joined into one message, each preceded by a space.
        errMsg = sb.Aggregate(errMsg, appendException);

        // The original exception is not passed as the inner exception, so only its message text
        // survives.
        throw new Exception(errMsg);
      }
    }
    
    private static string AppendException(string message, Exception exception)
    {
      return message += " " + exception;
    }
  }
}
