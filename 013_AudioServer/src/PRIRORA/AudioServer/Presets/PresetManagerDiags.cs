/*
 * Adds terminal diagnostic commands to the PRESETS command level for saving and loading path
 * presets through the PresetManager singleton. The base FileSystemDiags gets the same level name
 * and description, and its m_browsePath current position is used as the default directory. SAVEAS
 * always joins the given name to that directory and takes the path section as an argument. LOAD
 * keeps names that start with a drive letter and colon, and always loads the whole path.
 */
#region Using Directives
using System;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

#endregion Using Directives

namespace PRIRORA.AudioServer.Presets
{
    public class PresetManagerDiags : FileSystemDiags
    {
        private const string levelName = "PRESETS";
        private const string levelDescription = "Presets system";

        public PresetManagerDiags(string initDir) : base(initDir, levelName, levelDescription)
        {
            // FindOrAddLevel looks up or creates the PRESETS level, and both commands are added to
            // it. Arguments are read by the names given here, so these names must match the
            // strings used in the handlers.
            CmdLevel level = Singleton<Interp>.Instance.FindOrAddLevel(levelName, levelDescription);
            level.AddCmd(new Cmd("SAVEAS", "Save whole path preset to specified file", SavePathPreset,
                new MandatoryArgument("filename", "File to save to"),
                new MandatoryArgument("regularity", "Regularity"),
                new MandatoryArgument("regular", "Regular"),
                new MandatoryArgument("pathelement", "Preset path element")
                ));
            level.AddCmd(new Cmd("LOAD", "Load whole path preset from specified file", LoadPathPreset,
                new MandatoryArgument("filename", "File to load from"),
                new MandatoryArgument("regularity", "Regularity"),
                new MandatoryArgument("regular", "Regular")
                ));
        }

        private void SavePathPreset(UserArgumentValues args)
        {
            args.GetValueForArgument("filename", out string fileName);
            args.GetEnumValueForArgument("regularity", out AssignerRegularity regularity);
            args.GetInt32ValueForArgument("regular", out int regular);
            args.GetEnumValueForArgument("pathelement", out PresetUISection section);

            // Path.Combine returns fileName unchanged when it is already rooted, so an absolute
            // name still works here even without the drive-letter test used by LOAD.
            string filePath = Path.Combine(m_browsePath.CurPos.FullName, fileName);

            PresetCommandArg commandArg = new PresetCommandArg()
            {
                DataType = PresetDataType.PathElem,
                PathSectionType = section,
                PresetRegularity = regularity,
                PresetRegular = regular
            };

            // Save passes an empty string in the third argument where Load passes null, and both
            // use "TERMINAL DIAGNOSTIC" as the last argument.
            Singleton<PresetManager>.Instance.SavePreset(filePath, commandArg, "", "TERMINAL DIAGNOSTIC");

            // The message is printed after SavePreset returns and reports the section, regularity,
            // regular index and full path used.
            Console.WriteLine("Saving {0} preset data for {1} index {2} to {3}",
                                      section, regularity, regular, filePath);
        }

        private void LoadPathPreset(UserArgumentValues args)
        {
            args.GetValueForArgument("filename", out string fileName);

            // A name like "C:\p.preset" is used as given. "p.preset", or any name shorter than two
            // characters, is joined to the current browse directory.
            if (fileName.Length < 2 || fileName[1] != ':')
            {
                fileName = Path.Combine(m_browsePath.CurPos.FullName, fileName);
            }

            args.GetEnumValueForArgument("regularity", out AssignerRegularity regularity);
            args.GetInt32ValueForArgument("regular", out int regular);

            // Unlike SAVEAS, LOAD takes no path element argument and always uses WholePath.
            PresetCommandArg commandArg = new PresetCommandArg()
            {
                DataType = PresetDataType.PathElem,
                PathSectionType = PresetUISection.WholePath,
                PresetRegularity = regularity,
                PresetRegular = regular
            };

            Singleton<PresetManager>.Instance.LoadPreset(fileName, commandArg, null, "TERMINAL DIAGNOSTIC");
        }
    }
}
