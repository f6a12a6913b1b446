/*
 * Lazily created process-wide instance that serves IProvidesDeviceFactory by reading the
 * processor's device factory once, when PublishGroup is first read. The default Lazy mode lets
 * only one thread run the constructor.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using PRIRORA.DanteDotNet.Routing;

    internal sealed class PageAttributeGroupAttribute : IProvidesDeviceFactory
    {
    	static readonly Lazy<PageAttributeGroupAttribute> instance = new Lazy<PageAttributeGroupAttribute>(() => new PageAttributeGroupAttribute());
    	readonly DeviceFactory deviceFactory;

    	PageAttributeGroupAttribute()
    	{
    		deviceFactory = ProcessorProvider.Instance.Processor.DeviceFactory;
    	}

    	public static PageAttributeGroupAttribute PublishGroup
    	{
    		get
    		{
    			return instance.Value;
    		}
    	}

    	public DeviceFactory DeviceFactory
    	{
    		get
    		{
    			return deviceFactory;
    		}
    	}
    }
}
