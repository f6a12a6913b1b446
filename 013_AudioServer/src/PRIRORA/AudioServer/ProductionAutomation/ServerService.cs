/*
 * Builds the production-automation command handlers and their controls in one constructor pass. It
 * first reads the showfile and controller counts and creates the system-level objects. It then
 * creates fader, name, mute and PFL handlers for channel paths and for master paths, plus one
 * handler for showfile load switches, each sized by its count. Handlers have to exist before the
 * loops, because every control is built with its handler and an index into that handler's array.
 * Each handler registers its command IDs with the system's message handler in its own constructor.
 */
using AudioServer;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.ProductionAutomation
{
    internal class ServerService
    {
        public ServerService(ProdAutoSystem system)
        {
            // The showfile count sizes both MethodTable and the showfile load handler.
            var showfileCount = StreamDesigner.ReplacePage();
            new ConnectionStack(system);
            new ActionLoader(system);
            new MethodTable(system, showfileCount);

            // These counts size the handler arrays and bound the loops below, so each index from 0
            // to count - 1 gets one control per handler. Each write ID is its read ID with 0x8000
            // set.
            var totalCtrlsPhy = StreamDesigner.DisposeStream(ControllerPathType.Channel);
            var totalCtrlsSum = StreamDesigner.DisposeStream(ControllerPathType.Master);

            // Low level request/response commands for the channel paths.
            var faderHandlerPhy = new ActivityService(system, 0x0000, 0x8000, totalCtrlsPhy);
            var nameHandlerPhy = new ToolboxEditor(system, 0x000B, 0x800B, totalCtrlsPhy);
            // Mute handlers invert, so the mute bool on the wire is the opposite of the control's
            // value; PFL handlers pass it through unchanged.
            var muteHandlerPhy = new BitmapSite(system, 0x0001, 0x8001, totalCtrlsPhy, true);
            var pflHandlerPhy = new BitmapSite(system, 0x0005, 0x8005, totalCtrlsPhy, false);

            // Low level request/response commands for the summing paths.
            var faderHandlerSum = new ActivityService(system, 0x0002, 0x8002, totalCtrlsSum);
            var nameHandlerSum = new ToolboxEditor(system, 0x000D, 0x800D, totalCtrlsSum);
            var muteHandlerSum = new BitmapSite(system, 0x0003, 0x8003, totalCtrlsSum, true);
            var pflHandlerSum = new BitmapSite(system, 0x000C, 0x800C, totalCtrlsSum, false);

            // Low level request/response commands for the showfile load switches.
            var showfileLoadHandler = new BitmapSite(system, 0x00F3, 0x80F3, showfileCount, false);

            for (var i = 0; i < totalCtrlsPhy; i++)
            {
                // Handler arrays are indexed from 0 by i, while the ControlId carries the 1-based
                // index.
                var ctrlIdx = i + 1;
                new FormContext(faderHandlerPhy, i,
                    new ControlId("ProdAutoFader", AssignerRegularity.PerControllerChan, ctrlIdx, 0), -10000);

                new TextFile(nameHandlerPhy, i,
                    new ControlId("ProdAutoPathName", AssignerRegularity.PerControllerChan, ctrlIdx, 0));

                new PageStream(muteHandlerPhy, i,
                    new ControlId("ProdAutoMute", AssignerRegularity.PerControllerChan, ctrlIdx, 0), false);

                new PageStream(pflHandlerPhy, i,
                    new ControlId("ProdAutoPfl", AssignerRegularity.PerControllerChan, ctrlIdx, 0), false);
            }

            for (var i = 0; i < totalCtrlsSum; i++)
            {
                var ctrlIdx = i + 1;
                new FormContext(faderHandlerSum, i,
                    new ControlId("ProdAutoFader", AssignerRegularity.PerControllerMaster, ctrlIdx, 0), -10000);

                new TextFile(nameHandlerSum, i,
                    new ControlId("ProdAutoPathName", AssignerRegularity.PerControllerMaster, ctrlIdx, 0));

                new PageStream(muteHandlerSum, i,
                    new ControlId("ProdAutoMute", AssignerRegularity.PerControllerMaster, ctrlIdx, 0), false);

                new PageStream(pflHandlerSum, i,
                    new ControlId("ProdAutoPfl", AssignerRegularity.PerControllerMaster, ctrlIdx, 0), false);
            }

            for (var i = 0; i < showfileCount; i++)
            {
                // Showfile switches are per console, so the channel slot of ControlId is 0 and the
                // index goes in the last argument.
                new PageStream(showfileLoadHandler, i,
                    new ControlId("ProdAutoShowfileLoad", AssignerRegularity.PerConsole, 0, i), true);
            }
        }
    }
}
