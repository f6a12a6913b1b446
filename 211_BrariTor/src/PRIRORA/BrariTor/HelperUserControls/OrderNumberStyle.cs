/*
 * Holds bindable state for an order-number element as dependency properties: a pressed flag, two
 * flags named IsPre and IsPost, and the number text. The class has no logic. The three flags bind
 * two-way by default, and nothing here stops IsPre and IsPost from both being true.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.HelperUserControls
{
    public class OrderNumberStyle : UserControl
    {
        /// <summary>
        /// Nothing to initialise; each property starts from its registered default, false or an
        /// empty string.
        /// </summary>
        public OrderNumberStyle()
        {
        }

        /// <summary>
        /// Registered with OrderNumberStyle as owner, so it is a separate property from
        /// ModuleStyle's IsPressed despite sharing the name.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty =
                    DependencyProperty.Register("IsPressed", typeof(bool),
                                                typeof(OrderNumberStyle),
                                                new FrameworkPropertyMetadata(false,
                                                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsPreProperty =
                            DependencyProperty.Register("IsPre", typeof(bool),
                                                        typeof(OrderNumberStyle),
                                                        new FrameworkPropertyMetadata(false,
                                                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsPostProperty =
                            DependencyProperty.Register("IsPost", typeof(bool),
                                                        typeof(OrderNumberStyle),
                                                        new FrameworkPropertyMetadata(false,
                                                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Holds the number as text, starts empty rather than null, and binds one-way by default,
        /// unlike the three flags.
        /// </summary>
        public static readonly DependencyProperty NumberStringProperty =
                            DependencyProperty.Register("NumberString", typeof(string),
                                                        typeof(OrderNumberStyle),
                                                        new FrameworkPropertyMetadata(""));

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        public bool IsPre
        {
            get { return (bool)GetValue(IsPreProperty); }
            set { SetValue(IsPreProperty, value); }
        }

        public bool IsPost
        {
            get { return (bool)GetValue(IsPostProperty); }
            set { SetValue(IsPostProperty, value); }
        }

        public string NumberString
        {
            get { return (string)GetValue(NumberStringProperty); }
            set { SetValue(NumberStringProperty, value); }
        }
    }
}
