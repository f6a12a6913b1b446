/*
 * Maps message event types to the brushes used to colour status-bar text and list entries, with
 * fixed brushes for the default, persistent and transparent cases.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.StatusBar
{
    public static class MsgColour
    {
        public static Brush DefaultBrushColour = Brushes.White;
        public static Brush PersistentMessageColour = Brushes.BlueViolet;
        public static Brush TransparentColour = Brushes.Transparent;

        private static readonly Dictionary<Type, Brush> EventToColour = new Dictionary<Type, Brush>
        {
            {typeof(ErrorMsgEventArgs), Brushes.Red},
            {typeof(WarningMsgEventArgs), Brushes.DarkOrange},
            {typeof(DebugMsgEventArgs), Brushes.CornflowerBlue},
            {typeof(DebugErrorMsgEventArgs), Brushes.ForestGreen},
        };

        /// <summary>
        /// Lookup is by exact type, so a subclass of a listed type gets the default brush; brush is
        /// always overwritten, and the return value tells whether a type-specific colour was found.
        /// </summary>
        public static bool GetMsgBrush(Type msgType, ref Brush brush)
        {
            Brush foundBrush;
            var isFound = EventToColour.TryGetValue(msgType, out foundBrush);

            if (isFound)
            {
                brush = foundBrush;
            }
            else
            {
                brush = DefaultBrushColour;
            }

            return isFound;
        }

    }
}
