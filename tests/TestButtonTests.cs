using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The map's test panel (GlobalMapMain's test handlers) and the pickers it and the fairy page's
/// skill button open.
/// </summary>
public class TestButtonTests
{
    const string Hud = "GlobalMapMain/Hud/";
    const string Panel = Hud + "TestPanel/";


    /// <summary>The tree of a window, down to its close button.</summary>
    static string Window(string output, string name)
    {
        return Regex.Match(output, name + "\\(Clone\\) (.*\\n)*?  CloseButton").Value;
    }

    [Fact]
    public void UnlockingOpensALockedLevelAndStartsItWithNoLivesDropDbDropsThePlayersDataAndResetDeletesTheProfile()
    {
        // With no lives, unlocking and a tap on the locked level 2 pass level 1, and the pointer travels on to
        // open level 2; the server's data is dropped. The next tap starts level 2 with zero lives.
        string profile = Start.Profile("001,2,0,0,0;002,1,0,0,0", ("LifeCount", 0), ("TimeToAwardLife", DateTime.Now.AddMinutes(20).ToBinary().ToString()));
        string output = Start.Run(profile, "frames 2", "tree " + Hud + "LifeCounterButton(Clone)", "click " + Panel + "UnlockLevelsButton",
            "click chapter1(Clone)/Level2", "click " + Panel + "DropDBProfileButton", "click " + Panel + "DropDBProfileButton", "frames 300",
            "click chapter1(Clone)/Level2", "frames 300", "tree LevelScreen/Hud/MoveTimePanel", "quit");
        Assert.Contains("DB: dropped the player's data: 6 values, 0 level scores, 8 skills", output);
        Assert.Contains("DB: dropped the player's data: 0 values, 0 level scores, 0 skills", output);
        Assert.StartsWith("001,3,0,0,0;002,2,", Start.Saved(profile)["LevelsStatistics"].ToString());
        Assert.Matches("LifeCounterButton.*\\n\\s+Count .*\"0\"", output);
        Assert.Contains("MovesValue [CanvasRenderer, Text, AnimatedCounter] \"1\"", output);

        // Reset deletes the profile, and nothing is saved after it, a second press included.
        output = Start.Run(profile, "frames 2", "click " + Panel + "ResetProfileButton", "frames 2", "click " + Panel + "ResetProfileButton", "quit");
        Assert.Empty(Start.Saved(profile));
    }

    [Fact]
    public void ThePickersFreeTheFairyOrActivateTheSkillPickedAndShowTheTestWinWindowWithItsReward()
    {
        string profile = Start.NewProfile();
        string output = Start.Run(profile, "frames 2", "click " + Panel + "AddFairyButton", "frames 30",
            "click " + Hud + "FakeChoiceFairy(Clone)/Items/ItemButton(Clone)#4", "frames 60", "tree " + Hud + "WinPanel(Clone)",
            "click " + Hud + "WinPanel(Clone)/ContinueButton", "frames 60", "tree " + Hud + "RewardsPopUp(Clone)",
            "click " + Hud + "RewardsPopUp(Clone)/CloseButton", "frames 60", "click " + Panel + "AddFairyButton", "frames 30",
            "tree " + Hud + "FakeChoiceFairy(Clone)", "click " + Hud + "FakeChoiceFairy(Clone)/CloseButton", "frames 30",
            "click " + Panel + "AddSkillButton", "frames 30", "click " + Hud + "FakeLevelButtonScreen(Clone)/Items/ItemButton(Clone)#5", "frames 60",
            "click " + Hud + "WinPanel(Clone)/ContinueButton", "frames 60", "tree " + Hud + "RewardsPopUp(Clone)", "quit");
        // Cherry, the fourth row, is freed, and the win window offers its reward (Continue, not Next): Cherry.
        Assert.Contains("  ContinueButton", Window(output, "WinPanel"));
        Assert.DoesNotContain("NextButton", Window(output, "WinPanel"));
        Assert.Matches("FCherry\\(Clone\\) .*\\n\\s+Description .*\"Cherry looks after the cherry pieces.\"", output);
        Assert.Equal(0, (int)Start.Saved(profile)["fairy_blockedCherry"]);
        // Reopened, the fairy picker lists only the five still blocked.
        string fairies = Window(output, "FakeChoiceFairy");
        Assert.Equal(5, Regex.Matches(fairies, "ItemButton").Count);
        Assert.DoesNotContain("Cherry", fairies);
        // The magic wand, the fifth skill row, is activated, and Continue shows its reward.
        Assert.Contains("Description [CanvasRenderer, Text] \"PowerUpMagicWand\"", output);
        Assert.Equal(0, (int)Start.Saved(profile)["skill_blockedPowerUpMagicWand"]);
    }

    [Fact]
    public void TheFairyPagesSkillLevelPickerSetsTheSkillsLevelAndRedrawsItsButton()
    {
        // Apple's magic wand at level 0: its button is locked.
        string profile = Start.Profile("001,2,0,0,0", ("fairy_blockedApple", 0), ("skill_blockedPowerUpMagicWand", 0), ("skill_levelPowerUpMagicWand", 0));
        string wand = Hud + "FairysOptionScreen(Clone)/Scroll/Content/FairyPage(Clone)#2/SkillButton(Clone)";
        string output = Start.Run(profile, "frames 2", "click " + Hud + "FaryButton", "frames 60",
            "click " + Hud + "FairysScreen(Clone)/Fairies/Fairy(Clone)/CharacterButton", "frames 90", "tree " + wand,
            "click " + wand + "/DBButtonLevel", "frames 30", "click " + Hud + "FakeBusterLevelPanel(Clone)/Level1Button", "frames 30", "tree " + wand, "quit");
        string[] trees = Regex.Split(output, "^SkillButton\\(Clone\\) ", RegexOptions.Multiline);
        Assert.Contains("  Locker\n", trees[1]);
        Assert.DoesNotContain("ItemImage", trees[1]);
        // Level 1 picked: unlocked, its icon and count drawn.
        Assert.DoesNotContain("  Locker\n", trees[2]);
        Assert.Contains("ItemImage", trees[2]);
        Assert.Contains("ItemCount [CanvasRenderer, Text] \"3\"", trees[2]);
    }
}
