using System.Collections.Generic;

namespace MonsterChess.Meta.Playbook;

// One tab of the Playbook: a title and its blocks in order.
public sealed record PlaybookTab(string Title, IReadOnlyList<PlaybookBlock> Blocks);

/// <summary>
/// Each block kind is its own record, so renderers switch on the type.
/// </summary>
public abstract record PlaybookBlock;

public sealed record PlaybookHeading(string Text) : PlaybookBlock;

public sealed record PlaybookParagraph(string Text) : PlaybookBlock;

/// <summary>
/// Each row is a list of cells shown under Header.
/// </summary>
public sealed record PlaybookTable(IReadOnlyList<string> Header, IReadOnlyList<IReadOnlyList<string>> Rows) : PlaybookBlock;

// A line: its base, then its steps.
public sealed record PlaybookLine(int BaseId, IReadOnlyList<PlaybookStep> Steps) : PlaybookBlock;
