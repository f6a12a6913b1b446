/*
 * Provides the single registry of GPI output actions, built lazily on first PublishDialog access.
 * Since the constructor is private, no other instance can be created.
 */
using System;

using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class WindowLoaderActivityService
        : BuilderDictionaryActivityService<GpiOutputAction>
	    {
	private WindowLoaderActivityService()
	    : base()
	{

	}

        private static readonly Lazy<WindowLoaderActivityService>
	    instance = new Lazy<WindowLoaderActivityService>(
		() => new WindowLoaderActivityService()
		);

        public static WindowLoaderActivityService PublishDialog => instance.Value;
    }
}
