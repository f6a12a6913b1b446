/*
 * Declares a predicate delegate that takes an AssemblyEditor and returns bool.
 */
namespace PRIRORA.Diagnostics {
	delegate bool StreamEditor(AssemblyEditor profile);
}
