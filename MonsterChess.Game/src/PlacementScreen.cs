using System;
using System.Collections.Generic;
using Godot;
using MonsterChess.Meta;
using Run = MonsterChess.Meta.Run;

namespace MonsterChess.Game
{
    /// <summary>
    /// Screen: move units around the fixed player zone. Carry an item onto a
    /// monster to add it to the kit; goods for sale are dragged the same way.
    /// </summary>
    public partial class PlacementScreen : Node2D
    {
        private static readonly Color SelectionRing = new("f8d030");
        private static readonly Color DropHighlight = UiPalette.HpLight;
        private static readonly Color RefusedHighlight = UiPalette.Red;
        private static readonly Color EnemyTint = new(0.55f, 0.55f, 0.55f, 0.9f);
        private static readonly Vector2 TiedBallOffset = new(14f, 2f);

        private readonly PackedScene unitScene = GD.Load<PackedScene>("res://UnitView.tscn");
        private readonly Dictionary<int, UnitView> tokens = new();
        /// <summary>
        /// Starts empty rather than null, so reading it before enemies are set yields no units.
        /// </summary>
        private IReadOnlyList<Run.EncounterUnit> enemies = Array.Empty<Run.EncounterUnit>();
        private readonly List<Control> dayCareMarks = new List<Control>();

        /// <summary>
        /// Only the Ok flag of the party's check is read; any other detail in the result is
        /// dropped.
        /// </summary>
        private bool CanPlaceAt(Location at) => party.CanPlaceNew(at).Ok;
    }
}
