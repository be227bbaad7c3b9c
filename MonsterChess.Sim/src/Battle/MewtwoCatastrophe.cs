namespace MonsterChess.Sim.Battle
{
    /// <param name="Tick">tick</param>
    public sealed record MewtwoCatastrophe(int Tick) : BattleEvent(Tick);
}
