/// <summary>
/// Scene numbers as GameCurrentData.SceneID holds them: HOME is the Menu scene, where the home
/// village is (MenuMain sets 0).
/// </summary>
public enum SCENE_ID
{
	HOME = 0,
}
