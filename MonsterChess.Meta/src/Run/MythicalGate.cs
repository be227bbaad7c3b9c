/*
 * Before act 10, Allows holds only until Saw records one; from act 10 onward it always holds.
 */
namespace MonsterChess.Meta.Run;

/// <summary>Mythical once-per-run gate.</summary>
internal sealed class MythicalGate
{
    internal bool EarlySeen { get; set; }
    internal bool Allows(int act) => act >= 10 || !EarlySeen;
    internal void Saw(int act) { if (act < 10) EarlySeen = true; }
}
