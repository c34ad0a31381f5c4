using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The tutorials of levels 001 and 002, shown once their goal banner is gone while the level is not
/// yet won: masks over the cells to play, a hand and a message; only the masked cells move.
/// </summary>
public class TutorialTests
{
    const string Tutorial1 = "LevelScreen/Hud/Tutorial001_1";
    const string Tutorial2 = "LevelScreen/Hud/Tutorial002_1";

    /// <summary>From a new profile into level 001, its goal banner gone.</summary>
    static readonly string[] Enter001 =
    {
        "frames 2", "click TerrainRoll", "frames 150", "click GlobalMapMain/Hud/StartFairyWindow(Clone)/ContinueButton", "frames 480"
    };

    static string Swipe(string level, int x1, int y1, int x2, int y2)
    {
        return "swipe " + level + "(Clone)/Cell_" + x1 + "_" + y1 + " " + level + "(Clone)/Cell_" + x2 + "_" + y2;
    }


    /// <summary>A profile with the given levels' statistics and the magic wand (001's chest) unlocked.</summary>
    static string Profile(string levels)
    {
        return Start.Profile(levels, ("skill_blockedPowerUpMagicWand", 0));
    }

    [Fact]
    public void Level001sTutorialMasksItsCellsGuidesTwoMatchesAndGivesItsBonusThenTheLevelPlaysOn()
    {
        string profile = Start.NewProfile();
        string output = Start.Run(profile, Enter001.Concat(new[]
        {
            "tree " + Tutorial1, "tree 001(Clone)/Minion", Swipe("001", 0, 2, 1, 2), "frames 60", "tree LevelScreen/Hud/MoveTimePanel",
            Swipe("001", 3, 4, 3, 5), "frames 360", "tree 001(Clone)/Minion", "tree " + Tutorial1,
            Swipe("001", 3, 5, 4, 5), "frames 200", "tree LevelScreen/Hud", "tree 001(Clone)"
        }).ToArray());

        // Four cells and the monster unmasked, the first hand, the first message.
        Assert.Matches("Tutorial001_1 .*\\n\\s+Fade .*\\n(\\s+QuadMask\\(Clone\\) .*\\n){4}\\s+RingMask\\(Clone\\) .*\\n\\s+Hand0 ", output);
        Assert.Contains("Message [CanvasRenderer, Text] \"Swap these two pieces to make a line of three and hit the monster!\"", output);
        // A swap outside the masks does nothing: still 12 moves.
        Assert.Contains("MovesValue [CanvasRenderer, Text, AnimatedCounter] \"12\"", output);
        // The guided row of three hits the monster, as its message says.
        Assert.Matches("Health .*\"4\"(.|\\n)+Health .*\"1\"", output);
        // The guided row of three, then the guided four: a line piece; the tutorial is gone.
        Assert.Matches("Hand1 (.*\\n)+?.*Message .*\"Now line up four: they make a striped piece!\"", output);
        Assert.Matches("MovesValue .*\"10\"", output);
        Assert.DoesNotContain("Tutorial001_1", output.Substring(output.LastIndexOf("MovesValue")));
        Assert.Matches("Cherry(Vertical|Horizontal)\\(Clone\\)", output);
        Assert.Equal(15, Start.Saved(profile)["FreeCurrencyCount"].GetValue<int>());

        // Given a tutorial to follow (its Next), the tutorial played to its end starts it, as a skip does.
        profile = Start.NewProfile();
        Start.ChangeData(profile, "tutorials/Tutorial001_1.json", ("\"Next\": null", "\"Next\": \"tutorials/Tutorial002_1\""));
        output = Start.Run(profile, Enter001.Concat(new[]
        {
            Swipe("001", 3, 4, 3, 5), "frames 360", Swipe("001", 3, 5, 4, 5), "frames 200", "tree LevelScreen/Hud"
        }).ToArray());
        Assert.Contains("Tutorial002_1(Clone) [Tutorial002_1]", output);
    }

    [Fact]
    public void Level002sTutorialSelectsTheMagicWandUsesItOnItsCellAndGuidesAFive()
    {
        string profile = Profile("001,4,1,0,200;002,2,0,0,0;003,1,0,0,0;004,1,0,0,0;005,0,0,0,0;006,0,0,0,0");
        string down = "LevelScreen/Hud/DownSkillPanel";
        string output = Start.Run(profile, "frames 2", "click chapter1(Clone)/Level2", "frames 480", "tree " + Tutorial2,
            "click " + down + "/SkillButton(Clone)", "frames 10", "tree " + Tutorial2,
            "click 002(Clone)/Cell_2_5", "frames 600", "tree " + Tutorial2,
            Swipe("002", 2, 4, 2, 5), "frames 300", "tree LevelScreen/Hud");

        Assert.Matches("Tutorial002_1 .*\\n\\s+Fade .*\\n\\s+RingMask\\(Clone\\) .*\\n\\s+Hand0 (.*\\n)+?.*Message .*\"This is the magic wand. Tap it!\"", output);
        // The wand picked: its ring and hand give way to the mask and hand on its cell.
        Assert.Matches("Tutorial002_1 .*\\n\\s+Fade .*\\n\\s+QuadMask\\(Clone\\) .*\\n\\s+Hand1 ", output);
        // The wand used (one of three spent), the five shown.
        Assert.Contains("Message [CanvasRenderer, Text] \"Line up five to make a multicolour piece!\"", output);
        Assert.Contains("ItemCount [CanvasRenderer, Text] \"2\"", output);
        // The five made: the level's one move is spent and the tutorial is over, its bonus given.
        Assert.Matches("MovesValue .*\"0\"", output);
        Assert.DoesNotContain("Tutorial002_1", output.Substring(output.LastIndexOf("MovesValue")));
        Assert.Equal(15, Start.Saved(profile)["FreeCurrencyCount"].GetValue<int>());
    }

    [Fact]
    public void ASkippedTutorialEndsWithoutItsBonusAndAWonLevelShowsItNoMore()
    {
        string profile = Start.NewProfile();
        string output = Start.Run(profile, Enter001.Concat(new[]
        {
            "click " + Tutorial1 + "/SkipButton", "frames 40", "tree LevelScreen/Hud", Swipe("001", 3, 4, 3, 5), "frames 300",
            "tree LevelScreen/Hud/MoveTimePanel", "tree 001(Clone)"
        }).ToArray());
        Assert.DoesNotContain("Tutorial001_1", output.Substring(output.LastIndexOf("Hud [")));
        // The swap it pointed at still counts, and its row of three goes (its Carrot no longer at (3,4)).
        Assert.DoesNotContain("NullReferenceException", output);
        Assert.Contains("MovesValue [CanvasRenderer, Text, AnimatedCounter] \"11\"", output);
        Assert.DoesNotContain("Carrot(Clone) [SpriteRenderer, MatchElement] @(-0.6, -0.5,", output);
        Assert.Equal(10, Start.Saved(profile)["FreeCurrencyCount"].GetValue<int>());

        output = Start.Run(Profile("001,4,1,0,200;002,2,0,0,0;003,1,0,0,0;004,1,0,0,0;005,0,0,0,0;006,0,0,0,0"),
            "frames 2", "click chapter1(Clone)/Level1", "frames 480", "tree LevelScreen/Hud");
        Assert.Contains("OptionSetPanel [OptionSetPanel]", output);
        Assert.DoesNotContain("Tutorial001_1", output);

        // Level 002's tutorial skipped with the wand picked: the wand still strikes its cell.
        output = Start.Run(Profile("001,4,1,0,200;002,2,0,0,0;003,1,0,0,0;004,1,0,0,0;005,0,0,0,0;006,0,0,0,0"),
            "frames 2", "click chapter1(Clone)/Level2", "frames 480", "click LevelScreen/Hud/DownSkillPanel/SkillButton(Clone)", "frames 10",
            "click " + Tutorial2 + "/SkipButton", "frames 40", "click 002(Clone)/Cell_2_5", "frames 300", "tree LevelScreen/Hud/DownSkillPanel");
        Assert.DoesNotContain("NullReferenceException", output);
        Assert.Contains("ItemCount [CanvasRenderer, Text] \"2\"", output);
    }
}
