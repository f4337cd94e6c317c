// Scene "Base", built in code: the named objects the scripts look up, with their components and inspector wiring.
using UnityEngine;

public static class BaseScene
{
    // Loads scene "Base" as the engine would at launch; Application.LoadLevel("Base") builds it again.
    public static void Build()
    {
        Engine.LevelBuilder = Populate;
        Application.LoadLevel("Base");
    }

    static void Populate(string level)
    {
        new GameObject("StartUp").AddComponent<StartUp>();
    }
}
