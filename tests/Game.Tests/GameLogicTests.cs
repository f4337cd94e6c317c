using UnityEngine;
using Xunit;

// The game's own logic that was missing: grid placement, the current-challenge fetch, the XP event.
public class GameLogicTests
{
    [Fact]
    public void BuildGridSnapsAPositionToItsCellAndRefusesTakenOffGridOrLocked()
    {
        Servers.Fresh("grid");
        BuildGrid grid = Scenes.Inactive<BuildGrid>("Grid");
        grid.Width = 10;
        grid.Height = 10;
        grid.UnlockLevelRequired = 1;
        grid.transform.position = new Vector3(100f, 0f, 50f);
        grid.gameObject.SetActive(true);
        Vector3 pos;
        int x, z;

        // 10 cells over 10 units: a 2x2 footprint whose centre is nearest (103.2, 47.9) starts at cell (7, 2).
        Assert.True(grid.CanPlaceOnGrid(new Vector3(103.2f, 0f, 47.9f), 2, 2, out pos, out x, out z));
        Assert.Equal((7, 2), (x, z));
        Assert.Equal(new Vector3(103f, 0f, 48f), pos);

        // Past the edge it is clamped onto the grid, unless bounds are validated.
        Assert.True(grid.CanPlaceOnGrid(new Vector3(104.8f, 0f, 50f), 2, 2, out pos, out x, out z));
        Assert.Equal((8, 4), (x, z));
        Assert.False(grid.CanPlaceOnGrid(new Vector3(104.8f, 0f, 50f), 2, 2, out pos, out x, out z, true));

        // A cell another object holds.
        Assert.True(grid.PlaceOnGrid(new GameObject("Wall"), 8, 3, 1, 1));
        Assert.False(grid.CanPlaceOnGrid(new Vector3(103.2f, 0f, 47.9f), 2, 2, out pos, out x, out z));

        // Below the unlock level every position is refused.
        grid.SendMessage("OnUnlockLevel", 0);
        Assert.False(grid.CanPlaceOnGrid(new Vector3(96f, 0f, 46f), 2, 2, out pos, out x, out z));
    }

    [Fact]
    public void GetCurrentChallengesFetchesTheListAndLetsTheChallengesLoad()
    {
        Servers.Fresh("challenges");
        Scenes.Player();
        Scenes.LogIn();
        ChallengeManager challenges = new GameObject("ChallengeManager").AddComponent<ChallengeManager>();
        int? incomplete = null;
        bool hasNew = false;
        challenges.onChallengeCountChange += (count, bNew) => { incomplete = count; hasNew = bNew; };

        // After the save is read in the game sends LoadComplete, which starts the fetch.
        challenges.SendMessage("LoadComplete");

        // RetrieveChallengeData only starts once bHasCurrentChallenges is set.
        Assert.True(Servers.RunUntil(() => challenges.AllChallengeKeys.Count == 2), Servers.LogText);
        Assert.Equal(2, incomplete);
        Assert.True(hasNew);
        Assert.Equal("First Strike", challenges.GetChallengeData("Challenge_0001").ChallengeName);
        Assert.Equal(ChallengeManager.ChallengeDifficulty.DIFF1, challenges.GetChallengeData("Challenge_0002").Difficulty);
    }

    [Fact]
    public void CompletedTaskAwardsItsExperienceButNotWhileAttacking()
    {
        Servers.Fresh("xp");
        Scenes.Player();
        ExperienceManager xp = Scenes.Inactive<ExperienceManager>("Experience");
        xp.ExpNextLevelRequirements = new int[] { 100, 250, 450 };
        xp.EventExperience = new int[] { 25 };
        xp.gameObject.SetActive(true);

        try
        {
            PlayerManager.CurrentGameMode = PlayerManager.EGameMode.NORMAL;
            ExperienceManager.ExpEvent(ExpEventType.COMPLETE_TASK, Vector3.zero);
            Assert.Equal(25, ExperienceManager.TotalExperience);

            PlayerManager.CurrentGameMode = PlayerManager.EGameMode.ATTACKING;
            ExperienceManager.ExpEvent(ExpEventType.COMPLETE_TASK, Vector3.zero);
            Assert.Equal(25, ExperienceManager.TotalExperience);
        }
        finally
        {
            PlayerManager.CurrentGameMode = PlayerManager.EGameMode.NORMAL;
        }
    }
}
