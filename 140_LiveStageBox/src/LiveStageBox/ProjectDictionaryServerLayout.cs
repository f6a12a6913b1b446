/*
 * Provides a shared, MEF-exported factory that finds which stage-box driver type matches a memory
 * image. DetectInMemory passes the memory to Detector.DetectRackConfiguration and looks the result
 * up in a fixed map from configuration to driver type. The interface method SearchPartition writes
 * the type through its ref parameter only on success and leaves it unchanged otherwise. The
 * imported memory service is stored at construction and exposed through DeployIcon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.UtilsLib;
using PRIRORA.Madi;
using PRIRORA.RouterCard;

namespace LiveStageBox
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(PageStackServerLayout))]
  internal class ProjectDictionaryServerLayout : PageStackServerLayout
  {
    /// <summary>
    /// The keys are each driver's static configuration. Dictionary uses Configuration's equality,
    /// so a detected configuration matches only if it compares equal to one of these four
    /// instances.
    /// </summary>
    private static readonly Dictionary<Configuration, Type> supportedConfigurations
      = new Dictionary<Configuration, Type>
        {
          { AspectFactoryServerLayout.captionLengthAndsyncObjectCache, typeof(AspectFactoryServerLayout) },
          { ResourceDesignerServerLayout.captionLengthAndsyncObjectCache, typeof(ResourceDesignerServerLayout) },
          { MemorySerializerServerLayout.captionLengthAndsyncObjectCache, typeof(MemorySerializerServerLayout) },
          { ImageTableServerLayout.captionLengthAndsyncObjectCache, typeof(ImageTableServerLayout) }
        };

    private readonly MenuItemListServerLayout memoryService;

    /// <summary>
    /// MEF calls this private constructor and supplies the shared service, since the type has no
    /// other constructor.
    /// </summary>
    [ImportingConstructor]
    private ProjectDictionaryServerLayout([Import] MenuItemListServerLayout service)
    {
      memoryService = service;
    }

    public OptionsDictionaryServerLayout DeployIcon { get { return memoryService; } }

    bool PageStackServerLayout.SearchPartition(uint[] memory, uint address, ref Type deviceType)
    {
      Type detectedType;
      if (!DetectInMemory(memory, out detectedType))
      {
        ContextServiceServerLayout.childUriAndsyncObjectCache.TraceEvent(TraceEventType.Information, 0,
          "Factory detected no stage box in memory.");
        return false;
      }

      ContextServiceServerLayout.childUriAndsyncObjectCache.TraceEvent(
        TraceEventType.Information, 0, "Factory detected {0} in memory.", detectedType);
      deviceType = detectedType;
      return true;
    }

    private static bool DetectInMemory(uint[] memory, out Type deviceType)
    {
      // Setting deviceType to null first means every early return leaves a defined value.
      deviceType = null;

      var configuration =
        Detector.DetectRackConfiguration(memory,
                                           ContextServiceServerLayout.childUriAndsyncObjectCache);

      if (configuration == null)
      {
        // A missing configuration is logged as Verbose, while a detected but unsupported one is
        // logged as Information.
        ContextServiceServerLayout.childUriAndsyncObjectCache.TraceEvent(
          TraceEventType.Verbose, 0, "DetectInMemory: no stage box configuration detected");
        return false;
      }

      if (!supportedConfigurations.ContainsKey(configuration))
      {
        ContextServiceServerLayout.childUriAndsyncObjectCache.TraceEvent(TraceEventType.Information, 0,
          "DetectInMemory: detected configuration \"{0}\" is not supported", configuration);
        return false;
      }

      deviceType = supportedConfigurations[configuration];

      ContextServiceServerLayout.childUriAndsyncObjectCache.TraceEvent(TraceEventType.Information, 0,
        "DetectInMemory: detected \"{0}\"", deviceType);

      return true;
    }
  }
}
