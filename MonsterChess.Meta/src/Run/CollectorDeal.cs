namespace MonsterChess.Meta.Run;

/// <summary>
/// The collector's ask: bring a monster of the <paramref name="WantedSpecies"/> line on
/// <paramref name="TradeAct"/> and take the <paramref name="RewardSpecies"/> in exchange.
/// </summary>
public sealed record CollectorDeal(int WantedSpecies, int RewardSpecies, bool RewardMythical, int TradeAct);
