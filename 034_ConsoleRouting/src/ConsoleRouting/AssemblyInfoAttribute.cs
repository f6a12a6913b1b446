/*
 * Defines an attribute applied with a single string argument.
 */
using System;
namespace ConsoleRouting
{
  class AssemblyInfoAttribute : Attribute{
    public AssemblyInfoAttribute(string str){
    }
  }
}
