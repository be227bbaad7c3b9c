namespace MonsterChess.Game;

/// <summary>Which way a monster's sprite looks.</summary>
public enum Facing { Left, Right }
