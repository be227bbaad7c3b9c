using System.Text.Json;
using System.Text.Json.Nodes;

namespace MonsterChess.Meta.Options;

/// <summary>How the OS window is presented: normal floating window, maximized, or exclusive fullscreen.</summary>
public enum DisplayMode { Windowed = 0, Maximized = 1, Fullscreen = 2 }
