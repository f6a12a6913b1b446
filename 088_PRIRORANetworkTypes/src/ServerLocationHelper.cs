/*
 * Translates between three location enumerations: ServerLocation on one side and
 * AssignerControlLocation or AssignerFunctionLocation on the other. Four switch-based extension
 * methods do this in two inverse pairs, and a further helper shortens a ServerLocation name. Each
 * conversion returns true with the matching member, or false with a sentinel (Unknown or UnSet)
 * for anything it does not list, so callers test the result rather than the out value. The
 * function pair lists five server locations that the control pair does not. Nothing is stored
 * between calls.
 */
using System.Text.RegularExpressions;

namespace PRIRORA.NetworkTypes {
    public static class ServerLocationHelper {
        /// <summary>
        /// Removes every lowercase ASCII letter from the member name and keeps capitals, digits and
        /// anything else, so ControlSurface12 becomes CS12, MeterBridgeScreen2 becomes MBS2 and
        /// MainMeterBridge1 becomes MMB1. A value with no defined name prints as its number through
        /// ToString and comes back unchanged. Nothing here makes different members give different
        /// results.
        /// </summary>
        public static string ShortEnumName(this ServerLocation location) {
            // The pattern matches one character at a time and has no anchors, so every match
            // anywhere in the string is replaced with nothing; lowercase letters outside a to z,
            // such as accented ones, are kept.
            return Regex.Replace(location.ToString(), "[a-z]", string.Empty);
        }

        /// <summary>
        /// Maps 43 server locations one to one onto control locations, and ToServerLocation for
        /// AssignerControlLocation undoes each of them, so a round trip from any listed value
        /// returns it unchanged. Most members keep their name, but the meter bridge ones are
        /// renamed, as the cases below show. Any other value gives false and Unknown, including
        /// UnSet, PreviewServer, SmallScreen, MeterBridgeController, TabletBridge, DscopeManager
        /// and integers cast to the enum.
        /// </summary>
        public static bool ToAssignerControlLocation(this ServerLocation serverLocation,
            out AssignerControlLocation assConLocation) {
            // The C# compiler rejects two case labels with the same constant, so if two
            // ServerLocation members share a value, listing both here stops the build. The order
            // of the cases has no effect on the result.
            switch (serverLocation) {
                // The conversion goes by member name, not by numeric value: each label picks a
                // named member of the other enumeration, so the two enums may number their members
                // differently.
                case ServerLocation.AudioServer:
                    assConLocation = AssignerControlLocation.AudioServer;
                    return true;
                case ServerLocation.ControlSurface:
                    assConLocation = AssignerControlLocation.ControlSurface;
                    return true;
                case ServerLocation.FrontPanel:
                    assConLocation = AssignerControlLocation.FrontPanel;
                    return true;
                case ServerLocation.OverviewScreen:
                    assConLocation = AssignerControlLocation.OverviewScreen;
                    return true;
                // ChannelView1 and ChannelView2 are the only channel views listed, so a further
                // view needs a case here and in the reverse method.
                case ServerLocation.ChannelView1:
                    assConLocation = AssignerControlLocation.ChannelView1;
                    return true;
                case ServerLocation.ChannelView2:
                    assConLocation = AssignerControlLocation.ChannelView2;
                    return true;
                // The three menus are listed in a different order than in the reverse method;
                // because each label matches exactly one value, the order changes nothing.
                case ServerLocation.AutomationMenu:
                    assConLocation = AssignerControlLocation.AutomationMenu;
                    return true;
                case ServerLocation.EffectsMenu:
                    assConLocation = AssignerControlLocation.EffectsMenu;
                    return true;
                case ServerLocation.SetupMenu:
                    assConLocation = AssignerControlLocation.SetupMenu;
                    return true;
                // Numbered control surfaces run from 1 to 12 and then from 128 to 130. Any member
                // numbered between 13 and 127 is not listed and would fall to the default.
                case ServerLocation.ControlSurface1:
                    assConLocation = AssignerControlLocation.ControlSurface1;
                    return true;
                case ServerLocation.ControlSurface2:
                    assConLocation = AssignerControlLocation.ControlSurface2;
                    return true;
                case ServerLocation.ControlSurface3:
                    assConLocation = AssignerControlLocation.ControlSurface3;
                    return true;
                case ServerLocation.ControlSurface4:
                    assConLocation = AssignerControlLocation.ControlSurface4;
                    return true;
                case ServerLocation.ControlSurface5:
                    assConLocation = AssignerControlLocation.ControlSurface5;
                    return true;
                case ServerLocation.ControlSurface6:
                    assConLocation = AssignerControlLocation.ControlSurface6;
                    return true;
                case ServerLocation.ControlSurface7:
                    assConLocation = AssignerControlLocation.ControlSurface7;
                    return true;
                case ServerLocation.ControlSurface8:
                    assConLocation = AssignerControlLocation.ControlSurface8;
                    return true;
                case ServerLocation.ControlSurface9:
                    assConLocation = AssignerControlLocation.ControlSurface9;
                    return true;
                case ServerLocation.ControlSurface10:
                    assConLocation = AssignerControlLocation.ControlSurface10;
                    return true;
                case ServerLocation.ControlSurface11:
                    assConLocation = AssignerControlLocation.ControlSurface11;
                    return true;
                case ServerLocation.ControlSurface12:
                    assConLocation = AssignerControlLocation.ControlSurface12;
                    return true;
                case ServerLocation.ControlSurface128:
                    assConLocation = AssignerControlLocation.ControlSurface128;
                    return true;
                case ServerLocation.ControlSurface129:
                    assConLocation = AssignerControlLocation.ControlSurface129;
                    return true;
                case ServerLocation.ControlSurface130:
                    assConLocation = AssignerControlLocation.ControlSurface130;
                    return true;
                // The names differ here: ServerLocation.MainMeterBridgeN becomes
                // MainMeterBridgeScreenN for N from 1 to 3, and the reverse method restores the
                // original name.
                case ServerLocation.MainMeterBridge1:
                    assConLocation = AssignerControlLocation.MainMeterBridgeScreen1;
                    return true;
                case ServerLocation.MainMeterBridge2:
                    assConLocation = AssignerControlLocation.MainMeterBridgeScreen2;
                    return true;
                case ServerLocation.MainMeterBridge3:
                    assConLocation = AssignerControlLocation.MainMeterBridgeScreen3;
                    return true;
                case ServerLocation.ConnectionManager:
                    assConLocation = AssignerControlLocation.ConnectionManager;
                    return true;
                // The unnumbered ServerLocation.MeterBridge is treated as the first screen and
                // maps to MeterBridgeScreen1, while screens 2 to 12 keep their numbers. This
                // method has no ServerLocation.MeterBridgeScreen1 case, and it does not list
                // ServerLocation.MeterBridgeController, which is a different member.
                case ServerLocation.MeterBridge:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen1;
                    return true;
                case ServerLocation.MeterBridgeScreen2:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen2;
                    return true;
                case ServerLocation.MeterBridgeScreen3:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen3;
                    return true;
                case ServerLocation.MeterBridgeScreen4:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen4;
                    return true;
                case ServerLocation.MeterBridgeScreen5:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen5;
                    return true;
                case ServerLocation.MeterBridgeScreen6:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen6;
                    return true;
                case ServerLocation.MeterBridgeScreen7:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen7;
                    return true;
                case ServerLocation.MeterBridgeScreen8:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen8;
                    return true;
                case ServerLocation.MeterBridgeScreen9:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen9;
                    return true;
                case ServerLocation.MeterBridgeScreen10:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen10;
                    return true;
                case ServerLocation.MeterBridgeScreen11:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen11;
                    return true;
                case ServerLocation.MeterBridgeScreen12:
                    assConLocation = AssignerControlLocation.MeterBridgeScreen12;
                    return true;
                // Core1 and Core2 are the only Core values listed; any other Core member reaches
                // the default.
                case ServerLocation.Core1:
                    assConLocation = AssignerControlLocation.Core1;
                    return true;
                case ServerLocation.Core2:
                    assConLocation = AssignerControlLocation.Core2;
                    return true;
                case ServerLocation.WebBridge:
                    assConLocation = AssignerControlLocation.WebBridge;
                    return true;
                // Every unlisted value lands here. The out parameter must be assigned on every
                // path, so it gets Unknown, and since no listed case yields Unknown, true and
                // Unknown never occur together.
                default:
                    assConLocation = AssignerControlLocation.Unknown;
                    return false;
            }
        }

        /// <summary>
        /// The reverse of ToAssignerControlLocation: it lists the same 43 pairs in the other
        /// direction, so a control location converted here and back gives the value it started
        /// from. AssignerControlLocation.Unknown and any unlisted value give false with UnSet. A
        /// new location pair needs a case in both methods, or the round trip fails on one side.
        /// </summary>
        public static bool ToServerLocation(this AssignerControlLocation assContLocation,
            out ServerLocation serverLocation) {
            switch (assContLocation) {
                case AssignerControlLocation.AudioServer:
                    serverLocation = ServerLocation.AudioServer;
                    return true;
                case AssignerControlLocation.ControlSurface:
                    serverLocation = ServerLocation.ControlSurface;
                    return true;
                case AssignerControlLocation.FrontPanel:
                    serverLocation = ServerLocation.FrontPanel;
                    return true;
                case AssignerControlLocation.OverviewScreen:
                    serverLocation = ServerLocation.OverviewScreen;
                    return true;
                case AssignerControlLocation.ChannelView1:
                    serverLocation = ServerLocation.ChannelView1;
                    return true;
                case AssignerControlLocation.ChannelView2:
                    serverLocation = ServerLocation.ChannelView2;
                    return true;
                // SetupMenu comes before AutomationMenu and EffectsMenu here, unlike in the
                // forward method; the result is the same because each label matches exactly one
                // value.
                case AssignerControlLocation.SetupMenu:
                    serverLocation = ServerLocation.SetupMenu;
                    return true;
                case AssignerControlLocation.AutomationMenu:
                    serverLocation = ServerLocation.AutomationMenu;
                    return true;
                case AssignerControlLocation.EffectsMenu:
                    serverLocation = ServerLocation.EffectsMenu;
                    return true;
                // Control surfaces 1 to 12 and 128 to 130 mirror the forward method exactly. A
                // surface added to only one of the two methods would convert one way and fail the
                // other.
                case AssignerControlLocation.ControlSurface1:
                    serverLocation = ServerLocation.ControlSurface1;
                    return true;
                case AssignerControlLocation.ControlSurface2:
                    serverLocation = ServerLocation.ControlSurface2;
                    return true;
                case AssignerControlLocation.ControlSurface3:
                    serverLocation = ServerLocation.ControlSurface3;
                    return true;
                case AssignerControlLocation.ControlSurface4:
                    serverLocation = ServerLocation.ControlSurface4;
                    return true;
                case AssignerControlLocation.ControlSurface5:
                    serverLocation = ServerLocation.ControlSurface5;
                    return true;
                case AssignerControlLocation.ControlSurface6:
                    serverLocation = ServerLocation.ControlSurface6;
                    return true;
                case AssignerControlLocation.ControlSurface7:
                    serverLocation = ServerLocation.ControlSurface7;
                    return true;
                case AssignerControlLocation.ControlSurface8:
                    serverLocation = ServerLocation.ControlSurface8;
                    return true;
                case AssignerControlLocation.ControlSurface9:
                    serverLocation = ServerLocation.ControlSurface9;
                    return true;
                case AssignerControlLocation.ControlSurface10:
                    serverLocation = ServerLocation.ControlSurface10;
                    return true;
                case AssignerControlLocation.ControlSurface11:
                    serverLocation = ServerLocation.ControlSurface11;
                    return true;
                case AssignerControlLocation.ControlSurface12:
                    serverLocation = ServerLocation.ControlSurface12;
                    return true;
                case AssignerControlLocation.ControlSurface128:
                    serverLocation = ServerLocation.ControlSurface128;
                    return true;
                case AssignerControlLocation.ControlSurface129:
                    serverLocation = ServerLocation.ControlSurface129;
                    return true;
                case AssignerControlLocation.ControlSurface130:
                    serverLocation = ServerLocation.ControlSurface130;
                    return true;
                // MeterBridgeScreen1 goes back to the unnumbered ServerLocation.MeterBridge, which
                // inverts the forward renaming; no ServerLocation.MeterBridgeScreen1 is used.
                case AssignerControlLocation.MeterBridgeScreen1:
                    serverLocation = ServerLocation.MeterBridge;
                    return true;
                case AssignerControlLocation.ConnectionManager:
                    serverLocation = ServerLocation.ConnectionManager;
                    return true;
                // Screens 2 to 12 have the same name and number on both sides.
                case AssignerControlLocation.MeterBridgeScreen2:
                    serverLocation = ServerLocation.MeterBridgeScreen2;
                    return true;
                case AssignerControlLocation.MeterBridgeScreen3:
                    serverLocation = ServerLocation.MeterBridgeScreen3;
                    return true;
                case AssignerControlLocation.MeterBridgeScreen4:
                    serverLocation = ServerLocation.MeterBridgeScreen4;
                    return true;
                case AssignerControlLocation.MeterBridgeScreen5:
                    serverLocation = ServerLocation.MeterBridgeScreen5;
                    return true;
                case AssignerControlLocation.MeterBridgeScreen6:
                    serverLocation = ServerLocation.MeterBridgeScreen6;
                    return true;
                case AssignerControlLocation.MeterBridgeScreen7:
                    serverLocation = ServerLocation.MeterBridgeScreen7;
                    return true;
                case AssignerControlLocation.MeterBridgeScreen8:
                    serverLocation = ServerLocation.MeterBridgeScreen8;
                    return true;
                case AssignerControlLocation.MeterBridgeScreen9:
                    serverLocation = ServerLocation.MeterBridgeScreen9;
                    return true;
                case AssignerControlLocation.MeterBridgeScreen10:
                    serverLocation = ServerLocation.MeterBridgeScreen10;
                    return true;
                case AssignerControlLocation.MeterBridgeScreen11:
                    serverLocation = ServerLocation.MeterBridgeScreen11;
                    return true;
                case AssignerControlLocation.MeterBridgeScreen12:
                    serverLocation = ServerLocation.MeterBridgeScreen12;
                    return true;
                // MainMeterBridgeScreenN drops the Screen part and becomes
                // ServerLocation.MainMeterBridgeN, for N from 1 to 3.
                case AssignerControlLocation.MainMeterBridgeScreen1:
                    serverLocation = ServerLocation.MainMeterBridge1;
                    return true;
                case AssignerControlLocation.MainMeterBridgeScreen2:
                    serverLocation = ServerLocation.MainMeterBridge2;
                    return true;
                case AssignerControlLocation.MainMeterBridgeScreen3:
                    serverLocation = ServerLocation.MainMeterBridge3;
                    return true;
                case AssignerControlLocation.Core1:
                    serverLocation = ServerLocation.Core1;
                    return true;
                case AssignerControlLocation.Core2:
                    serverLocation = ServerLocation.Core2;
                    return true;

                case AssignerControlLocation.WebBridge:
                    serverLocation = ServerLocation.WebBridge;
                    return true;
                // No listed case yields UnSet, so UnSet is returned only together with false;
                // Unknown passed in also takes this path.
                default:
                    serverLocation = ServerLocation.UnSet;
                    return false;
            }
        }

        /// <summary>
        /// Maps 48 server locations onto function locations. These are the 43 that
        /// ToAssignerControlLocation handles plus PreviewServer, SmallScreen,
        /// MeterBridgeController, TabletBridge and DscopeManager. ToServerLocation for
        /// AssignerFunctionLocation reverses every pair, so listed values survive a round trip.
        /// Anything else, including UnSet, gives false and Unknown.
        /// </summary>
        public static bool ToAssignerFunctionLocation(this ServerLocation serverLocation,
            out AssignerFunctionLocation assFuncLocation) {
            switch (serverLocation) {
                case ServerLocation.AudioServer:
                    assFuncLocation = AssignerFunctionLocation.AudioServer;
                    return true;
                case ServerLocation.ControlSurface:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface;
                    return true;
                case ServerLocation.FrontPanel:
                    assFuncLocation = AssignerFunctionLocation.FrontPanel;
                    return true;
                case ServerLocation.OverviewScreen:
                    assFuncLocation = AssignerFunctionLocation.OverviewScreen;
                    return true;
                // PreviewServer and SmallScreen appear only in this pair of methods, and
                // ToAssignerControlLocation returns false for them.
                case ServerLocation.PreviewServer:
                    assFuncLocation = AssignerFunctionLocation.PreviewServer;
                    return true;
                case ServerLocation.SmallScreen:
                    assFuncLocation = AssignerFunctionLocation.SmallScreen;
                    return true;
                // Here the names mislead. ServerLocation.MeterBridgeController maps to
                // AssignerFunctionLocation.MeterBridge, while ServerLocation.MeterBridge maps to
                // MeterBridgeScreen1 further down, so pairing members by name alone would match
                // the wrong ones.
                case ServerLocation.MeterBridgeController:
                    assFuncLocation = AssignerFunctionLocation.MeterBridge;
                    return true;
                // TabletBridge and DscopeManager, like the two cases above, have no case in the
                // control mapping.
                case ServerLocation.TabletBridge:
                    assFuncLocation = AssignerFunctionLocation.TabletBridge;
                    return true;
                case ServerLocation.DscopeManager:
                    assFuncLocation = AssignerFunctionLocation.DscopeManager;
                    return true;
                case ServerLocation.ChannelView1:
                    assFuncLocation = AssignerFunctionLocation.ChannelView1;
                    return true;
                case ServerLocation.ChannelView2:
                    assFuncLocation = AssignerFunctionLocation.ChannelView2;
                    return true;
                case ServerLocation.AutomationMenu:
                    assFuncLocation = AssignerFunctionLocation.AutomationMenu;
                    return true;

                case ServerLocation.EffectsMenu:
                    assFuncLocation = AssignerFunctionLocation.EffectsMenu;
                    return true;

                case ServerLocation.SetupMenu:
                    assFuncLocation = AssignerFunctionLocation.SetupMenu;
                    return true;
                case ServerLocation.ConnectionManager:
                    assFuncLocation = AssignerFunctionLocation.ConnectionManager;
                    return true;
                // Surfaces 1 to 12 and 128 to 130 are the same set as in the control mapping, so a
                // listed surface converts both to a control and to a function location.
                case ServerLocation.ControlSurface1:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface1;
                    return true;
                case ServerLocation.ControlSurface2:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface2;
                    return true;
                case ServerLocation.ControlSurface3:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface3;
                    return true;
                case ServerLocation.ControlSurface4:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface4;
                    return true;
                case ServerLocation.ControlSurface5:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface5;
                    return true;
                case ServerLocation.ControlSurface6:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface6;
                    return true;
                case ServerLocation.ControlSurface7:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface7;
                    return true;
                case ServerLocation.ControlSurface8:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface8;
                    return true;
                case ServerLocation.ControlSurface9:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface9;
                    return true;
                case ServerLocation.ControlSurface10:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface10;
                    return true;
                case ServerLocation.ControlSurface11:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface11;
                    return true;
                case ServerLocation.ControlSurface12:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface12;
                    return true;
                case ServerLocation.ControlSurface128:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface128;
                    return true;
                case ServerLocation.ControlSurface129:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface129;
                    return true;
                case ServerLocation.ControlSurface130:
                    assFuncLocation = AssignerFunctionLocation.ControlSurface130;
                    return true;
                // As in the control mapping, MainMeterBridgeN gains Screen in its name on the
                // function side.
                case ServerLocation.MainMeterBridge1:
                    assFuncLocation = AssignerFunctionLocation.MainMeterBridgeScreen1;
                    return true;
                case ServerLocation.MainMeterBridge2:
                    assFuncLocation = AssignerFunctionLocation.MainMeterBridgeScreen2;
                    return true;
                case ServerLocation.MainMeterBridge3:
                    assFuncLocation = AssignerFunctionLocation.MainMeterBridgeScreen3;
                    return true;
                // The unnumbered ServerLocation.MeterBridge becomes MeterBridgeScreen1, the same
                // choice as in the control mapping. It is unrelated to
                // AssignerFunctionLocation.MeterBridge, which pairs with MeterBridgeController
                // above.
                case ServerLocation.MeterBridge:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen1;
                    return true;
                case ServerLocation.MeterBridgeScreen2:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen2;
                    return true;
                case ServerLocation.MeterBridgeScreen3:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen3;
                    return true;
                case ServerLocation.MeterBridgeScreen4:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen4;
                    return true;
                case ServerLocation.MeterBridgeScreen5:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen5;
                    return true;
                case ServerLocation.MeterBridgeScreen6:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen6;
                    return true;
                case ServerLocation.MeterBridgeScreen7:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen7;
                    return true;
                case ServerLocation.MeterBridgeScreen8:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen8;
                    return true;
                case ServerLocation.MeterBridgeScreen9:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen9;
                    return true;
                case ServerLocation.MeterBridgeScreen10:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen10;
                    return true;
                case ServerLocation.MeterBridgeScreen11:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen11;
                    return true;
                case ServerLocation.MeterBridgeScreen12:
                    assFuncLocation = AssignerFunctionLocation.MeterBridgeScreen12;
                    return true;
                case ServerLocation.Core1:
                    assFuncLocation = AssignerFunctionLocation.Core1;
                    return true;
                case ServerLocation.Core2:
                    assFuncLocation = AssignerFunctionLocation.Core2;
                    return true;
                case ServerLocation.WebBridge:
                    assFuncLocation = AssignerFunctionLocation.WebBridge;
                    return true;
                // Unlisted values, including UnSet and integers cast to the enum, get Unknown and
                // false; no listed case yields Unknown.
                default:
                    assFuncLocation = AssignerFunctionLocation.Unknown;
                    return false;
            }
        }

        /// <summary>
        /// The reverse of ToAssignerFunctionLocation over the same 48 pairs; Unknown or any
        /// unlisted value gives false with UnSet. Because the function side has members such as
        /// PreviewServer with no control counterpart, converting a function location to a control
        /// location through ServerLocation can succeed here and then fail in
        /// ToAssignerControlLocation.
        /// </summary>
        public static bool ToServerLocation(this AssignerFunctionLocation assFuncLocation,
            out ServerLocation serverLocation) {
            switch (assFuncLocation) {
                case AssignerFunctionLocation.AudioServer:
                    serverLocation = ServerLocation.AudioServer;
                    return true;
                case AssignerFunctionLocation.ControlSurface:
                    serverLocation = ServerLocation.ControlSurface;
                    return true;
                case AssignerFunctionLocation.FrontPanel:
                    serverLocation = ServerLocation.FrontPanel;
                    return true;
                case AssignerFunctionLocation.OverviewScreen:
                    serverLocation = ServerLocation.OverviewScreen;
                    return true;
                case AssignerFunctionLocation.PreviewServer:
                    serverLocation = ServerLocation.PreviewServer;
                    return true;
                case AssignerFunctionLocation.SmallScreen:
                    serverLocation = ServerLocation.SmallScreen;
                    return true;
                // AssignerFunctionLocation.MeterBridge goes to MeterBridgeController, not to
                // ServerLocation.MeterBridge, which is reached from MeterBridgeScreen1 below.
                case AssignerFunctionLocation.MeterBridge:
                    serverLocation = ServerLocation.MeterBridgeController;
                    return true;
                case AssignerFunctionLocation.TabletBridge:
                    serverLocation = ServerLocation.TabletBridge;
                    return true;
                case AssignerFunctionLocation.DscopeManager:
                    serverLocation = ServerLocation.DscopeManager;
                    return true;
                case AssignerFunctionLocation.ChannelView1:
                    serverLocation = ServerLocation.ChannelView1;
                    return true;
                case AssignerFunctionLocation.ChannelView2:
                    serverLocation = ServerLocation.ChannelView2;
                    return true;
                case AssignerFunctionLocation.SetupMenu:
                    serverLocation = ServerLocation.SetupMenu;
                    return true;
                case AssignerFunctionLocation.EffectsMenu:
                    serverLocation = ServerLocation.EffectsMenu;
                    return true;
                case AssignerFunctionLocation.AutomationMenu:
                    serverLocation = ServerLocation.AutomationMenu;
                    return true;
                case AssignerFunctionLocation.ControlSurface1:
                    serverLocation = ServerLocation.ControlSurface1;
                    return true;
                case AssignerFunctionLocation.ControlSurface2:
                    serverLocation = ServerLocation.ControlSurface2;
                    return true;
                case AssignerFunctionLocation.ControlSurface3:
                    serverLocation = ServerLocation.ControlSurface3;
                    return true;
                case AssignerFunctionLocation.ControlSurface4:
                    serverLocation = ServerLocation.ControlSurface4;
                    return true;
                case AssignerFunctionLocation.ControlSurface5:
                    serverLocation = ServerLocation.ControlSurface5;
                    return true;
                case AssignerFunctionLocation.ControlSurface6:
                    serverLocation = ServerLocation.ControlSurface6;
                    return true;
                case AssignerFunctionLocation.ControlSurface7:
                    serverLocation = ServerLocation.ControlSurface7;
                    return true;
                case AssignerFunctionLocation.ControlSurface8:
                    serverLocation = ServerLocation.ControlSurface8;
                    return true;
                case AssignerFunctionLocation.ControlSurface9:
                    serverLocation = ServerLocation.ControlSurface9;
                    return true;
                case AssignerFunctionLocation.ControlSurface10:
                    serverLocation = ServerLocation.ControlSurface10;
                    return true;
                case AssignerFunctionLocation.ControlSurface11:
                    serverLocation = ServerLocation.ControlSurface11;
                    return true;
                case AssignerFunctionLocation.ControlSurface12:
                    serverLocation = ServerLocation.ControlSurface12;
                    return true;
                case AssignerFunctionLocation.ControlSurface128:
                    serverLocation = ServerLocation.ControlSurface128;
                    return true;
                case AssignerFunctionLocation.ControlSurface129:
                    serverLocation = ServerLocation.ControlSurface129;
                    return true;
                case AssignerFunctionLocation.ControlSurface130:
                    serverLocation = ServerLocation.ControlSurface130;
                    return true;
                // MeterBridgeScreen1 returns to the unnumbered ServerLocation.MeterBridge, which
                // completes the round trip with the forward method.
                case AssignerFunctionLocation.MeterBridgeScreen1:
                    serverLocation = ServerLocation.MeterBridge;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen2:
                    serverLocation = ServerLocation.MeterBridgeScreen2;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen3:
                    serverLocation = ServerLocation.MeterBridgeScreen3;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen4:
                    serverLocation = ServerLocation.MeterBridgeScreen4;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen5:
                    serverLocation = ServerLocation.MeterBridgeScreen5;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen6:
                    serverLocation = ServerLocation.MeterBridgeScreen6;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen7:
                    serverLocation = ServerLocation.MeterBridgeScreen7;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen8:
                    serverLocation = ServerLocation.MeterBridgeScreen8;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen9:
                    serverLocation = ServerLocation.MeterBridgeScreen9;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen10:
                    serverLocation = ServerLocation.MeterBridgeScreen10;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen11:
                    serverLocation = ServerLocation.MeterBridgeScreen11;
                    return true;
                case AssignerFunctionLocation.MeterBridgeScreen12:
                    serverLocation = ServerLocation.MeterBridgeScreen12;
                    return true;
                case AssignerFunctionLocation.ConnectionManager:
                    serverLocation = ServerLocation.ConnectionManager;
                    return true;
                // MainMeterBridgeScreenN goes back to MainMeterBridgeN, dropping the Screen part.
                case AssignerFunctionLocation.MainMeterBridgeScreen1:
                    serverLocation = ServerLocation.MainMeterBridge1;
                    return true;
                case AssignerFunctionLocation.MainMeterBridgeScreen2:
                    serverLocation = ServerLocation.MainMeterBridge2;
                    return true;
                case AssignerFunctionLocation.MainMeterBridgeScreen3:
                    serverLocation = ServerLocation.MainMeterBridge3;
                    return true;
                case AssignerFunctionLocation.Core1:
                    serverLocation = ServerLocation.Core1;
                    return true;
                case AssignerFunctionLocation.Core2:
                    serverLocation = ServerLocation.Core2;
                    return true;
                case AssignerFunctionLocation.WebBridge:
                    serverLocation = ServerLocation.WebBridge;
                    return true;
                // UnSet comes only with false here, since no listed case produces it.
                default:
                    serverLocation = ServerLocation.UnSet;
                    return false;
            }
        }
    }
}
