// Stands in for the Godot engine: the drawable node. There is no renderer: each Draw* call is kept as a plain
// command in DrawCommands, which a redraw clears before it calls _Draw again.
namespace Godot;

/// <summary>A node that draws: visibility, tints, queued redraws and the drawing calls.</summary>
public abstract class CanvasItem : Node
{
    public const long NotificationTransformChanged = 2000;

    public enum TextureFilterEnum { ParentNode = 0, Nearest = 1 }

    private readonly List<DrawCommand> commands = new();
    private bool visible = true;
    private bool redrawQueued;
    private bool drawing;
    private bool notifyTransform;

    /// <summary>The commands the last <see cref="_Draw"/> recorded.</summary>
    public IReadOnlyList<DrawCommand> DrawCommands => commands;

    /// <summary>Hidden, this item and everything below it is not drawn; shown again, it redraws.</summary>
    public bool Visible
    {
        get => visible;
        set
        {
            if (visible == value) return;
            visible = value;
            if (value) foreach (var item in Subtree().OfType<CanvasItem>()) item.redrawQueued = true;
        }
    }

    /// <summary>Tints this item and its children.</summary>
    public Color Modulate { get; set; } = Colors.White;

    /// <summary>Tints only this item's own drawing.</summary>
    public Color SelfModulate { get; set; } = Colors.White;

    public TextureFilterEnum TextureFilter { get; set; }

    /// <summary>Called to draw: once after entering the tree, then after each <see cref="QueueRedraw"/>.</summary>
    public virtual void _Draw() { }

    /// <summary>Asks for <see cref="_Draw"/> to run again in the next draw pass.</summary>
    public void QueueRedraw() => redrawQueued = true;

    /// <summary>Visible, and so are all the canvas items above it.</summary>
    public bool IsVisibleInTree() =>
        IsInsideTree() && visible && (GetParent() is not CanvasItem parent || parent.IsVisibleInTree());

    /// <summary>Whether moving this item (or one above it) sends it <see cref="NotificationTransformChanged"/>.</summary>
    public void SetNotifyTransform(bool enable) => notifyTransform = enable;

    /// <summary>The transform relative to the parent.</summary>
    public abstract Transform2D GetTransform();

    /// <summary>The transform to the canvas: the parents' transforms composed with this one.</summary>
    public Transform2D GetGlobalTransform() =>
        GetParent() is CanvasItem parent ? parent.GetGlobalTransform() * GetTransform() : GetTransform();

    /// <summary>The same as <see cref="GetGlobalTransform"/>: the stand-in has no camera and no canvas layers.</summary>
    public Transform2D GetGlobalTransformWithCanvas() => GetGlobalTransform();

    /// <summary>Tells this item and those below it that asked for it that their transform moved.</summary>
    private protected void TransformChanged()
    {
        if (!IsInsideTree()) return;
        foreach (var item in Subtree().OfType<CanvasItem>())
            if (item.notifyTransform) item._Notification((int)NotificationTransformChanged);
    }

    private protected override void EnterTree(SceneTree tree)
    {
        base.EnterTree(tree);
        redrawQueued = true;
    }

    /// <summary>Runs a queued redraw: visible items clear their commands and draw anew; hidden ones drop the request.</summary>
    internal void Redraw()
    {
        if (!redrawQueued) return;
        redrawQueued = false;
        if (!IsVisibleInTree()) return;
        commands.Clear();
        drawing = true;
        try { _Draw(); }
        finally { drawing = false; }
    }

    private void Record(DrawCommand command)
    {
        if (!drawing) throw new InvalidOperationException("Drawing is only allowed inside _Draw.");
        commands.Add(command);
    }

    public void DrawRect(Rect2 rect, Color color, bool filled = true, float width = -1f, bool antialiased = false) =>
        Record(new DrawRectCommand(rect, color, filled, width, antialiased));

    public void DrawCircle(Vector2 position, float radius, Color color) =>
        Record(new DrawCircleCommand(position, radius, color));

    public void DrawArc(Vector2 center, float radius, float startAngle, float endAngle, int pointCount, Color color,
        float width = -1f, bool antialiased = false) =>
        Record(new DrawArcCommand(center, radius, startAngle, endAngle, pointCount, color, width, antialiased));

    public void DrawPolyline(Vector2[] points, Color color, float width = -1f, bool antialiased = false) =>
        Record(new DrawPolylineCommand(points, color, width, antialiased));

    public void DrawColoredPolygon(Vector2[] points, Color color, Vector2[]? uvs = null, Texture2D? texture = null) =>
        Record(new DrawColoredPolygonCommand(points, color, uvs, texture));

    public void DrawTextureRect(Texture2D texture, Rect2 rect, bool tile, Color? modulate = null, bool transpose = false) =>
        Record(new DrawTextureRectCommand(texture, rect, tile, modulate, transpose));

    public void DrawTextureRectRegion(Texture2D texture, Rect2 rect, Rect2 srcRect, Color? modulate = null,
        bool transpose = false, bool clipUV = true) =>
        Record(new DrawTextureRectRegionCommand(texture, rect, srcRect, modulate, transpose, clipUV));

    /// <summary>Draws what follows through <paramref name="xform"/>, until the next call.</summary>
    public void DrawSetTransformMatrix(Transform2D xform) => Record(new DrawSetTransformMatrixCommand(xform));
}

/// <summary>One recorded drawing call.</summary>
public abstract record DrawCommand;
public sealed record DrawRectCommand(Rect2 Rect, Color Color, bool Filled, float Width, bool Antialiased) : DrawCommand;
public sealed record DrawCircleCommand(Vector2 Position, float Radius, Color Color) : DrawCommand;
public sealed record DrawArcCommand(Vector2 Center, float Radius, float StartAngle, float EndAngle, int PointCount,
    Color Color, float Width, bool Antialiased) : DrawCommand;
public sealed record DrawPolylineCommand(Vector2[] Points, Color Color, float Width, bool Antialiased) : DrawCommand;
public sealed record DrawColoredPolygonCommand(Vector2[] Points, Color Color, Vector2[]? Uvs, Texture2D? Texture) : DrawCommand;
public sealed record DrawTextureRectCommand(Texture2D Texture, Rect2 Rect, bool Tile, Color? Modulate, bool Transpose) : DrawCommand;
public sealed record DrawTextureRectRegionCommand(Texture2D Texture, Rect2 Rect, Rect2 SrcRect, Color? Modulate,
    bool Transpose, bool ClipUV) : DrawCommand;
public sealed record DrawSetTransformMatrixCommand(Transform2D Transform) : DrawCommand;
