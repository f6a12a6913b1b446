/*
 * Defines an attached property that stores an IoRoutingPoint on any FrameworkElement, read and
 * written through the static Get and Set accessors.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.GUIFramework.Assigner
{
    public static class Routing
    {
        /// <summary>
        /// An element that never had the property set reads IoRoutingPoint.Invalid, the metadata
        /// default, rather than null.
        /// </summary>
        public static readonly DependencyProperty SubjectRoutingPointProperty = DependencyProperty.RegisterAttached("SubjectRoutingPoint", typeof(IoRoutingPoint), typeof(Routing), new PropertyMetadata(IoRoutingPoint.Invalid));

        public static IoRoutingPoint GetSubjectRoutingPoint(FrameworkElement element)
        {
            return (IoRoutingPoint)element.GetValue(SubjectRoutingPointProperty);
        }

        public static void SetSubjectRoutingPoint(FrameworkElement element, IoRoutingPoint subjectRoutingPoint)
        {
            element.SetValue(SubjectRoutingPointProperty, subjectRoutingPoint);
        }
    }
}
