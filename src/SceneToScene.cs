/// <summary>
/// Carries the values one scene hands to the next: what to load, from where, and which menu screen
/// to reopen on return.
/// </summary>
public static class SceneToScene
{
    public static string lastMenuAnimationName;
    public static Menu.MenuState menuState;
    public static string fileNameToLoad;
    public static string levelName;
    public static bool loadFromResources;
    public static bool loadFromFullPath;
    public static int levelID;
    public static float levelVote;
}
