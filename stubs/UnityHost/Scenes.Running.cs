// Stand-in for the Unity host's part: what the scenes hold for these jobs beyond blank objects.
public static partial class Scenes
{
    static void Running(string scene)
    {
    }
}
