// Stands in for the Godot engine: the UI node, a rectangle with a minimum size and layout presets.
namespace Godot;

/// <summary>A canvas item that is a rectangle: a position, a size that never falls below its minimum.</summary>
public class Control : CanvasItem
{
    public enum MouseFilterEnum { Stop = 0, Pass = 1, Ignore = 2 }
    public enum LayoutPreset { FullRect = 15 }
    public enum LayoutPresetMode { Minsize = 0 }

    /// <summary>The window's size, which a control with no control above it fills.</summary>
    private static readonly Vector2 ViewportSize = new(1280f, 720f);

    private Vector2 position;
    private Vector2 size;

    public MouseFilterEnum MouseFilter { get; set; }

    public Vector2 Position
    {
        get => position;
        set { position = value; TransformChanged(); }
    }

    /// <summary>The size; a smaller one than <see cref="_GetMinimumSize"/> grows to it. A change redraws.</summary>
    public Vector2 Size
    {
        get => size;
        set
        {
            var min = _GetMinimumSize();
            var grown = new Vector2(Mathf.Max(value.X, min.X), Mathf.Max(value.Y, min.Y));
            if (grown == size) return;
            size = grown;
            QueueRedraw();
        }
    }

    /// <summary>The smallest size the control's content needs.</summary>
    public virtual Vector2 _GetMinimumSize() => Vector2.Zero;

    /// <summary>Takes a changed minimum size into account, growing the control to it.</summary>
    public void UpdateMinimumSize() => Size = size;

    /// <summary>FullRect: covers the parent control's rectangle as it is now (or the window's).</summary>
    public void SetAnchorsAndOffsetsPreset(LayoutPreset preset, LayoutPresetMode resizeMode = LayoutPresetMode.Minsize,
        int margin = 0)
    {
        Position = new Vector2(margin, margin);
        Size = (GetParent() is Control parent ? parent.Size : ViewportSize) - new Vector2(2 * margin, 2 * margin);
    }

    public override Transform2D GetTransform() => Transform2D.Identity with { Origin = position };
}
