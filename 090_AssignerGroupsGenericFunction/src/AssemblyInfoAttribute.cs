/*
 * Declares an internal attribute whose constructor takes one string argument.
 */
using System;

namespace AssignerGroups.GenericFunction
{
   class AssemblyInfoAttribute : Attribute
   {
      public AssemblyInfoAttribute(string str)
      {

      }
   }
}
