/*
 * Holds a single lazily built IProvidesDanteExpansionMadiResources. The builder function must be
 * registered exactly once, as the assert checks. It must be registered before Instance is called,
 * which invokes it on the first call and returns the cached result after that.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO.GenericControl
{
    public static class DanteExpansionMadiResourcesBuilder
    {
        private static Func<IProvidesDanteExpansionMadiResources> s_builderFunc;
        private static IProvidesDanteExpansionMadiResources s_instance;

        public static void RegisterBuilderFunc(Func<IProvidesDanteExpansionMadiResources> builderFunc)
        {
            PriroraAssert.Assert(s_builderFunc == null, "s_builderFunc == null");
            s_builderFunc = builderFunc;
        }

        public static IProvidesDanteExpansionMadiResources Instance()
        {
            PriroraAssert.Assert(s_builderFunc != null);

            // Once a non-null result is cached, the builder function is not invoked again.
            if (s_instance == null)
                s_instance = s_builderFunc();

            PriroraAssert.Assert(s_instance != null);

            return s_instance;
        }
    }

}
