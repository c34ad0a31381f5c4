/*
 * Each test builds a profile with Start.Profile, from a level-statistics string of
 * semicolon-separated records plus chosen preference keys. It then runs scripted commands through
 * Start.Run or InProcess and matches the printed trees and logs. Counter and Pref pull single
 * values out of the output and the saved preferences. InProcess is used where a test must flip the
 * store and server switches or call the UI manager between commands. Times are saved as
 * DateTime.ToBinary strings relative to now, so the timer patterns accept any seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The map's meta game, played through the start: lives, gems and the store, fairies, options and
/// the rewards on the map.
/// </summary>
public class MetaTests
{
    /// <summary>
    /// Path prefix of the map's HUD, joined to every popup and button name below.
    /// </summary>
    const string Hud = "GlobalMapMain/Hud/";

    /// <summary>
    /// Takes the first Count text printed under the button's clone; if the button is not in the
    /// output, the group is unmatched and the result is an empty string.
    /// </summary>
    static string Counter(string output, string button)
    {
        return Regex.Match(output, button + "\\(Clone\\).*\\n\\s+Count .*\"(.*)\"").Groups[1].Value;
    }

    [Fact]
    public void LivesShowTheirCountAndTimeOpenTheRightWindowAndComeBackEveryHalfHour()
    {
        // Only level 001 is open (state 2), so clicking Level1 would start a level if lives
        // allowed it.
        const string Levels = "001,2,0,0,0;002,1,0,0,0";
        // Two lives with the timer 45 minutes past: lives fall due 45 and 15 minutes ago, giving
        // 4. The next is due in 15 minutes, hence "14:xx".
        string profile = Start.Profile(Levels, ("LifeCount", 2), ("TimeToAwardLife", DateTime.Now.AddMinutes(-45).ToBinary().ToString()));
        string output = Start.Run(profile, "frames 2", "tree " + Hud + "LifeCounterButton(Clone)",
            "click " + Hud + "LifeCounterButton(Clone)", "frames 60", "tree " + Hud + "NotificationPopUp(Clone)");
        Assert.Matches("Count .*\"4\"\\n.*Time .*\"14:[0-5]\\d\"", output);
        Assert.Matches("Message .*\"Need more lives\\?\"\\n.*ApproveButton.*\\n.*\"Bank\"", output);

        // No lives and the next one due in 20 minutes. Clicking Level1 opens the no-lives panel
        // instead of the level, and the counter click opens it again, so two panels show "19:xx"
        // and LevelScreen never appears.
        profile = Start.Profile(Levels, ("LifeCount", 0), ("TimeToAwardLife", DateTime.Now.AddMinutes(20).ToBinary().ToString()));
        output = Start.Run(profile, "frames 2", "click chapter1(Clone)/Level1", "frames 60", "tree " + Hud + "NoMoreLifePanel(Clone)",
            "click " + Hud + "NoMoreLifePanel(Clone)/CloseButton", "frames 60",
            "click " + Hud + "LifeCounterButton(Clone)", "frames 60", "tree " + Hud + "NoMoreLifePanel(Clone)", "tree LevelScreen");
        Assert.Equal(2, Regex.Matches(output, "NoMoreLifePanel\\(Clone\\) .*OnMoreLifs.*\\n.*\\n\\s+Time .*\"19:[0-5]\\d\"").Count);
        Assert.Contains("error: no active object at LevelScreen", output);

        // An unlimited period two hours long shows 5 lives and the remaining "1:59:xx", and the
        // counter click reports full lives.
        profile = Start.Profile(Levels, ("LifeCount", 1), ("UndyendTime", DateTime.Now.AddHours(2).ToBinary().ToString()));
        output = Start.Run(profile, "frames 2", "tree " + Hud + "LifeCounterButton(Clone)",
            "click " + Hud + "LifeCounterButton(Clone)", "frames 60", "tree " + Hud + "NotificationPopUpNew(Clone)");
        Assert.Matches("Count .*\"5\"\\n.*Time .*\"1:59:[0-5]\\d\"", output);
        Assert.Contains("Your lives are full!", output);

        // Three lives with the timer 75 minutes past: three lives are due (75, 45, 15 minutes
        // ago), but the count stops at 5 and the time reads "Full".
        profile = Start.Profile(Levels, ("LifeCount", 3), ("TimeToAwardLife", DateTime.Now.AddMinutes(-75).ToBinary().ToString()));
        output = Start.Run(profile, "frames 2", "tree " + Hud + "LifeCounterButton(Clone)",
            "click " + Hud + "LifeCounterButton(Clone)", "frames 60", "tree " + Hud + "NotificationPopUpNew(Clone)");
        Assert.Matches("Count .*\"5\"\\n.*Time .*\"Full\"", output);
        Assert.Contains("Your lives are full!", output);
    }

    /// <summary>
    /// Runs the start in this process (Program.Start and Program.Command), so that a test can make its
    /// own calls between commands: the stand-ins' switches, or a level's win.
    /// </summary>
    static string InProcess(string profile, Action<Func<string, string>> play)
    {
        // Both variables are read first so the finally block can put them back for later tests.
        string prefs = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH"), resources = Environment.GetEnvironmentVariable("RESOURCES_PATH");
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(profile, "PlayerPrefs.json"));
        // The resources come from the repository's Unity asset folder, and the preferences from
        // the profile passed in.
        Environment.SetEnvironmentVariable("RESOURCES_PATH", Path.Combine(Start.Repository(), "src", "Assets", "Resources"));
        UnityEngine.Runtime.Reset();
        var log = new StringWriter();
        Program.Start(log);
        try
        {
            // Every command's reply is both added to the log and handed back to the test.
            play(line => { string said = Program.Command(line); log.Write(said); return said; });
        }
        finally
        {
            // Quitting and clearing the switches runs even if play throws. A later start then sees
            // the store decline and the server refuse again, the state the bank test's first run
            // relies on.
            Program.Command("quit");
            UnityPurchasing.PurchasesPay = false;
            Integration.Instance.Client.PurchasesApproved = false;
            Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefs);
            Environment.SetEnvironmentVariable("RESOURCES_PATH", resources);
        }
        return log.ToString();
    }

    [Fact]
    public void TheBankListsTheCatalogueAndAPackIsPaidOnlyWhenTheStoreTakesItAndTheServerApprovesIt()
    {
        string profile = Start.NewProfile();
        string bank = Hud + "CurrencyBuyPanelPopUp(Clone)";
        // With the default switches, buying the first pack must fail with PaymentDeclined and
        // leave 10 gems.
        string output = Start.Run(profile, "frames 2", "click " + Hud + "CurencyCounterButton(Clone)", "frames 60", "tree " + bank,
            "click " + bank + "/Items/Item(Clone)", "frames 120", "tree " + Hud + "ErrorPopUp(Clone)", "tree " + Hud + "CurencyCounterButton(Clone)");
        // The first two catalogue items, with gem values 50 and 150 and costs 199 and 499, are
        // listed in that order.
        Assert.Matches("Value .*\"50\"\\n.*Cost .*\"199\"\\n.*\\n.*Value .*\"150\"\\n.*Cost .*\"499\"", output);
        Assert.Contains("PaymentDeclined", output);
        Assert.Matches("Title .*\"Purchase failed\"\\n.*\"The store did not take the payment.\"", output);
        Assert.Equal("10", Counter(output, "CurencyCounterButton"));
        // A declined payment leaves no stashed product in the saved preferences.
        Assert.DoesNotContain("ProductStash.", File.ReadAllText(Path.Combine(profile, "PlayerPrefs.json")));

        output = InProcess(profile, command =>
        {
            command("frames 2");
            // Both switches are set only after the first frames, so the map is already up when the
            // store starts paying.
            UnityPurchasing.PurchasesPay = true;
            Integration.Instance.Client.PurchasesApproved = true;
            command("click " + Hud + "CurencyCounterButton(Clone)"); command("frames 60");
            command("click " + bank + "/Items/Item(Clone)"); command("frames 120");
            command("tree " + Hud + "RewardsPopUp(Clone)");
            command("click " + Hud + "RewardsPopUp(Clone)/CloseButton"); command("frames 120");
            command("tree " + Hud + "CurencyCounterButton(Clone)");
            // Approval is withdrawn while the store still pays, so the second purchase is taken by
            // the store but refused by the server.
            Integration.Instance.Client.PurchasesApproved = false;
            command("click " + bank + "/Items/Item(Clone)"); command("frames 120");
            command("tree " + Hud + "ErrorPopUp(Clone)"); command("frames 60");
            command("tree " + Hud + "CurencyCounterButton(Clone)");
        });
        Assert.Contains("Purchase Successfull for item gems_50", output);
        Assert.Contains("Server approved!", output);
        Assert.Matches("Description .*\"You get 50 gems!\"", output);
        Assert.Contains("Server does not allow!", output);
        Assert.Matches("Description .*\"The purchase was not confirmed.\"", output);
        // The two counter trees read 60 both times: 10 plus the approved 50, and the refused pack
        // adds nothing.
        Assert.Equal(new[] { "60", "60" }, Regex.Matches(output, "CurencyCounterButton\\(Clone\\).*\\n\\s+Count .*\"(.*)\"").Select(m => m.Groups[1].Value));
        // Neither the approved nor the refused purchase leaves a stashed product behind.
        Assert.DoesNotContain("ProductStash.", File.ReadAllText(Path.Combine(profile, "PlayerPrefs.json")));
    }

    [Fact]
    public void TheVideoOfferPlaysAVideoThenTheThimblerigShowsItsPrizesShufflesItsChestsAndThePickedChestGivesItsPrize()
    {
        // Level 001 played, so the map shows the video offer; an unlimited-lives period ended 2 hours ago.
        string profile = Start.Profile("001,3,3,0,100;002,2,0,0,0;003,1,0,0,0;004,1,0,0,0;005,0,0,0,0;006,0,0,0,0",
            ("LifeCount", 3), ("UndyendTime", DateTime.Now.AddHours(-2).ToBinary().ToString()));
        string game = Hud + "Thimblerig(Clone)";
        // Eight snapshots of the chests, 15 frames apart, record their positions during the
        // shuffle.
        var shuffle = Enumerable.Range(0, 8).SelectMany(i => new[] { "frames 15", "tree " + game + "/ThimblerigChest" });
        // The prizes go to the chests in the order of their Drop, so the second chest holds UnlimitedLife.
        string output = Start.Run(profile, new[] { "frames 2", "click " + Hud + "ADButton", "frames 60",
            "click " + Hud + "ViewingVideoOffers(Clone)/WatchButton", "frames 60", "tree RewardedVideo", "frames 165", "tree " + game }
            .Concat(shuffle).Concat(new[] { "frames 60", "click " + game + "/ThimblerigChest#2", "frames 150", "tree " + game,
            "tree " + Hud + "LifeCounterButton(Clone)", "frames 300", "tree GlobalMapMain/Hud" }).ToArray());
        Assert.Contains("RewardedVideo [RewardedVideo]", output);
        // Before the shuffle the prize list reads ExtraLife, UnlimitedLife, MagicWand, followed by
        // the three chests.
        Assert.Matches("ExtraLife .*\\n\\s+UnlimitedLife .*\\n\\s+MagicWand .*\\n(.*\\n)?(\\s+ThimblerigChest .*\\n){3}", output);
        var chestsAt = Regex.Matches(output, "\\n\\s*ThimblerigChest \\[.*\\] @(\\(.*?\\))").Select(m => m.Groups[1].Value).ToList();
        // Three chests that never moved would give at most three distinct positions, so more than
        // three means they were shuffled.
        Assert.True(chestsAt.Distinct().Count() > 3);
        Assert.Contains("Description [CanvasRenderer, Text] \"You win!\"", output);
        // The prize's hour starts now, not at the end of the old period.
        Assert.Matches("LifeCounterButton\\(Clone\\).*\\n\\s+Count .*\"5\"\\n\\s+Time .*\"59:[0-5]\\d\"", output);
        // Only the last HUD tree, after the prize, is searched: the used offer's button is gone
        // there.
        Assert.DoesNotContain("ADButton", output.Substring(output.LastIndexOf("\nHud [", StringComparison.Ordinal)));
        // The offer stays used after a restart.
        Assert.DoesNotContain("ADButton", Start.Run(profile, "frames 2", "tree GlobalMapMain/Hud"));

        // At full lives no life is dealt: the next prize takes its chest.
        output = Start.Run(Start.Profile("001,3,3,0,100;002,2,0,0,0", ("LifeCount", 5)), "frames 2", "click " + Hud + "ADButton", "frames 60",
            "click " + Hud + "ViewingVideoOffers(Clone)/WatchButton", "frames 240", "tree " + game);
        // With 5 lives the list starts at UnlimitedLife and Multicolor takes the third place.
        Assert.Matches("UnlimitedLife .*\\n\\s+MagicWand .*\\n\\s+Multicolor .*\\n(\\s+ThimblerigChest .*\\n){3}", output);
        Assert.DoesNotContain("ExtraLife", output);
    }

    [Fact]
    public void TheFirstTapOpensTheStartFairyWindowWhichStartsLevel001()
    {
        // A tap on the terrain of a new profile opens the start window after its delay, and
        // Continue opens level 001.
        string output = Start.Run(Start.NewProfile(), "frames 2", "click TerrainRoll", "frames 150", "tree " + Hud + "StartFairyWindow(Clone)",
            "click " + Hud + "StartFairyWindow(Clone)/ContinueButton", "frames 5", "tree LevelScreen");
        Assert.Contains("Message [CanvasRenderer, Text] \"Help the fairies: match three pieces of a kind!\"", output);
        Assert.Matches("\\nLevelScreen \\[LevelScreen\\]", output);
    }

    [Fact]
    public void TheOptionsSwitchAndSaveTheVolumesOpenHelpAndSupportAndFacebookSignsInAndOut()
    {
        string profile = Start.NewProfile();
        string panel = Hud + "OptionSetPanel/";
        string output = Start.Run(profile, "frames 2", "click " + Hud + "OptionButton", "frames 60", "tree " + Hud + "OptionSetPanel",
            "click " + panel + "MusicButton", "click " + panel + "SoundButton",
            "click " + panel + "HelpButton", "frames 60", "tree " + Hud + "InfoPanelWin(Clone)",
            "click " + Hud + "InfoPanelWin(Clone)/CloseButton", "frames 60",
            "key Escape", "frames 60", "tree " + Hud + "NotificationPopUpNew(Clone)", "click " + Hud + "OptionButton", "frames 60",
            "click " + panel + "SupportButton", "frames 60", "tree " + Hud + "NotificationPopUp(Clone)",
            "click " + Hud + "NotificationPopUp(Clone)/ApproveButton", "frames 60",
            "click chapter1(Clone)/Level1", "frames 150", "tree " + Hud + "StartFairyWindow(Clone)",
            "click " + panel + "FBButton", "frames 60", "tree GlobalMapMain/Hud",
            "click " + Hud + "OptionButton", "frames 60", "click " + panel + "FBButton", "frames 60");
        // The options panel lists its five buttons in this order.
        Assert.Matches("OptionSetPanel \\[OptionSetPanel\\]\\n\\s+MusicButton .*\\n\\s+SoundButton .*\\n\\s+HelpButton .*\\n\\s+FBButton .*\\n\\s+SupportButton", output);
        Assert.Contains("Page1 [CanvasRenderer, Text] \"Swap two neighbouring pieces", output);
        // Once Help or Support is closed, the options still hold the lock: Escape closes them
        // instead of asking to quit, and a level point is not opened under them.
        Assert.Contains("error: no active object at " + Hud + "NotificationPopUpNew(Clone)", output);
        Assert.Contains("error: no active object at " + Hud + "StartFairyWindow(Clone)", output);
        // The support popup offers an e-mail and an F.A.Q. choice, and approving the e-mail choice
        // opens a mailto link.
        Assert.Matches("Message .*\"Need help\\? Write to us.*\"\\n.*\\n.*\"E-mail\"\\n.*\\n.*\"F.A.Q.\"", output);
        Assert.Contains("OpenURL mailto:support@example.com?subject=Support", output);
        // Only the HUD tree printed after the sign-in click is checked: the mail button replaces
        // the sign-in button.
        string hud = output.Substring(output.LastIndexOf("\nHud [", StringComparison.Ordinal));
        Assert.Contains("MailButton", hud);
        Assert.DoesNotContain("FBbButton", hud);

        JsonObject prefs = Start.Saved(profile);
        // The music and sound clicks in the first run both turned their volumes to 0, and these
        // values were saved.
        Assert.Equal(0, prefs["MusicVolume"].GetValue<double>());
        Assert.Equal(0, prefs["SFXVolume"].GetValue<double>());
        // The Menu key opens the options and closes them again. In between, one music click turns
        // music back on, and the sign-in button is clicked a second time in the first run, which
        // signs out.
        output = Start.Run(profile, "frames 2", "key Menu", "frames 60", "click " + panel + "MusicButton", "key Menu", "frames 60", "tree " + Hud + "FBbButton");
        // Signed out: the map shows its Facebook button again.
        Assert.Contains("FBbButton [", output);
        prefs = Start.Saved(profile);
        // Music comes back at 0.5 while sound stays at 0, so each button saves only its own
        // volume.
        Assert.Equal(0.5, prefs["MusicVolume"].GetValue<double>(), 3);
        Assert.Equal(0, prefs["SFXVolume"].GetValue<double>());
    }

    /// <summary>
    /// Returns a saved preference as text, for comparing numbers and the statistics string.
    /// </summary>
    static string Pref(string profile, string key)
    {
        return Start.Saved(profile)[key].ToString();
    }

    [Fact]
    public void TheGateOpensByTimeOrGemsAndThePoorGuyTakesOneDonation()
    {
        // Levels 001 to 004 are finished, level 005 is saved with state 3 and level 006 with state
        // 0, and the profile holds 20 gems.
        const string Past = "001,3,3,0,100;002,4,3,0,100;003,4,3,0,100;004,3,3,0,100;";
        string profile = Start.Profile(Past + "005,3,0,0,0;006,0,0,0,0", ("FreeCurrencyCount", 20));
        string output = Start.Run(profile, "frames 300", "tree " + Hud + "WallPassPopUp(Clone)",
            "click " + Hud + "WallPassPopUp(Clone)/WaitButton", "frames 30",
            "click chapter2(Clone)/Level4/PoorGuy(Clone)", "frames 60", "click " + Hud + "DonatePopUp(Clone)/DonateButton", "frames 60",
            "tree " + Hud + "CurencyCounterButton(Clone)", "tree chapter2(Clone)/Level4");
        // The gate popup shows a 24-hour wait and a gem price of 8.
        Assert.Matches("Time .*\"24:00:00\"\\n(.*\\n){2}.*BuyButton.*\\n\\s+Price .*\"8\"", output);
        // A single donation takes 20 gems down to 15, and the helper is removed from Level4 and
        // saved as 1.
        Assert.Equal("15", Counter(output, "CurencyCounterButton"));
        Assert.DoesNotContain("PoorGuy", output.Substring(output.LastIndexOf("Level4 [", StringComparison.Ordinal)));
        Assert.Equal("1", Pref(profile, "PoorGuy"));

        // On the next start the helper stays gone. The wait begun by the Wait button shows
        // "23:59:xx", and buying the pass raises 005 to state 4 and opens 006 with state 2.
        output = Start.Run(profile, "frames 30", "tree chapter2(Clone)/Level4", "click chapter2(Clone)/Level5/WallPass(Clone)", "frames 60",
            "tree " + Hud + "WallPassPopUp(Clone)", "click " + Hud + "WallPassPopUp(Clone)/BuyButton", "frames 120");
        Assert.DoesNotContain("PoorGuy", output);
        Assert.Matches("Time .*\"23:59:\\d\\d\"\\n\\s+BuyButton", output);
        Assert.Contains("EventTollBothsPassed", output);
        Assert.Matches("005,4,.*006,2,", Pref(profile, "LevelsStatistics"));

        // A wait that ended a minute ago opens the gate on its own at start, with the same level
        // states as buying.
        profile = Start.Profile(Past + "005,3,0,0,0;006,0,0,0,0", ("WallPassTime", DateTime.Now.AddMinutes(-1).ToBinary().ToString()));
        output = Start.Run(profile, "frames 300");
        Assert.Contains("EventTollBothsPassed", output);
        Assert.Matches("005,4,.*006,2,", Pref(profile, "LevelsStatistics"));
    }

    [Fact]
    public void TheMapSignsInAndTheMailBadgeCountsTheLivesAndTheLifeAndPassRequestsDeliveredAndKept()
    {
        string profile = Start.NewProfile();
        // Clicking the sign-in button signs in, swaps it for the mail button and saves the flag as
        // 1.
        string output = Start.Run(profile, "frames 2", "click " + Hud + "FBbButton", "frames 2", "tree GlobalMapMain/Hud");
        string hud = output.Substring(output.LastIndexOf("\nHud [", StringComparison.Ordinal));
        Assert.Contains("MailButton", hud);
        Assert.DoesNotContain("FBbButton", hud);
        Assert.Equal("1", Pref(profile, "FBLogined"));

        // Four mail entries are written, and the badge counts 3 of them.
        File.WriteAllLines(Path.Combine(profile, "FacebookMail.txt"), new[] { "ASK_LIFE,friend1", "LIFE,friend2", "PASS,friend3", "ASK_PASS,friend4" });
        output = Start.Run(profile, "frames 2", "tree " + Hud + "MailButton");
        Assert.Contains("Facebook: picture of player", output);
        Assert.Matches("MailButton .*\\n\\s+MailCounter .*\\n\\s+Count .*\"3\"", output);
        // Delivered once, then kept with the profile.
        output = Start.Run(profile, "frames 2", "tree " + Hud + "MailButton");
        Assert.Matches("MailButton .*\\n\\s+MailCounter .*\\n\\s+Count .*\"3\"", output);
    }

    [Fact]
    public void SignedInWithNoLivesTheLivesPanelAsksFriendsAndShowsTheLivesAndLifeRequestsWaiting()
    {
        // Only the ask-for-life and life entries count for this panel, so three inbox lines give a
        // count of 2.
        string profile = Start.Profile("001,2,0,0,0;002,1,0,0,0", ("FBLogined", 1), ("LifeCount", 0), ("TimeToAwardLife", DateTime.Now.AddMinutes(20).ToBinary().ToString()),
            ("Inbox", "ASK_LIFE,friend1\nLIFE,friend2\nASK_PASS,friend4"));
        string output = Start.Run(profile, "frames 2", "click " + Hud + "LifeCounterButton(Clone)", "frames 60",
            "click " + Hud + "NoMoreLifePanel(Clone)/AskButton", "frames 60", "tree " + Hud + "LifeWallFriendPanel(Clone)");
        Assert.Matches("MessagePanel\\n.*\\n\\s+Count .*\"2\"", output);
    }

    [Fact]
    public void WinningLevel002AtItsGiftScoreGivesItsGemsAndFreesItsFairyFromItsBoxShowsItAndRevealsItsSkill()
    {
        // Level 002's one move, its tutorial skipped: three pieces in its bottom row score 30, its gift score.
        string profile = Start.Profile("001,3,3,0,100;002,2,0,0,0;003,1,0,0,0;004,1,0,0,0;005,0,0,0,0;006,0,0,0,0");
        // Playing, skipping the tutorial and swiping the two bottom-row cells wins the level. The
        // HUD of both screens is then printed, Continue returns to the map, and the fairy's reward
        // popup is closed.
        string output = Start.Run(profile, "frames 2", "tree chapter1(Clone)/Level2", "click chapter1(Clone)/Level2", "frames 460",
            "click LevelScreen/Hud/Tutorial002_1/SkipButton", "frames 40", "swipe 002(Clone)/Cell_1_5 002(Clone)/Cell_2_5", "frames 400", "tree LevelScreen/Hud",
            "click LevelScreen/Hud/RewardsPopUp(Clone)/CloseButton", "frames 200", "tree GlobalMapMain/Hud",
            "click " + Hud + "WinPanel(Clone)/ContinueButton", "frames 30", "tree chapter1(Clone)/Level2",
            "frames 150", "tree " + Hud + "RewardsPopUp(Clone)", "click " + Hud + "RewardsPopUp(Clone)/CloseButton", "frames 60",
            "tree chapter1(Clone)/Level2");
        Assert.Matches("FairyBox\\(Clone\\) .*\\n.*\\n\\s+FApple\\(Clone\\)", output);
        // The gold star's gift comes with a rewards popup of 5 gems, which takes the 10 starting
        // gems to 15.
        Assert.Matches("GoldStar .*\\n\\s+Gift (.*\\n)+?\\s+RewardsPopUp\\(Clone\\)(.*\\n)+?\\s+Description .*\"You get 5 gems!\"\\n\\s+Count .*\"x5\"", output);
        Assert.Matches("WinPanel\\(Clone\\)(.*\\n)+?\\s+ContinueButton", output);
        Assert.Equal("15", Counter(output, "CurencyCounterButton"));
        // The freed fairy shows its ice effect before its box leaves.
        Assert.Matches("FApple\\(Clone\\) .*\\n\\s+FairyIceEffect\\(Clone\\)", output);
        // The freed fairy's box flies to the camera and is gone.
        Assert.DoesNotContain("FairyBox", output.Substring(output.LastIndexOf("\nLevel2 [", StringComparison.Ordinal)));
        Assert.Matches("RewardsPopUp\\(Clone\\) .*\\n\\s+AnimationPlace\\n\\s+FApple\\(Clone\\) .*\\n\\s+Description .*\"Apple's magic wand breaks any piece you tap.\"", output);
        Assert.Equal("15", Pref(profile, "FreeCurrencyCount"));
        // Apple's blocked flag is saved as 0 once it is freed.
        Assert.Equal("0", Pref(profile, "fairy_blockedApple"));
        // The gift flag and score are saved; the fairy's reward leaves the level WallPassed (4).
        Assert.Contains("002,4,3,1,30", Pref(profile, "LevelsStatistics"));

        output = Start.Run(profile, "frames 2", "tree chapter1(Clone)/Level2", "click " + Hud + "FaryButton", "frames 60", "tree " + Hud + "FairysScreen(Clone)",
            "click " + Hud + "FairysScreen(Clone)/Fairies/Fairy(Clone)/CharacterButton", "frames 60", "tree " + Hud + "FairysOptionScreen(Clone)/Scroll");
        Assert.DoesNotContain("FairyBox", output);
        // The fairy screen has six fairies, and five still show a blocked button, so only Apple is
        // open.
        Assert.Equal(6, Regex.Matches(output, "Fairy\\(Clone\\) \\[SkillPanel\\]").Count);
        Assert.Equal(5, Regex.Matches(output, "BlockedButton").Count);
        Assert.Equal(6, Regex.Matches(output, "FairyPage\\(Clone\\) \\[SkillPanel\\]").Count);
        // Apple's page shows its Magic Wand skill with an item count of 3.
        Assert.Matches("Name .*\"Apple\"\\n.*\\n\\s+SkillButton\\(Clone\\)(.*\\n)+?\\s+ItemCount .*\"3\"(.*\\n)+?\\s+NameSkill .*\"Magic Wand\"", output);

        // Shown with no parameters, the fairies' screen still opens, on its first page.
        output = InProcess(profile, command =>
        {
            command("frames 2");
            // Calling the UI manager directly with no model opens the options screen the way no
            // map button does.
            UIManager.Instance.CreateWindowAndShow<FairysScrollPanel, INoModel>("gui/character/FairysOptionScreen");
            command("frames 60"); command("tree " + Hud + "FairysOptionScreen(Clone)/Scroll");
        });
        Assert.Equal(6, Regex.Matches(output, "FairyPage\\(Clone\\) \\[SkillPanel\\]").Count);
    }
}
