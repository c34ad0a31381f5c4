using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Skills, boosters and power-ups, played from the map on a profile on which level 001 is won
/// (cells Cell_x_y of its 9x9 board, x from the left and y from the top, are drawn 0.64 apart
/// around (0, -0.5)).
/// </summary>
public class SkillTests
{
    const string Down = "LevelScreen/Hud/DownSkillPanel";

    /// <summary>A profile with level 001 won and the given skills unlocked, plus other saved values.</summary>
    static string Profile(string[] skills, params (string key, JsonNode value)[] values)
    {
        return Start.Profile("001,3,1,0,200;002,2,0,0,0;003,1,0,0,0;004,1,0,0,0;005,0,0,0,0;006,0,0,0,0",
            skills.Select(skill => ("skill_blocked" + skill, (JsonNode)0)).Concat(values).ToArray());
    }

    static string Saved(string profile, string key)
    {
        return Start.Saved(profile)[key]?.ToString();
    }

    /// <summary>Level 001 entered from the map, its goal banner gone.</summary>
    static readonly string[] Level1 = { "frames 2", "click chapter1(Clone)/Level1", "frames 480" };

    static string[] InLevel(params string[] commands)
    {
        return Level1.Concat(commands).Concat(new[] { "quit" }).ToArray();
    }

    [Fact]
    public void TheBoosterPanelShowsEachPowerUpWithItsCountAndEachOneUsedIsSpentAndSaved()
    {
        // All four power-ups: a button each with its count; the magic wand breaks the tapped cell.
        string profile = Profile(new[] { "PowerUpMagicWand", "PowerUpBomb", "PowerUpPineaple", "PowerUpSwap" });
        string output = Start.Run(profile, InLevel("tree " + Down, "click " + Down + "/SkillButton(Clone)", "frames 2",
            "click 001(Clone)/Cell_4_4", "frames 100", "tree " + Down));
        string[] panels = Regex.Split(output, "^DownSkillPanel ", RegexOptions.Multiline);
        Assert.Equal(4, Regex.Matches(panels[1], "ItemCount .*\"3\"").Count);
        Assert.Contains("FindSourcePath Cell_4_4 ", output);
        Assert.Contains("\"2\"", panels[2].Split('\n').First(l => l.Contains("ItemCount")));
        Assert.Equal("2", Saved(profile, "skill_count_freePowerUpMagicWand"));

        // The bomb turns the tapped carrot into a carrot bomb.
        profile = Profile(new[] { "PowerUpBomb" });
        output = Start.Run(profile, InLevel("click " + Down + "/SkillButton(Clone)", "frames 2", "click 001(Clone)/Cell_4_4", "frames 2", "tree 001(Clone)"));
        Assert.Contains("CarrotBomb(Clone) [SpriteRenderer, MatchElement] @(0.0, -0.5, 0.0)", output);
        Assert.Equal("2", Saved(profile, "skill_count_freePowerUpBomb"));

        // Set to convert two neighbours too, with the apple bomb alone listed: on the carrot, whose own bomb
        // isn't listed, its left and upper neighbours become apple bombs and that spends a charge and ends
        // the skill, so a second tap converts nothing.
        profile = Profile(new[] { "PowerUpBomb" });
        Start.ChangeData(profile, "skills/PowerUpBomb.json", ("\"PowerBusterMList\": [31, 32, 33, 34, 35, 36]", "\"CountMToBoard\": 2, \"PowerBusterMList\": [31]"));
        output = Start.Run(profile, InLevel("click " + Down + "/SkillButton(Clone)", "frames 2", "click 001(Clone)/Cell_4_4", "frames 30",
            "click 001(Clone)/Cell_6_6", "frames 30", "tree 001(Clone)"));
        Assert.Equal(2, Regex.Matches(output, "AppleBomb\\(Clone\\)").Count);
        Assert.Equal("2", Saved(profile, "skill_count_freePowerUpBomb"));

        // The pineapple turns it into a multicolour that goes off at once: its cell is refilled.
        profile = Profile(new[] { "PowerUpPineaple" });
        output = Start.Run(profile, InLevel("click " + Down + "/SkillButton(Clone)", "frames 2", "click 001(Clone)/Cell_4_4", "frames 1", "tree 001(Clone)", "frames 100"));
        Assert.Contains("Multicolor(Clone) [SpriteRenderer, MatchElement] @(0.0, -0.5, 0.0)", output);
        Assert.Contains("FindSourcePath Cell_4_4 ", output);
        Assert.Equal("2", Saved(profile, "skill_count_freePowerUpPineaple"));

        // The swap: two taps a diagonal apart swap the carrot and the apple.
        profile = Profile(new[] { "PowerUpSwap" });
        output = Start.Run(profile, InLevel("click " + Down + "/SkillButton(Clone)", "frames 2", "click 001(Clone)/Cell_4_5", "frames 15",
            "click 001(Clone)/Cell_5_6", "frames 60", "tree 001(Clone)"));
        Assert.Contains("Apple(Clone) [SpriteRenderer, MatchElement] @(0.0, -1.1, 0.0)", output);
        Assert.Contains("Carrot(Clone) [SpriteRenderer, MatchElement] @(0.6, -1.8, 0.0)", output);
        Assert.Equal("2", Saved(profile, "skill_count_freePowerUpSwap"));

        // +5 moves and the bomb (the second booster), chosen in the start window (shown once a fairy is
        // free): 12 moves become 17, a bomb piece is on the board, and the boosters show in the target panel.
        profile = Profile(new string[0], ("fairy_blockedApple", 0));
        output = Start.Run(profile, "frames 2", "click chapter1(Clone)/Level1", "frames 60",
            "click GlobalMapMain/Hud/LevelStartWindow(Clone)/Boosters/SkillButton(Clone)", "frames 2",
            "click GlobalMapMain/Hud/LevelStartWindow(Clone)/Boosters/SkillButton(Clone)#2", "frames 2",
            "click GlobalMapMain/Hud/LevelStartWindow(Clone)/PlayButton", "frames 480", "tree LevelScreen/Hud/MoveTimePanel", "tree LevelScreen/Hud/Targets", "tree 001(Clone)", "quit");
        Assert.Contains("MovesValue [CanvasRenderer, Text, AnimatedCounter] \"17\"", output);
        Assert.Equal(2, Regex.Matches(output, "BusterItem\\(Clone\\) \\[CanvasRenderer, Image, Button, BusterItem\\]").Count);
        Assert.Matches("\\n  \\w+Bomb\\(Clone\\) \\[SpriteRenderer, MatchElement\\]", output);
        Assert.Equal("2", Saved(profile, "skill_count_freeBooster5Moves"));
        Assert.Equal("2", Saved(profile, "skill_count_freeBoosterBomb"));
    }

    [Fact]
    public void ASkillWithNoCountLeftOpensTheShopWhoseRowsSellCountsForGemsButNotWithTooFewGems()
    {
        string shop = "LevelScreen/Hud/SkillBuyPanelPopUp(Clone)";
        string[] buy = InLevel("click " + Down + "/SkillButton(Clone)", "frames 30", "tree " + shop,
            "click " + shop + "/Items/Item(Clone)/BuyButton", "frames 30", "tree " + Down, "tree LevelScreen/Hud");

        // 10 gems: the first row, 3 bombs for 5 gems, is bought.
        string profile = Profile(new[] { "PowerUpBomb" }, ("skill_count_freePowerUpBomb", 0));
        string output = Start.Run(profile, buy);
        Assert.Matches("SkillName .*\"Bomb\"\n  Items\n    Item\\(Clone\\) \\[BuySkillItem\\]\n      CountItemText .*\"3\"\n.*\n        PriceText .*\"5\"", output);
        Assert.Equal(2, Regex.Matches(output, "Item\\(Clone\\) \\[BuySkillItem\\]").Count);
        Assert.Contains("ItemCount [CanvasRenderer, Text] \"3\"", output);
        Assert.Equal("5", Saved(profile, "FreeCurrencyCount"));
        Assert.Equal("3", Saved(profile, "skill_count_purchasedPowerUpBomb"));

        // The magic wand (one level in its data) with 4 gems: its shop opens, nothing is bought, and the bank opens.
        profile = Profile(new[] { "PowerUpMagicWand" }, ("skill_count_freePowerUpMagicWand", 0), ("FreeCurrencyCount", 4));
        output = Start.Run(profile, buy);
        Assert.Contains("SkillName [CanvasRenderer, Text] \"Magic Wand\"", output);
        Assert.Contains("CurrencyBuyPanelPopUp(Clone)", output);
        Assert.Equal("4", Saved(profile, "FreeCurrencyCount"));
        Assert.Equal("0", Saved(profile, "skill_count_purchasedPowerUpMagicWand"));
    }

    [Fact]
    public void SkillDataLackingAPartStillShowsItsButtonsAndPages()
    {
        // A prefab in the skills folder that is no skill: the game starts and level 001 shows the bomb.
        string profile = Profile(new[] { "PowerUpBomb" });
        Start.ChangeData(profile, "skills/PowerUpBomb.json");
        File.WriteAllText(Path.Combine(profile, "Resources", "skills", "Note.json"), "{\"name\": \"Note\", \"components\": {\"UnityEngine.RectTransform\": {}}}");
        string output = Start.Run(profile, InLevel("tree " + Down));
        Assert.Contains("ItemCount [CanvasRenderer, Text] \"3\"", output);

        // The bomb below level 0 (a level of -1 is saved as none) shows locked, and the level plays on: a swap is counted.
        profile = Profile(new[] { "PowerUpBomb" }, ("skill_levelPowerUpBomb", -1));
        Start.ChangeData(profile, "skills/PowerUpBomb.json", ("\"Level\": 1,", "\"Level\": -1,"));
        output = Start.Run(profile, InLevel("tree " + Down, "swipe 001(Clone)/Cell_3_4 001(Clone)/Cell_3_5", "frames 200", "tree LevelScreen/Hud/MoveTimePanel"));
        Assert.Matches("SkillButton\\(Clone\\) (.*\\n)+?\\s+Locker\\n", output);
        Assert.Contains("MovesValue [CanvasRenderer, Text, AnimatedCounter] \"11\"", output);
        Assert.DoesNotContain("Exception", output);

        // A fairy page with no name text: the fairies' pages still open.
        profile = Profile(new string[0], ("fairy_blockedApple", 0));
        Start.ChangeData(profile, "gui/character/FairyPage.json", ("\"CharacterName\": \"Name\"", "\"CharacterName\": null"));
        output = Start.Run(profile, "frames 2", "click GlobalMapMain/Hud/FaryButton", "frames 60",
            "click GlobalMapMain/Hud/FairysScreen(Clone)/Fairies/Fairy(Clone)/CharacterButton", "frames 60", "tree GlobalMapMain/Hud/FairysOptionScreen(Clone)/Scroll", "quit");
        Assert.Equal(6, Regex.Matches(output, "FairyPage\\(Clone\\) \\[SkillPanel\\]").Count);
    }

    [Fact]
    public void AChargedProtectorBlocksTheBossSpittingAStoneOnItsElements()
    {
        // Level 004 (see MonsterTests): three blue pieces hit the boss, which spits a stone at (0, 5).
        // The ice protector charges from those three blue pieces and stops the stone.
        string profile = Profile(new[] { "SkillIceProtector" },
            ("LevelsStatistics", "001,3,3,0,100;002,3,3,0,100;003,3,3,0,100;004,2,0,0,0;005,2,0,0,0;006,2,0,0,0"));
        string output = Start.Run(profile, "frames 2", "click chapter2(Clone)/Level4", "frames 400",
            "swipe 004(Clone)/Cell_4_0 004(Clone)/Cell_4_1", "frames 400", "tree 004(Clone)", "tree " + Down, "quit");
        // The protector is told of both of the boss's attacks: its time rule's plum destroyed at 1 s (not an
        // element it guards) and the stone.
        Assert.Equal(2, Regex.Matches(output, "\\[Passive skill SkillIceCreamProtector\\] SkillIceProtector").Count);
        Assert.DoesNotContain("Stone(Clone)", output);
        Assert.Matches("SkilPowerPassiveParticle \\[ParticleSystem\\](.*\\n)+?\\s+skillPassiveAttack\\(Clone\\)", output);
    }
}
