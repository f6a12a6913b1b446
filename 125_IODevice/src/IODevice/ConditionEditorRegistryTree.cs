/*
 * Abstract attribute whose subclasses each supply a decibel range through BuildRange.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
namespace PRIRORA.IODevice
{


	[AttributeUsage(AttributeTargets.All)]
	public abstract class ConditionEditorRegistryTree : Attribute
	{
		public abstract PRIRORA.SolraLor.Parameters.DecibelRange BuildRange();
	}
}
