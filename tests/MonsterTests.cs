using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The monsters and the board's special cells (levels 004 to 006 of chapter 2), played from the map
/// with typed commands. The boards start from fixed pieces; a cell (x, y) of these 5 x 6 boards is
/// drawn at X[x], Y[y] as `tree` prints it.
/// </summary>
public class MonsterTests
{
    static readonly string[] X = { "-1.3", "-0.6", "0.0", "0.6", "1.3" };
    static readonly string[] Y = { "1.1", "0.5", "-0.2", "-0.8", "-1.5", "-2.1" };

    /// <summary>A profile on which chapter 1 is done and levels 004 to 006 are open.</summary>
    static string Profile()
    {
        return Start.Profile("001,3,3,0,100;002,3,3,0,100;003,3,3,0,100;004,2,0,0,0;005,2,0,0,0;006,2,0,0,0");
    }

    /// <summary>The piece drawn in cell (x, y), in one `tree` of the level.</summary>
    static bool At(string tree, string piece, int x, int y)
    {
        return Regex.IsMatch(tree, "\\n  " + piece + "\\(Clone\\) \\[SpriteRenderer, Match\\w+\\] @\\(" + Regex.Escape(X[x] + ", " + Y[y]) + ", ");
    }

    static int Count(string tree, string piece)
    {
        return Regex.Matches(tree, "\\n  " + piece + "\\(Clone\\) ").Count;
    }

    /// <summary>What the commands print after each `frames` command, up to the next one.</summary>
    static string[] Trees(string output)
    {
        return Regex.Split(output, "\\nframe \\d+\\n");
    }

    [Fact]
    public void MonstersEatTheirPiecesStrikeBackOnTheirTriggersComeInTurnAndDieToWinTheLevel()
    {
        string profile = Profile();
        var commands = new[] { "frames 2", "click chapter2(Clone)/Level4", "frames 400", "tree 004(Clone)", "tree MonsterLifeBar(Clone)",
            "swipe 004(Clone)/Cell_4_0 004(Clone)/Cell_4_1" }
            .Concat(Enumerable.Range(0, 20).SelectMany(i => new[] { "frames 5", "tree" }))
            .Concat(new[] { "frames 200", "tree 004(Clone)", "tree MonsterLifeBar(Clone)", "swipe 004(Clone)/Cell_3_1 004(Clone)/Cell_3_2" })
            .Concat(Enumerable.Range(0, 60).SelectMany(i => new[] { "frames 1", "tree 004(Clone)/Boss" }))
            .Concat(new[] { "frames 340", "tree 004(Clone)",
                "swipe 004(Clone)/Cell_3_3 004(Clone)/Cell_4_3", "frames 300", "tree 004(Clone)",
                "swipe 004(Clone)/Cell_0_3 004(Clone)/Cell_1_3", "frames 180", "tree 004(Clone)", "frames 6000", "tree GlobalMapMain/Hud" });
        string[] trees = Trees(Start.Run(profile, commands.ToArray()));

        // At one second of level time the boss's time rule destroys the only plum; its bar is full.
        Assert.Equal(0, Count(trees[2], "Plum"));
        Assert.Contains("\n  Boss [MeshRenderer", trees[2]);
        Assert.Contains("\"100 %\"", trees[2]);
        Assert.True(At(trees[2], "Panda", 1, 4) && At(trees[2], "Ice", 1, 4) && At(trees[2], "Ice", 1, 5));
        // The minion waits in the queue unseen: its first peek in comes at 15 s.
        Assert.DoesNotContain("\n  Minion [", trees[2]);
        // Three blue pieces fly to the boss: its damage animation shakes the camera, its bar shows half,
        // and its damage rule spits a stone at the cell the rule names.
        Assert.Contains(trees.Skip(3).Take(20), t => Regex.IsMatch(t, "Main Camera \\[Camera\\] @\\((?!-?0\\.00, -?0\\.00, )"));
        Assert.Contains("\"50 %\"", trees[23]);
        Assert.True(At(trees[23], "Stone", 0, 5));
        // Three more kill the boss: it shrinks away in one 0.3 s tween, through every tenth of its size,
        // and the minion waiting in the queue comes in with its bar.
        Assert.All(new[] { "0.9", "0.8", "0.7", "0.6", "0.5", "0.4", "0.3", "0.2", "0.1" },
            scale => Assert.Contains(trees.Skip(24).Take(60), t => Regex.IsMatch(t, "^Boss \\[.* x\\(" + Regex.Escape(scale) + ", ", RegexOptions.Multiline)));
        Assert.DoesNotContain("\n  Boss [", trees[84]);
        Assert.Matches("\\n  Minion \\[.*\\] @\\(0\\.0, 2\\.3, .*\\n.*MonsterMind.*\\n.*\\n\\s+Health \\[MeshRenderer, TextMesh\\] \"3\"", trees[84]);
        Assert.True(At(trees[84], "Carrot", 0, 0) && At(trees[84], "Carrot", 0, 2) && At(trees[84], "Carrot", 0, 3));
        // On the next move the minion's move rule breaks the possible match of carrots in the first column.
        Assert.False(At(trees[85], "Carrot", 0, 0) && At(trees[85], "Carrot", 0, 2) && At(trees[85], "Carrot", 0, 3));
        // Carrots matched over the ice free the panda, which the minion eats: it dies, and the level is won.
        Assert.Equal(0, Count(trees[86], "Panda") + Count(trees[86], "Ice"));
        Assert.DoesNotContain("\n  Minion [", trees[86]);
        Assert.Contains("Label [CanvasRenderer, Text] \"Continue\"", trees[87]);
        Assert.Contains("004,3,", Start.Saved(profile)["LevelsStatistics"].GetValue<string>());
    }

    [Fact]
    public void APieceFallingIntoThePortalEntryComesOutOfItsExitAndRefillsTheCellsBelowIt()
    {
        string[] trees = Trees(Start.Run(Profile(), "frames 2", "click chapter2(Clone)/Level5", "frames 300", "tree 005(Clone)",
            "swipe 005(Clone)/Cell_3_5 005(Clone)/Cell_4_5", "frames 120", "tree 005(Clone)"));

        // The entry column holds an apple, a pear and a blue piece above the entry (0, 2).
        Assert.True(At(trees[2], "Apple", 0, 0) && At(trees[2], "Pear", 0, 1) && At(trees[2], "BlueBoy", 0, 2));
        // Three pears matched below the exit (4, 3): the three pieces come through the portal in order.
        Assert.True(At(trees[3], "Apple", 4, 3) && At(trees[3], "Pear", 4, 4) && At(trees[3], "BlueBoy", 4, 5));
        // The entry column is filled anew from its top.
        Assert.Equal(3, new[] { 0, 1, 2 }.Count(y => Regex.IsMatch(trees[3], "\\n  \\w+\\(Clone\\) \\[SpriteRenderer, MatchElement\\] @\\(" + Regex.Escape(X[0] + ", " + Y[y]) + ", ")));
    }

    [Fact]
    public void ASwitcherHitBesideTurnsItsElevatorTheOtherWay()
    {
        string[] trees = Trees(Start.Run(Profile(), "frames 2", "click chapter2(Clone)/Level5", "frames 300", "tree 005(Clone)",
            "swipe 005(Clone)/Cell_3_5 005(Clone)/Cell_4_5", "frames 150", "tree 005(Clone)",
            "swipe 005(Clone)/Cell_2_0 005(Clone)/Cell_2_1", "frames 150", "tree 005(Clone)", "tree LevelScreen/Hud/ElmeMexe", "frames 300", "tree 005(Clone)"));

        // The ring (1, 4) (2, 4) (2, 5) (1, 5) with its switcher at (1, 3), drawn node by node.
        Assert.Equal(4, Regex.Matches(trees[2], "ElevatorNode \\[SpriteRenderer\\]").Count);
        Assert.True(At(trees[2], "Switcher", 1, 3));
        Assert.True(At(trees[2], "Plum", 1, 4) && At(trees[2], "Pear", 2, 4) && At(trees[2], "Carrot", 2, 5) && At(trees[2], "Stone", 1, 5));
        // A move away from the switcher: once the field settles the ring turns one node clockwise; the
        // stone does not move on the elevator, so the carrot passes it.
        Assert.True(At(trees[3], "Carrot", 1, 4) && At(trees[3], "Plum", 2, 4) && At(trees[3], "Pear", 2, 5) && At(trees[3], "Stone", 1, 5));
        // Carrots matched beside the switcher: it flips, and the ring turns back counterclockwise.
        Assert.True(At(trees[4], "Plum", 1, 4) && At(trees[4], "Pear", 2, 4) && At(trees[4], "Carrot", 2, 5) && At(trees[4], "Stone", 1, 5));
        Assert.True(At(trees[4], "Switcher", 1, 3));
        // No move is left: the board is reshuffled, but not the switcher or the stone.
        Assert.Contains("\"No more possible moves\"", trees[4]);
        Assert.True(At(trees[5], "Switcher", 1, 3) && At(trees[5], "Stone", 1, 5));
    }

    [Fact]
    public void TheVirusSpreadsUntilItsFamilyIsHitBlockersTakeTwoHitsAndATurnBombGoesOff()
    {
        // The turn bomb moved from the first cell, whose piece updates first, to the last of the top row.
        string profile = Profile();
        Start.ChangeData(profile, "levels/006.json", ("\"_indx\": 0, \"_indy\": 0, \"DefaultElements\": [85]", "\"_indx\": 0, \"_indy\": 0, \"DefaultElements\": [3]"),
            ("\"_indx\": 4, \"_indy\": 0, \"DefaultElements\": [3]", "\"_indx\": 4, \"_indy\": 0, \"DefaultElements\": [85]"));
        string[] trees = Trees(Start.Run(profile, "frames 2", "click chapter2(Clone)/Level6", "frames 300", "tree 006(Clone)",
            "swipe 006(Clone)/Cell_1_5 006(Clone)/Cell_2_5", "frames 150", "tree 006(Clone)",
            "swipe 006(Clone)/Cell_3_2 006(Clone)/Cell_3_3", "frames 150", "tree 006(Clone)"));

        Assert.True(At(trees[2], "TurnBomb", 4, 0) && At(trees[2], "Stone", 2, 4) && At(trees[2], "Virus", 4, 5));
        Assert.Equal(1, Count(trees[2], "Virus"));
        // Pears matched beside the stone: it takes a hit and stays; the virus spreads up; the bomb has a turn left.
        Assert.True(At(trees[3], "Stone", 2, 4) && At(trees[3], "TurnBomb", 4, 0));
        Assert.True(At(trees[3], "Virus", 4, 5) && At(trees[3], "Virus", 4, 4));
        // Cherries matched beside the stone and the new virus: the stone breaks, the virus hit dies and its
        // family spreads no more this move; the bomb's second turn sets it off.
        Assert.Equal(0, Count(trees[4], "Stone"));
        Assert.Equal(1, Count(trees[4], "Virus"));
        Assert.True(At(trees[4], "Virus", 4, 5));
        Assert.Equal(0, Count(trees[4], "TurnBomb"));
    }

    [Fact]
    public void ThePenguinsHitsAndKnockOutPlayTheirClipsAndTheKnockOutShowsTheSparkles()
    {
        string[] trees = Trees(Start.Run(Profile(), "frames 2", "click chapter2(Clone)/Level4", "frames 30", "tree 004(Clone)/Penguin",
            "click 004(Clone)/Penguin/Hit", "frames 5", "tree 004(Clone)/Penguin", "frames 70", "tree 004(Clone)/Penguin",
            "click 004(Clone)/Penguin/HardHit", "frames 5", "tree 004(Clone)/Penguin",
            "click 004(Clone)/Penguin/KnockOut", "frames 5", "tree 004(Clone)/Penguin", "frames 70", "tree 004(Clone)/Penguin",
            "frames 70", "tree 004(Clone)/Penguin"));

        Assert.Contains("playing idle", trees[2]);
        Assert.DoesNotContain("sparcle", trees[2]);
        Assert.Contains("playing hit_01", trees[3]);
        Assert.Contains("playing idle", trees[4]);
        Assert.Matches("playing hit_02(.|\\n)*HardDamage \\[ParticleSystem\\]", trees[5]);
        Assert.Matches("playing hit_03\\n\\s+Head\\n\\s+sparcle1\\n(\\s+GO_sprite1 \\[SpriteRenderer\\].*\\n){4}\\s+sparcle2\\n(\\s+GO_sprite2 \\[SpriteRenderer\\].*\\n){4}", trees[6]);
        Assert.Contains("playing drop", trees[7]);
        Assert.Contains("playing fatality", trees[8]);
    }
}
