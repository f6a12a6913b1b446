/*
 * Provides the single registry of event input actions, created lazily on first access to
 * PublishDialog, with a private constructor preventing further instances.
 */
using System;

using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class TeltanexStackActivityService
	: FunctionProviderActivityService<EventInputAction>
    {
	private TeltanexStackActivityService()
	    : base()
	{

	}

	private static readonly Lazy<TeltanexStackActivityService>
	    instance = new Lazy<TeltanexStackActivityService>(
		() => new TeltanexStackActivityService()
		);

	public static TeltanexStackActivityService PublishDialog => instance.Value;
    }
}
