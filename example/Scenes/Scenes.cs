using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// The build settings' scene list: scene 0 "(Additional)FileManager" (the objects that survive
    /// scene loads), then "MainMenu", "Game" and "Editor".
    /// </summary>
    public static class Scenes
    {
        /// <summary>A fresh world with the scenes registered and scene 0 loaded, as the player starts.</summary>
        public static void Boot()
        {
            Engine.Reset();
            SceneManager.RegisterScene("(Additional)FileManager", FileManagerScene.Build);
            SceneManager.RegisterScene("MainMenu", MainMenuScene.Build);
            SceneManager.RegisterScene("Game", () => GameScene.Build(false));
            SceneManager.RegisterScene("Editor", () => GameScene.Build(true));
            SceneManager.LoadScene(0);
            Engine.Frame();
        }
    }
}
