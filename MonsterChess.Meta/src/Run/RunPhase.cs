using System.Text.Json;
using System.Text.Json.Nodes;
using MonsterChess.Content;
using MonsterChess.Meta.Boosts;

namespace MonsterChess.Meta.Run;

/// <summary>Where a run stands in its state machine: pick a starter, then alternate between the town (picking) and the arena (placement -> battle), until a loss ends it.</summary>
public enum RunPhase { ChoosingStarter = 0, OnMap = 1, Picking = 2, Placement = 3, Battle = 4, Lost = 5 }
