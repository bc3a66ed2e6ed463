/// <summary>
/// BuilderController.bldstate; no code names a value.
/// </summary>
public enum BUILDER_STATE
{
}
