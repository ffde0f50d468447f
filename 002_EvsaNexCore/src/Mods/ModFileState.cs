/*
 * Four states for a mod file on disk, with Ok as the only matching state.
 */
namespace EvsaNex.Core.Mods;

public enum ModFileState
{ Missing, WrongSize, WrongHash, Ok }
