/// <summary>
/// PlayerManager.UseSkill's argument; no code names a value.
/// </summary>
public enum SKILL_ID
{
}
