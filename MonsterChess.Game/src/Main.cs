using Godot;
using MonsterChess.Meta;
using MonsterChess.Meta.Bots;
using MonsterChess.Meta.Modes.Capture;
using MonsterChess.Meta.Run;
using MonsterChess.Playback;
using MonsterChess.Sim.Battle;

namespace MonsterChess.Game;

/// <summary>
/// The game's start, the main scene's root: it builds the shipped content and a capture run, shows the run's
/// <see cref="MapScreen"/>, and plays each battle back on a <see cref="BattleScreen"/> before the run settles it.
/// There are no input screens yet: the game's own <see cref="CaptureBot"/> makes the player's choices.
/// </summary>
public partial class Main : Node
{
    /// <summary>The run's seed.</summary>
    private const ulong Seed = 1;

    private IRunBot bot = null!;

    public GameContent Content { get; private set; } = null!;

    public RoguelikeRun Run { get; private set; } = null!;

    public MapScreen Map { get; private set; } = null!;

    /// <summary>The battle being played back; null while the map is shown.</summary>
    public BattleScreen? Battle { get; private set; }

    /// <summary>The battle last fought in the simulator.</summary>
    public BattleResult? Result { get; private set; }

    /// <summary>How the run settled the last battle played back.</summary>
    public BattleReport? Report { get; private set; }

    /// <summary>Why a battle could not start; the game stops on it.</summary>
    public IntentResult? Refusal { get; private set; }

    public override void _Ready()
    {
        Content = GameContent.Build();
        // Capture mode, the constructor's default: the bot reads the run's capture extension.
        Run = new RoguelikeRun(Seed, Content.Catalog, Content.Tms, Content.Run, Content.Amulets, Content.Events,
            null, null, Content.Squads);
        bot = new CaptureBot(Content.Amulets);
        AddChild(Map = new MapScreen(Run) { Name = "Map" });
    }

    public override void _Process(double delta)
    {
        // The root is processed first, so every reader this frame sees the same art time.
        ArtClock.Advance(delta);
        if (Refusal is not null || Run.Phase == RunPhase.Lost) return;
        if (Battle is not null)
        {
            if (!Battle.Finished) return;
            Report = RunRecorder.FinishBattle(Run, Result!);
            RemoveChild(Battle);
            Battle = null;
            Map.Visible = true;
            return;
        }

        // The bot acts on the screen the run is at; once it has arranged the board the battle is fought at once
        // and played back from its events.
        var placing = Run.Phase == RunPhase.Placement;
        bot.Act(Run);
        if (!placing) return;
        Result = RunRecorder.StartBattle(Run, out var refusal);
        Refusal = refusal;
        if (Result is null) return;
        Battle = new BattleScreen(Content, Run.Act, new BattlePlayback(Result.Events)) { Name = "Battle" };
        Map.Visible = false;
        AddChild(Battle);
    }
}
