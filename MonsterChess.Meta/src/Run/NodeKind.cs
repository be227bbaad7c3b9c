using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Run;

/// <summary>The four node kinds on the atlas map.</summary>
public enum NodeKind { Wild = 0, Elite = 1, Boss = 2, Mimic = 3 }

/// <summary>Time of day: day, dusk and night.</summary>
public enum TimeOfDay { Day = 0, Dusk = 1, Night = 2 }
