/*
 * Names of the App, Menu and Level scenes as constants.
 */
namespace LostFaces.Presentation
{
    public static class SceneNames
    {
        public const string App = "App";
        public const string Menu = "Menu";
        public const string Level = "Level";
    }
}
