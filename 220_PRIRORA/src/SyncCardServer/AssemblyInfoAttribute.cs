/*
 * Declares an attribute that takes one string, which its constructor ignores.
 */
using System;

namespace SyncCardServer
{
   internal class AssemblyInfoAttribute : Attribute
   {
      public AssemblyInfoAttribute(string str)
      {
      }
   }
}
