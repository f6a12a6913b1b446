/*
 * Holds bindable state for a module element as dependency properties: two pressed flags, a name, a
 * processing-order type and a lock flag. It has no logic or event handling. Values change only
 * through SetValue, bindings or styles, and the two pressed flags bind two-way by default so a
 * binding can write them back to its source.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.HelperUserControls
{
    public class ModuleStyle : UserControl
    {
        /// <summary>
        /// Nothing to set up; every property starts from its registered default.
        /// </summary>
        public ModuleStyle()
        {
        }

        /// <summary>
        /// BindsTwoWayByDefault lets a binding on IsPressed update its source without Mode=TwoWay
        /// being written in the binding.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty =
                    DependencyProperty.Register("IsPressed", typeof(bool),
                                                typeof(ModuleStyle),
                                                new FrameworkPropertyMetadata(false,
                                                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Independent of IsPressed: nothing in this class keeps the two flags consistent with each
        /// other.
        /// </summary>
        public static readonly DependencyProperty IsPressedAndNotDraggedProperty =
            DependencyProperty.Register("IsPressedAndNotDragged", typeof(bool),
                            typeof(ModuleStyle),
                            new FrameworkPropertyMetadata(false,
                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        /// <summary>
        /// Starts as an empty string rather than null, so text bound to it shows nothing until a
        /// name is set.
        /// </summary>
        public static readonly DependencyProperty ModuleNameProperty =
                            DependencyProperty.Register("ModuleName", typeof(string),
                                                        typeof(ModuleStyle),
                                                        new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Defaults to Invalid until a processing-order element is assigned. Unlike the pressed
        /// flags, this property, ModuleName and Locked bind one-way by default.
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
                            DependencyProperty.Register("Type", typeof(NetworkTypes.ProcessingOrderElement),
                                                        typeof(ModuleStyle),
                                                        new FrameworkPropertyMetadata(NetworkTypes.ProcessingOrderElement.Invalid));

        public static readonly DependencyProperty LockedProperty =
                    DependencyProperty.Register("Locked", typeof(bool),
                                                typeof(ModuleStyle),
                                                new FrameworkPropertyMetadata(false));

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        public bool IsPressedAndNotDragged
        {
            get { return (bool)GetValue(IsPressedAndNotDraggedProperty); }
            set { SetValue(IsPressedAndNotDraggedProperty, value); }
        }

        public string ModuleName
        {
            get { return (string)GetValue(ModuleNameProperty); }
            set { SetValue(ModuleNameProperty, value); }
        }

        public NetworkTypes.ProcessingOrderElement Type
        {
            get { return (NetworkTypes.ProcessingOrderElement)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public bool Locked
        {
            get { return (bool)GetValue(LockedProperty); }
            set { SetValue(LockedProperty, value); }
        }
    }
}
