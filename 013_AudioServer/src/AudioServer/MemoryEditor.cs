/*
 * Provides the default XY panner through one wrapped DefaultXyPannerLogic instance. The
 * constructor builds that instance from what TemplateScope's singleton returns for
 * PannerDownmix.Alternate. DefaultGainsChanged subscriptions and GetGain lookups are both
 * forwarded unchanged to it.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal class MemoryEditor : Singleton<MemoryEditor>, IDefaultXyPanner
  {
    private readonly DefaultXyPannerLogic nameEnabledAndparentLock;

    public MemoryEditor()
    {
      this.nameEnabledAndparentLock = new DefaultXyPannerLogic(Singleton<TemplateScope>.Instance.UncheckStore(PannerDownmix.Alternate));
    }

    public event EventHandler DefaultGainsChanged
    {
      add { this.nameEnabledAndparentLock.DefaultGainsChanged += value; }
      remove { this.nameEnabledAndparentLock.DefaultGainsChanged -= value; }
    }

    public double GetGain(FormatComponent sourceFormatComponent, FormatComponent destFormatComponent)
    {
      return this.nameEnabledAndparentLock.GetGain(sourceFormatComponent, destFormatComponent);
    }
  }
}
