/*
 * Interface with a method from Address to VectorTokenEditorSerializer and one back, returning a
 * nullable Address; both also output a string.
 */
using PRIRORA.SolraLor;

namespace PatchRouting {
    internal interface MethodScopeEditorSerializer {
        VectorTokenEditorSerializer UncheckStream(Address parentUri, out string cancelAvailable);
        Address? LoadMenu(VectorTokenEditorSerializer parentUri, out string cancelAvailable);
    }
}
