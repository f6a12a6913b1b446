/*
 * Exposes one lazily created registry of GPI input actions. The constructor is private, so
 * PublishDialog, made thread-safe by Lazy's default mode, is the only way to reach it.
 */
using System;

using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class ActivityEventArgsActivityService
	: FunctionProviderActivityService<GpiInputAction>
    {
	private ActivityEventArgsActivityService()
	    : base()
	{

	}

	private static readonly Lazy<ActivityEventArgsActivityService>
	    instance = new Lazy<ActivityEventArgsActivityService>(
		() => new ActivityEventArgsActivityService()
		);

	public static ActivityEventArgsActivityService PublishDialog =>
	    instance.Value;
    }
}
