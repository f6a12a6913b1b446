using System;
using System.Reflection;
using System.Reflection.Emit;

namespace EvneRix
{
    internal class EmulatorHelper
    {
        private const int NoGenericContext = 16777215;
        private static readonly System.ModuleHandle module;

        static EmulatorHelper()
        {
            if (typeof(System.MulticastDelegate) != null)
                EmulatorHelper.module = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].ModuleHandle;
        }

        public EmulatorHelper()
        {
        }

        public static void JoinProject(int typeToken, int methodToken, int contextTypeToken)
        {
            try
            {
                System.ModuleHandle module = EmulatorHelper.module;
                Type type = Type.GetTypeFromHandle(module.ResolveTypeHandle(typeToken));
                System.Reflection.ConstructorInfo constructorInfo;
                if (contextTypeToken == NoGenericContext)
                {
                    System.ModuleHandle module2 = EmulatorHelper.module;
                    constructorInfo = (System.Reflection.ConstructorInfo)System.Reflection.MethodBase.GetMethodFromHandle(module2.ResolveMethodHandle(methodToken));
                }
                else
                {
                    System.ModuleHandle module3 = EmulatorHelper.module;
                    constructorInfo = (System.Reflection.ConstructorInfo)System.Reflection.MethodBase.GetMethodFromHandle(module3.ResolveMethodHandle(methodToken), module.ResolveTypeHandle(contextTypeToken));
                }
                FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField);
                foreach (var t in fields)
                {
                    try
                    {
                        var constructorInfoParameters = constructorInfo.GetParameters();
                        int paCount = constructorInfoParameters.Length;
                        System.Type[] paTypes = new Type[paCount];
                        for (int p = 0; p < paCount; p++)
                        {
                            paTypes[p] = constructorInfoParameters[p].ParameterType;
                        }
                        DynamicMethod dynamicMethod = new DynamicMethod(
                            string.Empty, constructorInfo.DeclaringType, paTypes, type, true);
                        ILGenerator generator = dynamicMethod.GetILGenerator();
                        if (paCount > 0)
                            generator.Emit(OpCodes.Ldarg_0);
                        if (paCount > 1)
                            generator.Emit(OpCodes.Ldarg_1);
                        if (paCount > 2)
                            generator.Emit(OpCodes.Ldarg_2);
                        if (paCount > 3)
                            generator.Emit(OpCodes.Ldarg_3);
                        if (paCount > 4)
                        {
                            for (int i = 4; i < paCount; i++)
                                generator.Emit(OpCodes.Ldarg_S, i);
                        }
                        generator.Emit(OpCodes.Newobj, constructorInfo);
                        generator.Emit(OpCodes.Ret);
                        Delegate dynamicInvoker = dynamicMethod.CreateDelegate(type);
                        t.SetValue(null, dynamicInvoker);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { throw; }
        }
    }
}
