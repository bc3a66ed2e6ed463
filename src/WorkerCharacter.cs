using UnityEngine;

/// <summary>
/// Character spawned with the RESOURCE thinker. It moves and acts as any GameCharacter; no code
/// gives it work of its own.
/// </summary>
public class WorkerCharacter : GameCharacter
{
}
