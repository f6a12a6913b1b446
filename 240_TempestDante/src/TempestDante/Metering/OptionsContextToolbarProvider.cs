/*
 * Registers one metering profile with MeterSlots when an instance is built and exposes the
 * returned MeterValuesCache; the profile repeats the public constants' values as literals and asks
 * for string signals with latched overloads.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace TempestDante.Metering;

internal sealed class OptionsContextToolbarProvider
{
	public const MeterDomain lockCache = MeterDomain.m_Dante;

	public const short lastLog = 1;

	public const int userDataMap = 8192;

	private static readonly MeteringProfile profile = new MeteringProfile(MeterDomain.m_Dante, 1, 8192, 1)
	{
		SignalFormat = SignalFormat.sf_String,
		LatchOverloads = true
	};

	private readonly MeterValuesCache valuesCache;

	public MeterValuesCache RegisterTreeNode => valuesCache;

	internal OptionsContextToolbarProvider()
	{
		valuesCache = MeterSlots.RegisterMetering(profile);
	}
}
