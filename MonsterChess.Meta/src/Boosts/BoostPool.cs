using MonsterChess.Content;
using MonsterChess.Sim.Core;

namespace MonsterChess.Meta.Boosts;

/// <summary>The two kinds of Ether: an Ether restores one move's PP, a Max Ether restores them all.</summary>
public enum EtherKind { Ether = 0, Max = 1 }

/// <summary>The six vitamins; each raises one stat.</summary>
public enum Vitamin { HpUp = 0, Protein = 1, Iron = 2, Calcium = 3, Zinc = 4, Carbos = 5 }
