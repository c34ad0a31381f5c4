/*
 * Plays level 001 from a new profile, presses B three times and dumps the moves panel after each
 * wait, to check that the bot plays moves when it is on and stops when it is off.
 */
using System.Text.RegularExpressions;
using Xunit;

public class BotTests
{
    [Fact]
    public void KeyBTurnsTheBotOnToPlayMovesOneAtATimeAndOffAgain()
    {
        string output = Start.Run(Start.NewProfile(), "frames 2", "click TerrainRoll", "frames 150",
            "click GlobalMapMain/Hud/StartFairyWindow(Clone)/ContinueButton", "frames 480",
            "click LevelScreen/Hud/Tutorial001_1/SkipButton", "frames 40",
            "key B", "frames 100", "tree LevelScreen/Hud/MoveTimePanel",
            "key B", "frames 600", "tree LevelScreen/Hud/MoveTimePanel",
            "key B", "frames 200", "tree LevelScreen/Hud/MoveTimePanel");

        // Takes the quoted moves count from each of the three dumps, in output order.
        MatchCollection moves = Regex.Matches(output, "MovesValue .* \"(\\d+)\"");
        Assert.Equal(new[] { "11", "11", "10" }, new[] { moves[0].Groups[1].Value, moves[1].Groups[1].Value, moves[2].Groups[1].Value });
    }
}
