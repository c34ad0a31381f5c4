using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Playing a level through the start: level 001 (a 9x9 board whose pieces and refills are fixed by
/// its cells, with one piece of ice at the bottom right) and level 003 (a 5x5 board with one
/// possible move, then shuffled). Cells are named Cell_x_y, x from the left and y from the top.
/// </summary>
public class LevelTests
{
    /// <summary>From a new profile to level 001: the first tap, the start-fairy window, and the goal banner.</summary>
    static readonly string[] Enter001 =
    {
        "frames 2", "click TerrainRoll", "frames 150", "click GlobalMapMain/Hud/StartFairyWindow(Clone)/ContinueButton", "frames 60"
    };

    /// <summary>Level 001 entered, its goal banner gone and its tutorial skipped, so that it takes moves.</summary>
    static string[] Play(params string[] commands)
    {
        return Enter001.Concat(new[] { "frames 420", "click LevelScreen/Hud/Tutorial001_1/SkipButton", "frames 40" }).Concat(commands).ToArray();
    }

    static string Swipe(string level, int x1, int y1, int x2, int y2)
    {
        return "swipe " + level + "(Clone)/Cell_" + x1 + "_" + y1 + " " + level + "(Clone)/Cell_" + x2 + "_" + y2;
    }

    static string Swipe(int x1, int y1, int x2, int y2)
    {
        return Swipe("001", x1, y1, x2, y2);
    }

    /// <summary>The pump: top left, two columns of three at once, refilled as they were.</summary>
    static readonly string[] Pump = { Swipe(0, 2, 1, 2), "frames 80" };


    /// <summary>The pieces a tree of the level shows, by cell: their names without "(Clone)".</summary>
    static Dictionary<(int, int), string> Board(string tree, int size)
    {
        var board = new Dictionary<(int, int), string>();
        foreach (Match m in Regex.Matches(tree, @"^  (\w+)\(Clone\) \[SpriteRenderer, MatchElement\] @\(([-\d.]+), ([-\d.]+), [-\d.]+\)", RegexOptions.Multiline))
        {
            float x = float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            float y = float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
            // Cells are 0.64 apart around the centre; the board sits 0.5 below it.
            var cell = ((int)Math.Round(x / 0.64 + (size - 1) / 2.0), (int)Math.Round(-(y + 0.5) / 0.64 + (size - 1) / 2.0));
            if (m.Groups[1].Value != "Ice") board[cell] = m.Groups[1].Value;
        }
        return board;
    }

    static bool ReadyMatch(Dictionary<(int, int), string> board)
    {
        string At(int x, int y) => board.TryGetValue((x, y), out string n) ? n : null;
        foreach (var ((x, y), n) in board)
        {
            if (n == At(x + 1, y) && n == At(x + 2, y)) return true;
            if (n == At(x, y + 1) && n == At(x, y + 2)) return true;
            if (n == At(x + 1, y) && n == At(x, y + 1) && n == At(x + 1, y + 1)) return true;
        }
        return false;
    }

    /// <summary>A profile that has won 001 and 002, so that 003 (a 5x5 board with no tutorial) is open.</summary>
    static string Level003Opened()
    {
        return Start.Profile("001,3,1,0,200;002,3,1,0,100;003,2,0,0,0;004,1,0,0,0;005,0,0,0,0;006,0,0,0,0");
    }

    static string[] Trees(string output, string root)
    {
        return Regex.Split(output, "^frame \\d+$", RegexOptions.Multiline).Where(part => part.Contains(root)).ToArray();
    }

    [Fact]
    public void EnteringTheLevelFillsTheBoardWithNoReadyMatchAndShowsMovesScoreAndGoals()
    {
        string output = Start.Run(Start.NewProfile(), Enter001.Concat(new[]
        {
            "tree LevelScreen/Hud/ElmeMexe", "frames 420", "tree LevelScreen/Hud", "tree 001(Clone)"
        }).ToArray());

        Assert.Contains("MessageText [CanvasRenderer, Text] \"Break the ice and score 120 points!\"", output);
        Assert.Matches("MovesText .*\"Moves\"\\n\\s+MovesValue .*\"12\"", output);
        Assert.Contains("ScoreBar [Scrollbar] size 0.00", output);
        Assert.DoesNotMatch("(Bronze|Silver|Gold)Star", output);
        Assert.Matches("TargetItem\\(Clone\\)[^\\n]*\\n(\\s+\\S+ .*\\n){2}\\s+Count .*\"1\"", output);
        var board = Board(output, 9);
        Assert.Equal(81, board.Count);
        Assert.False(ReadyMatch(board));
    }

    [Fact]
    public void ASwapMakingALineScoresFallsRefillsAndCostsAMoveAndALifeAWrongOneCostsNothing()
    {
        string profile = Start.NewProfile();
        string output = Start.Run(profile, Play(
            Swipe(6, 5, 6, 6)).Concat(Enumerable.Repeat(new[] { "frames 10", "tree" }, 12).SelectMany(c => c)).Concat(new[] {
            "frames 60", "tree LevelScreen/Hud", "tree 001(Clone)",
            Swipe(0, 8, 1, 8), "frames 60", "tree LevelScreen/Hud/MoveTimePanel", "tree 001(Clone)",
            "press 001(Clone)/Cell_0_8", "release", "tree 001(Clone)/DashedSprite(Clone)",
            "press 001(Clone)/Cell_2_8", "release", "tree 001(Clone)/DashedSprite(Clone)" }).ToArray());

        // Three pieces in a column: 30 points; the piece above them falls and makes a row: 30 + 3 x 10.
        Assert.Contains("ScoreBonus(Clone) [MeshRenderer, TextMesh] \"30\"", output);
        Assert.Contains("ScoreBonus(Clone) [MeshRenderer, TextMesh] \"60\"", output);
        Assert.Matches("MovesValue .*\"11\"\\n\\s*ScoreBar \\[Scrollbar\\] size 0.19", output);
        string[] boards = Trees(output, "001(Clone) [MatchLevel]").Skip(12).ToArray();
        Assert.Equal(81, Board(boards[0], 9).Count);
        Assert.False(ReadyMatch(Board(boards[0], 9)));
        Assert.Equal(4, Start.Saved(profile)["LifeCount"].GetValue<int>());

        // The wrong swap goes back: same board, same moves.
        Assert.Equal(Board(boards[0], 9), Board(boards[1], 9));
        string after = output.Substring(Regex.Match(output, "^Hud ", RegexOptions.Multiline).Index);
        Assert.Equal(2, Regex.Matches(after, "MovesValue .*\"11\"").Count);
        // A press selects (the dashed frame shows), a press on a cell that is not beside it drops it.
        int selected = output.IndexOf("DashedSprite(Clone) [SpriteRenderer]", StringComparison.Ordinal);
        Assert.True(selected > 0);
        Assert.Contains("error: no active object at 001(Clone)/DashedSprite(Clone)", output.Substring(selected));
    }

    [Fact]
    public void SpecialsAreMadeByFourFiveAnLAndASquareAndGoOffAloneOrTogether()
    {
        string output = Start.Run(Start.NewProfile(), Play(
            Swipe(5, 6, 4, 6), "frames 300", "tree 001(Clone)",      // four in column 5: a vertical line piece
            Swipe(2, 2, 3, 2), "frames 300", "tree 001(Clone)",      // four in column 2: another
            Swipe(2, 1, 3, 1), "frames 300", "tree 001(Clone)",      // three with it: column 2 goes
            Swipe(3, 2, 4, 2), "frames 300", "tree 001(Clone)",      // an L: an area bomb
            Swipe(3, 0, 4, 0), "frames 300", "tree 001(Clone)",      // three with it: the area around it goes
            Swipe(0, 6, 1, 6), "frames 300", "tree 001(Clone)",      // five in column 0: a multicolour
            Swipe(8, 1, 8, 2), "frames 300", "tree 001(Clone)",      // a square: a line piece flies to the other Pear
            Swipe(6, 7, 5, 7), "frames 600", "tree 001(Clone)",      // two line pieces swapped: a row and a column go
            "tree LevelScreen/Hud/MoveTimePanel",
            Swipe(0, 8, 1, 8), "frames 60").Concat(Enumerable.Repeat(new[] { "frames 3", "tree" }, 15).SelectMany(c => c))
            .Concat(new[] { "frames 200", "tree 001(Clone)" }).ToArray());

        string[] boards = Trees(output, "001(Clone) [MatchLevel]");
        int Count(int i, string name) => Board(boards[i], 9).Values.Count(n => n == name);
        Assert.Equal(1, Count(0, "CherryVertical"));
        Assert.Equal(1, Count(1, "PlumVertical"));
        Assert.Equal(0, Count(2, "PlumVertical"));
        Assert.Equal(1, Count(3, "AppleBomb"));
        Assert.Equal(0, Count(4, "AppleBomb"));
        Assert.Equal(1, Count(5, "Multicolor"));
        Assert.Equal("Pear", Board(boards[5], 9)[(6, 7)]);
        Assert.Matches("^Pear(Horizontal|Vertical)$", Board(boards[6], 9)[(6, 7)]);
        Assert.Equal("CherryVertical", Board(boards[6], 9)[(5, 7)]);
        Assert.DoesNotContain(Board(boards[7], 9).Values, n => n.StartsWith("Pear") || n == "CherryVertical");
        Assert.Contains("MovesValue [CanvasRenderer, Text, AnimatedCounter] \"4\"", output);
        // The multicolour swapped with a Plum sends a fireball to every Plum: each goes for 50 points.
        int plums = Count(7, "Plum");
        int swapped = Regex.Match(output, "^MoveTimePanel", RegexOptions.Multiline).Index;
        int fifties = Regex.Split(output.Substring(swapped), "^frame \\d+$", RegexOptions.Multiline)
            .Max(tree => Regex.Matches(tree, "TextMesh\\] \"50\"").Count);
        Assert.True(plums > 3 && fifties == plums, plums + " plums, " + fifties + " fireballs");
        Assert.Equal(0, Board(boards.Last(), 9).Values.Count(n => n == "Multicolor"));
    }

    [Fact]
    public void PiecesScoreTheirBonusOnceBlastsReachTheirNeighboursAndOddBoardsStillPlay()
    {
        // A BlueBoy's bonus (12 here) shows once for each of the three matched.
        string profile = Start.NewProfile();
        Start.ChangeData(profile, "elements/BlueBoy.json", ("\"_scoreBonus\": 0", "\"_scoreBonus\": 12"));
        string output = Start.Run(profile, Play(Swipe(6, 5, 6, 6), "frames 20", "tree"));
        Assert.Equal(3, Regex.Matches(output, "TextMesh\\] \"12\"").Count);

        // An L of Apples with no Apple bomb to make: the Apples go all the same.
        profile = Start.NewProfile();
        Start.ChangeData(profile, "elements/AppleBomb.json", ("\"_createdForm\": \"Angle\",", ""));
        output = Start.Run(profile, Play(Swipe(5, 6, 4, 6), "frames 300", Swipe(2, 2, 3, 2), "frames 300", Swipe(2, 1, 3, 1), "frames 300",
            Swipe(3, 2, 4, 2), "frames 300", "tree 001(Clone)"));
        Assert.DoesNotContain("Exception", output);
        Assert.NotEqual("Apple", Board(Trees(output, "001(Clone) [MatchLevel]").Last(), 9)[(5, 2)]);

        // Two bombs side by side with a virus beside the second's area: the first's blast sets off the second,
        // whose blast reaches the virus (and the one it spread to).
        profile = Start.NewProfile();
        Start.ChangeData(profile, "levels/001.json", ("\"_indx\": 2, \"_indy\": 1, \"DefaultElements\": [6]", "\"_indx\": 2, \"_indy\": 1, \"DefaultElements\": [31]"),
            ("\"_indx\": 2, \"_indy\": 2, \"DefaultElements\": [1]", "\"_indx\": 2, \"_indy\": 2, \"DefaultElements\": [31]"),
            ("\"_indx\": 0, \"_indy\": 3, \"PriorityList\"", "\"_indx\": 0, \"_indy\": 3, \"DefaultElements\": [70], \"PriorityList\""));
        output = Start.Run(profile, Play("tree 001(Clone)", Swipe(1, 1, 1, 2), "frames 300", "tree 001(Clone)"));
        string[] trees = Trees(output, "001(Clone) [MatchLevel]");
        Assert.Contains("Virus(Clone)", trees[0]);
        Assert.DoesNotContain("Virus(Clone)", trees[1]);

        // Level 003 of stones but for a BlueBoy and a Carrot has no possible move: its silent shuffles swap the
        // two (25 times) and draw each on its new cell.
        profile = Level003Opened();
        Start.ChangeData(profile, "levels/003.json", ("\"_indx\": 0, \"_indy\": 0, \"PriorityList\": [2]", "\"_indx\": 0, \"_indy\": 0, \"PriorityList\":[2]"),
            ("\"_indx\": 2, \"_indy\": 0, \"PriorityList\": [3]", "\"_indx\": 2, \"_indy\": 0, \"PriorityList\":[3]"),
            ("\"PriorityList\": [1]", "\"PriorityList\": [60]"), ("\"PriorityList\": [2]", "\"PriorityList\": [60]"),
            ("\"PriorityList\": [3]", "\"PriorityList\": [60]"), ("\"PriorityList\": [4]", "\"PriorityList\": [60]"));
        output = Start.Run(profile, "frames 2", "click chapter1(Clone)/Level3", "frames 60", "tree 003(Clone)");
        Assert.Contains("BlueBoy(Clone) [SpriteRenderer, MatchElement] @(0.0, 0.8, 0.0)", output);
        Assert.Contains("Carrot(Clone) [SpriteRenderer, MatchElement] @(-1.3, 0.8, 0.0)", output);

        // Level 004's panda made one cell that hurts every monster once (3 of the boss's 6): freed, it hurts once.
        profile = Start.Profile("001,3,3,0,100;002,3,3,0,100;003,3,3,0,100;004,2,0,0,0;005,2,0,0,0;006,2,0,0,0");
        Start.ChangeData(profile, "elements/Panda.json", ("\"Height\": 2,", "\"Height\": 1, \"MultiDamage\": true,"));
        output = Start.Run(profile, "frames 2", "click chapter2(Clone)/Level4", "frames 400", Swipe("004", 0, 3, 1, 3), "frames 200", "tree MonsterLifeBar(Clone)");
        Assert.Contains("Health [MeshRenderer, TextMesh] \"50 %\"", output);
    }

    [Fact]
    public void AnIdleBoardShowsAPossibleMoveAndABoardWithNoneIsShuffled()
    {
        var hint = new List<string>(Play());
        for (int i = 0; i < 60; i++) hint.AddRange(new[] { "frames 15", "tree 001(Clone)" });
        string output = Start.Run(Start.NewProfile(), hint.ToArray());
        Assert.Matches(@"\(Clone\) \[SpriteRenderer, MatchElement\] @\(.*\) x\(1\.[2-5]", output);

        // Level 003 opened: one move leaves it with no possible move.
        string profile = Level003Opened();
        var shuffle = new List<string> { "frames 2", "click chapter1(Clone)/Level3", "frames 480", "tree 003(Clone)", Swipe("003", 1, 3, 1, 4), "frames 100", "tree 003(Clone)" };
        for (int i = 0; i < 20; i++) shuffle.AddRange(new[] { "frames 15", "tree LevelScreen/Hud/ElmeMexe" });
        shuffle.AddRange(new[] { "frames 200", "tree 003(Clone)" });
        output = Start.Run(profile, shuffle.ToArray());

        Assert.Contains("MessageText [CanvasRenderer, Text] \"No more possible moves\"", output);
        string[] boards = Trees(output, "003(Clone) [MatchLevel]");
        var before = Board(boards[1], 5);
        var after = Board(boards[2], 5);
        Assert.Equal(25, after.Count);
        Assert.Equal(before.Values.OrderBy(n => n), after.Values.OrderBy(n => n));
        Assert.NotEqual(before, after);
        Assert.False(ReadyMatch(after));
    }

    [Fact]
    public void ReachingTheGoalsWinsTheMovesLeftGoOffAndTheMapShowsTheWinAndOpensTheNextLevel()
    {
        string profile = Start.NewProfile();
        var commands = new List<string> { "frames 2", "tree chapter1(Clone)/Level1" }.Concat(Play()).ToList();
        for (int i = 0; i < 9; i++) commands.AddRange(Pump);
        commands.AddRange(new[] { Swipe(0, 6, 1, 6), "frames 300" });   // five in column 0: a multicolour
        commands.Add(Swipe(0, 8, 1, 8));                          // it takes every Plum, the one on the ice too
        // Specials made along the way go off too, and what falls in may match again: up to two minutes.
        for (int i = 0; i < 240; i++) commands.AddRange(new[] { "frames 30", "tree LevelScreen/Hud/Compliments", "tree LevelScreen/Hud/MoveTimePanel" });
        // Continue opens the level's chest with its skill; its reward closed, the next level starts.
        commands.AddRange(new[] { "tree GlobalMapMain/Hud/WinPanel(Clone)", "click GlobalMapMain/Hud/WinPanel(Clone)/ContinueButton", "frames 200",
            "tree GlobalMapMain/Hud/RewardsPopUp(Clone)", "click GlobalMapMain/Hud/RewardsPopUp(Clone)/CloseButton", "frames 200", "tree 002(Clone)" });
        string output = Start.Run(profile, commands.ToArray());

        Assert.Matches("Level1 .*\\n(.*\\n)+?\\s+Chest\\(Clone\\) \\[BoxCollider, Chest\\]", output);
        Assert.Matches("\"(Juicy!|Bingo!|Unmerciful!|Way)\"", output);
        // A compliment shown goes again once its words have moved.
        Assert.Matches("Compliments \\[Compliments\\]\\n  \\w+ \\[ComplimentAnimation\\](.|\\n)*?Compliments \\[Compliments\\]\\nMoveTimePanel", output);
        // One move was left: it turned into a special and went off.
        Assert.Matches("MovesValue .*\"1\"(.|\\n)*MovesValue .*\"0\"", output);
        Match win = Regex.Match(output, "WinPanel\\(Clone\\).*\\n.*LevelNumber .*\"Level 001\"\\n.*ScoreText .*\"(\\d+)\"\\n\\s+Stars\\n\\s+Star1 .*\\n\\s+Star2 .*\\n\\s+ContinueButton");
        Assert.True(win.Success, output);
        int score = int.Parse(win.Groups[1].Value);
        Assert.True(score >= 300);

        JsonObject prefs = Start.Saved(profile);
        Assert.Contains("001,4,2,0," + score, prefs["LevelsStatistics"].GetValue<string>());
        Assert.Contains("002(Clone) [MatchLevel]", output);
        Assert.Contains("002,2,", prefs["LevelsStatistics"].GetValue<string>());   // opened before it started
        Assert.Equal(5, prefs["LifeCount"].GetValue<int>());
        Assert.Contains("Description [CanvasRenderer, Text] \"You found a Magic Wand! Tap any piece with it to break it.\"", output);
        Assert.Equal("0", prefs["skill_blockedPowerUpMagicWand"].ToString());

        // Quit while the chest's reward shows, 001 is saved WallPassed and 002 still locked: a restart opens 002.
        output = Start.Run(Start.Profile("002,1,0,0,0;001,4,2,0,300;003,1,0,0,0;004,1,0,0,0;005,1,0,0,0;006,0,0,0,0"),
            "frames 2", "click chapter1(Clone)/Level2", "frames 30", "tree 002(Clone)");
        Assert.Contains("002(Clone) [MatchLevel]", output);
    }

    [Fact]
    public void OutOfMovesOffersMovesForGemsThenLosesAndQuittingFromTheOptionsLeaves()
    {
        string profile = Start.NewProfile();
        var commands = new List<string>(Play());
        for (int i = 0; i < 12; i++) commands.AddRange(Pump);
        commands.AddRange(new[] { "frames 120", "tree LevelScreen/Hud/BuyMovesPopUp(Clone)",
            "click LevelScreen/Hud/BuyMovesPopUp(Clone)/BuyButton", "frames 60", "tree LevelScreen/Hud/MoveTimePanel" });
        for (int i = 0; i < 5; i++) commands.AddRange(Pump);
        commands.AddRange(new[] { "frames 120", "click LevelScreen/Hud/BuyMovesPopUp(Clone)/CloseButton", "frames 300", "tree GlobalMapMain/Hud" });
        string output = Start.Run(profile, commands.ToArray());

        Assert.Matches("BuyMovesPopUp\\(Clone\\).*\\n.*Message .*\"You are close to winning! Take more moves\\?\"\\n.*MovesText .*\"\\+5\"\\n.*BuyButton.*\\n.*PriceText .*\"9\"", output);
        Assert.Contains("MovesValue [CanvasRenderer, Text, AnimatedCounter] \"5\"", output);
        Assert.Matches("CurencyCounterButton\\(Clone\\).*\\n\\s+Count .*\"1\"", output);
        Assert.Matches("LosePanel\\(Clone\\).*\\n.*Title .*\"Out of moves!\"\\n.*Description .*\\n.*Tasks .*\"A monster is still alive!\\n1 left to break.\"", output);
        Assert.Equal(4, Start.Saved(profile)["LifeCount"].GetValue<int>());
        Assert.Contains("001,2,0,0,0", Start.Saved(profile)["LevelsStatistics"].GetValue<string>());

        // Level 001's tutorial keeps the options shut, so they are tried on level 003, which has none, after a move.
        output = Start.Run(Level003Opened(), "frames 2", "click chapter1(Clone)/Level3", "frames 480", Swipe("003", 1, 3, 1, 4), "frames 500",
            "click LevelScreen/Hud/OptionsButton", "frames 40", "click LevelScreen/Hud/OptionSetPanel/ExitButton", "frames 40",
            "tree LevelScreen/Hud/NotificationPopUp(Clone)", "click LevelScreen/Hud/NotificationPopUp(Clone)/ApproveButton", "frames 60", "tree");
        Assert.Contains("Message [CanvasRenderer, Text] \"Are you sure you want to leave the level?\"", output);
        Assert.DoesNotContain("LevelScreen", output.Substring(output.LastIndexOf("ApproveButton", StringComparison.Ordinal)));
        Assert.Matches("LifeCounterButton\\(Clone\\).*\\n\\s+Count .*\"4\"", output);
    }

    [Fact]
    public void ALevelWithNoStoryMessagesInItsChapterDataStillEndsInALossOrAWin()
    {
        string profile = Start.Profile("001,3,3,0,100;002,2,0,0,0;003,1,0,0,0;004,1,0,0,0;005,0,0,0,0;006,0,0,0,0");
        Start.ChangeData(profile, "StoryLine.json", ("\"Fairy\": \"Apple\",", "\"Fairy\": \"Apple\", \"StoryElmemex\": null,"));
        string[] enter = { "frames 2", "click chapter1(Clone)/Level2", "frames 460", "click LevelScreen/Hud/Tutorial002_1/SkipButton", "frames 40" };
        // Level 002's one move spent on a line that leaves its monster: out of moves, no more bought.
        string output = Start.Run(profile, enter.Concat(new[] { Swipe("002", 0, 2, 1, 2), "frames 400",
            "click LevelScreen/Hud/BuyMovesPopUp(Clone)/CloseButton", "frames 400", "tree GlobalMapMain/Hud" }).ToArray());
        Assert.Contains("LosePanel(Clone)", output);
        output = Start.Run(profile, enter.Concat(new[] { Swipe("002", 1, 5, 2, 5), "frames 400",
            "click LevelScreen/Hud/RewardsPopUp(Clone)/CloseButton", "frames 200", "tree GlobalMapMain/Hud" }).ToArray());
        Assert.Contains("WinPanel(Clone)", output);
    }
}
