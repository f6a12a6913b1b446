/*
 * Declares an attribute class whose constructor takes one string and which adds no members of its
 * own.
 */
using System;

namespace MeterDataManager;

class AssemblyInfoAttribute(String str) : Attribute
{
}
