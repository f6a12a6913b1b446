/*
 * Three subclasses of AssignableControlAttribute differ only in the parameter id type their
 * constructor accepts: DeviceParameterId, GpiInputParameterId or GpiOutputParameterId. Each passes
 * its name and id unchanged to the base constructor.
 */
using PRIRORA.MadiBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels {
  class ImageResolverMemoryResolver : AssignableControlAttribute {
    public ImageResolverMemoryResolver(string name, DeviceParameterId parameterId) : base(name, parameterId) { }
  }
  class BitmapStreamMemoryResolver : AssignableControlAttribute {
    public BitmapStreamMemoryResolver(string name,GpiInputParameterId parameterId) : base(name, parameterId) { }
  }
  class XmlFileScopeMemoryResolver : AssignableControlAttribute {
    public XmlFileScopeMemoryResolver(string name, GpiOutputParameterId parameterId) : base(name, parameterId) { }
  }
}
