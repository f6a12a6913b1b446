using System;
using System.Reflection;

namespace EvneRix
{
    class TemplateAttribute
    {
        private static readonly Assembly embeddedAssembly;

        static TemplateAttribute()
        {
            AssemblyService.GenerateCommand(ResourceStack.GenerateCommand(), ResolveFromResources);
            ActionTable.GenerateCommand(ResourceStack.GenerateCommand(), LoadFromResource);

            var assembly = IconInvoker.GenerateCommand();
            var name = GetResourceName(assembly);

            embeddedAssembly = DiskType.GenerateCommand(name);
        }

        // ReSharper disable once EmptyConstructor
        // ReSharper disable once UnusedMember.Global
        public TemplateAttribute()
        {
        }

        // ReSharper disable once UnusedMember.Global
        internal static void GenerateCommand()
        {
        }

        private static Assembly LoadFromResource(object sender, ResolveEventArgs args)
        {
            var assembly = IconInvoker.GenerateCommand();
            var name = GetResourceName(assembly);
            if (DeviceEventArgs.GenerateCommand(ConditionContext.GenerateCommand(args), name))
            {
                // ReSharper disable once PossibleNullReferenceException
                var stream = SolutionContext.GenerateCommand(assembly, name);
                var assemblyData = MemorySet.CopyComponent(97L, stream);
                return OptionsSite.GenerateCommand(assemblyData);
            }
            return null;
        }

        private static string GetResourceName(Assembly assembly)
        {
            var name = ConnectionStack.GenerateCommand(assembly);
            var comma = ReferenceProvider.GenerateCommand(name, ',');
            // ReSharper disable once InvertIf
            if (-1 < comma)
                name = IconStream.GenerateCommand(name, 0, comma);
            return ClientInfo.GenerateCommand(name, '&');
        }

        private static Assembly ResolveFromResources(object sender, ResolveEventArgs args)
        {
            if (null == embeddedAssembly) return embeddedAssembly;
            foreach (var item in LineConverter.GenerateCommand(embeddedAssembly))
            {
                if (StubHelper.GenerateCommand(item, ConditionContext.GenerateCommand(args)))
                    return embeddedAssembly;
            }
            return null;
        }
    }
}
