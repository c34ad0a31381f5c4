/*
 * Drives the map through Start, which runs a new or prepared profile with a list of scripted
 * commands (frames, tree, click, swipe, key) and returns the printed output. The assertions search
 * that output with regular expressions. Start.Saved reads the profile's saved preferences back as
 * JSON, and the last test rewrites them between two runs to fake time spent offline.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class MapTests
{
    [Fact]
    public void ANewProfileOpensTheMapWithFiveLivesTenGemsAndTheChapterPoints()
    {
        // A new profile shows 5 lives and 10 gems, and the globals' initialize line must appear
        // exactly once in the run.
        string output = Start.Run(Start.NewProfile(), "frames 2", "tree");

        Assert.Single(Regex.Matches(output, "GameGlobals Initialize: 0"));
        Assert.Matches("LifeCounterButton\\(Clone\\).*\\n\\s+Count .*\"5\"", output);
        Assert.Matches("CurencyCounterButton\\(Clone\\).*\\n\\s+Count .*\"10\"", output);
        Assert.Matches("Level1 .*\\n.*\\n\\s+Number \\[TextMesh\\] \"1\"", output);
        Assert.Matches("Level3 .*\\n.*\\n\\s+Number \\[TextMesh\\] \"3\"", output);
    }

    [Fact]
    public void TheFirstLevelIsOpenTheMapScrollsALockedPointDoesNothingAndLevel001Starts()
    {
        string profile = Start.NewProfile();
        Start.Run(profile, "frames 2");
        // After one run, level 001 is saved with state 2 and level 002 with state 1: the open and
        // gray icons asserted below.
        Assert.Contains("001,2,", Start.Saved(profile)["LevelsStatistics"].GetValue<string>());
        Assert.Contains("002,1,", Start.Saved(profile)["LevelsStatistics"].GetValue<string>());

        string output = Start.Run(profile, "frames 2", "tree chapter1(Clone)/Level2/levelPoint", "tree chapter2(Clone)/Level6/levelPoint",
            "tree chapter1(Clone)/Level1/levelPoint", "swipe chapter1(Clone)/Level3 chapter1(Clone)/Level1", "frames 60", "tree chapter1(Clone)/Level1/levelPoint",
            "click chapter1(Clone)/Level2", "frames 5", "tree LevelScreen",
            "click chapter1(Clone)/Level1", "frames 5", "tree LevelScreen");
        // Each point's icon follows its state: level 2 not yet open (gray), 6 in a locked chapter, 1 open.
        Assert.Matches("texture LevelPointGray\\n.*texture LevelLocked\\n.*texture LevelPoint\\n", output);
        // The captures follow the tree commands: index 2 is Level1's point before the swipe and
        // index 3 after it, so differing positions mean the map scrolled.
        MatchCollection at = Regex.Matches(output, "levelPoint \\[MeshRenderer\\] @(.*)");
        Assert.NotEqual(at[2].Groups[1].Value, at[3].Groups[1].Value);
        // Clicking the gray Level2 opens nothing, so the first LevelScreen tree fails. LevelScreen
        // must still appear after that error, which only the later Level1 click can open.
        int locked = output.IndexOf("error: no active object at LevelScreen", StringComparison.Ordinal);
        Assert.True(locked > 0);
        Assert.Matches("\\nLevelScreen \\[.*LevelScreen", output.Substring(locked));
    }

    [Fact]
    public void QuitAsksFirstSavesAndTheNextStartGivesBackALifePerHalfHourOffline()
    {
        string profile = Start.NewProfile();
        string output = Start.Run(profile, "frames 2", "key Escape", "frames 60", "tree GlobalMapMain/Hud/NotificationPopUpNew(Clone)",
            "click GlobalMapMain/Hud/NotificationPopUpNew(Clone)/CancelButton", "frames 60", "tree GlobalMapMain/Hud",
            "key Escape", "frames 60", "click GlobalMapMain/Hud/NotificationPopUpNew(Clone)/ApproveButton", "tree");
        // The cancelled popup must be gone after its No label, and the final full tree, after
        // approving, has no camera left.
        int no = output.IndexOf("Label [CanvasRenderer, Text] \"No\"", StringComparison.Ordinal);
        Assert.True(output.IndexOf("Do you really want to quit?", StringComparison.Ordinal) > 0 && no > 0);
        Assert.DoesNotContain("NotificationPopUpNew", output.Substring(no));
        Assert.DoesNotContain("Main Camera", output.Substring(no));

        JsonObject prefs = Start.Saved(profile);
        // One life and 7 gems, with the last play 65 minutes ago and the life timer 55 minutes in
        // the past, are written back before the next start.
        prefs["LifeCount"] = 1;
        prefs["FreeCurrencyCount"] = 7;
        prefs["GlobalIngameTime"] = DateTime.Now.AddMinutes(-65).ToBinary().ToString();
        prefs["TimeToAwardLife"] = DateTime.Now.AddMinutes(-55).ToBinary().ToString();
        File.WriteAllText(Path.Combine(profile, "PlayerPrefs.json"), prefs.ToJsonString());
        output = Start.Run(profile, "frames 2", "tree GlobalMapMain/Hud");
        // The lives due 55 and 25 minutes ago, counted once; the next is due in 5 minutes.
        Assert.Matches("LifeCounterButton\\(Clone\\).*\\n\\s+Count .*\"3\"\\n\\s+Time .*\"4:[0-5]\\d\"", output);
        Assert.Matches("CurencyCounterButton\\(Clone\\).*\\n\\s+Count .*\"7\"", output);
    }
}
