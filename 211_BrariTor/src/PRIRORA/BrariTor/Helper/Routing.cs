/*
 * Defines an attached property that tags any FrameworkElement with an IoRoutingPoint; elements
 * with no set value report IoRoutingPoint.Invalid.
 */
using System.Windows;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.BrariTor.Helper
{
    public static class Routing
    {

        /// <summary>
        /// Registered as attached, so the value can be set on elements of any type.
        /// </summary>
        public static readonly DependencyProperty IoRoutingPointProperty = DependencyProperty.RegisterAttached(
            "IoRoutingPoint", typeof (IoRoutingPoint), typeof (Routing),
            new PropertyMetadata(IoRoutingPoint.Invalid));

        public static IoRoutingPoint GetIoRoutingPoint(FrameworkElement element)
        {
            return (IoRoutingPoint)element.GetValue(IoRoutingPointProperty);
        }

        public static void SetIoRoutingPoint(FrameworkElement element, IoRoutingPoint value)
        {
            element.SetValue(IoRoutingPointProperty, value);
        }
    }
}
