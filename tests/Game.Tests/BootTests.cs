using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void StartBuildsSceneBaseAndRunsItsFrames()
    {
        Engine.Reset();
        BaseScene.Build();
        Engine.Frame(0.1f);
        Engine.Frame(0.1f);
        Assert.Equal("Base", Application.loadedLevelName);
        Assert.NotNull(StartUp.GetInstance());
        Assert.NotNull(GameObject.Find("StartUp"));
    }
}
