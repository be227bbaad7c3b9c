using System.Security.Cryptography;

namespace MonsterChess.Meta.Updates;

/// <summary>How an applied staged binary measured up; a non-Ok result is a wrong file and the client is refused.</summary>
public enum UpdateCheck { Ok = 0, WrongSize = 1, WrongHash = 2, Unreadable = 3 }
