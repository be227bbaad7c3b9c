/*
 * Draws one string outlined and centred in the control; mouse input passes through to controls
 * beneath.
 */
using Godot;

namespace MonsterChess.Game;

//= Text drawn with an outline round it, centred in the control.
public partial class OutlinedText : Control
{
	private string text = string.Empty;
	private Color colour = UiPalette.White;
	private UiFonts.Kind kind = UiFonts.Kind.Small;

	public OutlinedText()
	{
		MouseFilter = MouseFilterEnum.Ignore;
		SetNotifyTransform(true);
	}

	public override void _Notification(int what)
	{
		if (what == NotificationTransformChanged)
		{
			QueueRedraw();
		}
	}

	/// <summary>
	/// Text and Kind change the measured size, so they refresh the minimum size; Colour only
	/// redraws.
	/// </summary>
	public string Text { get => text; set { text = value; UpdateMinimumSize(); QueueRedraw(); } }
	public Color Colour { get => colour; set { colour = value; QueueRedraw(); } }
	public UiFonts.Kind Kind { get => kind; set { kind = value; UpdateMinimumSize(); QueueRedraw(); } }

	/// <summary>
	/// Adds a margin of 2 × font size / 16 on each axis, so a font size of 16 adds 2 pixels to both
	/// width and height.
	/// </summary>
	public override Vector2 _GetMinimumSize() => PixelText.Measure(kind, text) + Vector2.One * 2f * UiFonts.SizeOf(kind) / 16f;

	public override void _Draw()
	{
		if (text.Length > 0)
		{
			PixelText.DrawOutlinedCentred(this, kind, Size / 2f, text, colour);
		}
	}
}
