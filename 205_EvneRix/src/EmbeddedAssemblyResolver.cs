using System;
using System.Reflection;
using System.IO;

namespace EvneRix
{
    internal class EmbeddedAssemblyResolver
    {
        private static readonly System.Reflection.Assembly embeddedAssembly;

        static EmbeddedAssemblyResolver()
        {
            AssistantDesigner.EditOutline(DeviceDesigner.EditOutline(), new System.ResolveEventHandler(OnResourceResolve));
            EmulatorLoader.EditOutline(DeviceDesigner.EditOutline(), new System.ResolveEventHandler(OnAssemblyResolve));
            System.Reflection.Assembly executing = PathService.EditOutline();
            string name = GetEmbeddedName(executing);
            embeddedAssembly = DirectoryFactory.EditOutline(name);
        }

        internal static void Initialize()
        {
        }

        private static System.Reflection.Assembly OnAssemblyResolve(object sender, System.ResolveEventArgs args)
        {
            System.Reflection.Assembly executing = PathService.EditOutline();
            string name = GetEmbeddedName(executing);
            if (SymbolType.EditOutline(DeviceToken.EditOutline(args), name))
            {
                System.IO.Stream stream = FormService.EditOutline(executing, name);
                byte[] data = ActionSettings.ExitDrive(97L, stream);
                return DeviceStack.EditOutline(data);
            }
            return null;
        }

        private static string GetEmbeddedName(System.Reflection.Assembly assembly)
        {
            string name = ConnectionEditor.EditOutline(assembly);
            int commaIndex = TemplateManager.EditOutline(name, ',');
            if (commaIndex >= 0)
            {
                name = DirectoryProvider.EditOutline(name, 0, commaIndex);
            }
            return TeltanexManager.EditOutline(name, '&');
        }

        private static System.Reflection.Assembly OnResourceResolve(object sender, System.ResolveEventArgs args)
        {
            if (embeddedAssembly != null)
            {
                foreach (string resourceName in BookmarkSite.EditOutline(embeddedAssembly))
                {
                    if (PluginTree.EditOutline(resourceName, DeviceToken.EditOutline(args)))
                    {
                        return embeddedAssembly;
                    }
                }
                return null;
            }
            return embeddedAssembly;
        }
    }
}
