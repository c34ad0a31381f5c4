using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeltaDNA;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

/// <summary>
/// The game's events go through AnalyticsController, as its callers send them, to every wrapper that the
/// AnalyticsSettings asset turns on (Unity and DeltaDNA), and are read back from the two stand-ins.
/// </summary>
public class AnalyticsTests
{
    /// <summary>
    /// The preferences file is deleted so that the player starts new. The records are cleared
    /// before Initialize because Initialize itself sends the player's gender and birth year to
    /// Unity.
    /// </summary>
    static AnalyticsController Start()
    {
        string prefs = Path.Combine(Path.GetTempPath(), "AnalyticsTests.PlayerPrefs.json");
        File.Delete(prefs);
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefs);
        Environment.SetEnvironmentVariable("RESOURCES_PATH", Path.Combine(global::Start.Repository(), "src", "Assets", "Resources"));
        UnityEngine.Runtime.Reset();
        Analytics.Sent.Clear();
        Singleton<DDNA>.Instance.RecordedEvents.Clear();
        AnalyticsController.InitializesSingletone();
        AnalyticsController.Instance.Initialize(Integration.Instance);
        return AnalyticsController.Instance;
    }

    /// <summary>
    /// Reads its arguments as key, value, key, value, so P("levelid", "Level_5", "amount", 100)
    /// gives two entries. A repeated key keeps its last value. A non-string key throws
    /// InvalidCastException, and an odd count throws IndexOutOfRangeException on the missing value.
    /// </summary>
    static Dictionary<string, object> P(params object[] keysAndValues)
    {
        var d = new Dictionary<string, object>();
        for (int i = 0; i < keysAndValues.Length; i += 2) d[(string)keysAndValues[i]] = keysAndValues[i + 1];
        return d;
    }

    /// <summary>
    /// Single throws unless exactly one record has the name, so each lookup also proves that the
    /// event was sent once.
    /// </summary>
    static Analytics.Record Unity(string name) { return Analytics.Sent.Single(r => r.Name == name); }

    /// <summary>
    /// The same one-event rule holds for DeltaDNA, with the event's parameters turned into a
    /// dictionary so that they compare with P.
    /// </summary>
    static Dictionary<string, object> Dna(string name)
    {
        return Singleton<DDNA>.Instance.RecordedEvents.Single(e => e.Name == name).Parameters.AsDictionary();
    }

    [Fact]
    public void SessionLevelSkillAndUiEventsReachBothWrappers()
    {
        AnalyticsController analytics = Start();

        analytics.EventSessionStart(4);
        analytics.EventLevelStart(4);
        analytics.EventSkillUsed("MagicWand", true, 4);
        analytics.EventUI("Option", string.Empty);
        // The expected timesec is the real time that the 60 frames take, so the level_end check
        // below holds only if no other time passes between the level start and the level end.
        double started = Time.realtimeSinceStartup;
        for (int i = 0; i < 60; i++) UnityEngine.Runtime.Frame();
        double seconds = Time.realtimeSinceStartup - started;
        analytics.EventLevelEnd(4, AnalyticsLevelResult.Win, AnalyticsLevelStars.Two, AnalyticsUsedSkills.Yes, 3, 1500);

        // A new player's age (0) and gender go to Unity at Initialize.
        Assert.Equal((Gender.Unknown, DateTime.Now.Year), (Analytics.UserGender, Analytics.UserBirthYear));
        Assert.Equal(Vector3.one, Unity("session_start").Position);
        // Level index 4 is reported as "Level_5", one higher than the index passed.
        Assert.Equal(P("levelid", "Level_5"), Unity("level_start").Parameters);
        Assert.Equal(P("skill_name", "MagicWand", "skill_is_active", true, "levelid", "Level_5"), Unity("skill_used").Parameters);
        // Unity names a UI event "ui_" plus the window and sends no parameters, while DeltaDNA
        // sends ui_interaction with the window and level.
        Assert.Empty(Unity("ui_Option").Parameters);
        Assert.Equal(P("levelid", "Level_5", "result", "Win", "turns_left", 3, "stars", "Two", "is_used_skills", "Yes", "userScore", 1500, "timesec", seconds),
            Unity("level_end").Parameters);

        Assert.Empty(Dna("session_start"));
        Assert.Equal(P("levelid", "Level_5"), Dna("level_start"));
        Assert.Equal(P("skill_name", "MagicWand", "skill_is_active", true, "levelid", "Level_5"), Dna("skill_used"));
        Assert.Equal(P("window", "Option", "levelid", "Level_5"), Dna("ui_interaction"));
        // DeltaDNA calls this event level_completed, sends no result, keeps stars as the enum and
        // turns Yes into true, where Unity got all three as text.
        Assert.Equal(P("levelid", "Level_5", "turns_left", 3, "stars", AnalyticsLevelStars.Two, "is_used_skills", true, "userScore", 1500, "timesec", seconds),
            Dna("level_completed"));
    }

    [Fact]
    public void GemsGainedAndSpentByTheCurrencyReachBothWrappers()
    {
        AnalyticsController analytics = Start();
        // The test builds a GameGlobals with a fresh StoryLine, and it expects each levelid to be
        // the controller's name for that object's CurrentLevelIndex.
        var globals = new GameObject("GameGlobals").AddComponent<GameGlobals>();
        globals.StoryLine = ScriptableObject.CreateInstance<StoryLine>();
        var gems = new Currency(0, 0);

        gems.Analytics.SetAddOperationReason(CurrencyAddReason.Purchase);
        gems.Add(100, false);
        gems.Sub(30);
        // This takes more than the remaining 70 gems. The Single lookups below would throw on a
        // second decrease_gems or first_gems_sub, so this call must send no event.
        gems.Sub(1000);

        string level = analytics.GetCurrentLevelNameByIndex(globals.CurrentLevelIndex);
        // Unity's first_gems events carry the amount as a string, while DeltaDNA's carry it as a
        // number.
        Assert.Equal(P("levelid", level, "amount", "100"), Unity("first_gems_add").Parameters);
        Assert.Equal(P("levelid", level, "reason_car", CurrencyAddReason.Purchase, "amount", 100), Unity("increase_gems").Parameters);
        Assert.Equal(P("levelid", level, "amount", "30"), Unity("first_gems_sub").Parameters);
        Assert.Equal(P("levelid", level, "reason_csr", CurrencySubReason.InGamePurchase, "amount", 30), Unity("decrease_gems").Parameters);

        Assert.Equal(P("levelid", level, "amount", 100), Dna("first_gems_add"));
        Assert.Equal(P("levelid", level, "reason_car", CurrencyAddReason.Purchase, "amount", 100), Dna("increase_gems"));
        Assert.Equal(P("levelid", level, "amount", 30), Dna("first_gems_sub"));
        Assert.Equal(P("levelid", level, "reason_csr", CurrencySubReason.InGamePurchase, "amount", 30), Dna("decrease_gems"));
    }

    [Fact]
    public void PaidAndFailedPurchasesReachBothWrappers()
    {
        AnalyticsController analytics = Start();

        analytics.EventPurchase("gems_100", 100, 2, AnalyticsPurchaseResult.Success, "T-1");
        analytics.EventPurchase("gems_500", 500, 8, AnalyticsPurchaseResult.Fail, null);

        // Only the successful purchase becomes a Unity transaction, priced 2 in USD; the failed
        // one goes as a custom purchase event instead.
        Analytics.Record paid = Analytics.Sent.Single(r => r.Kind == Analytics.RecordKind.Transaction);
        Assert.Equal("gems_100", paid.Name);
        Assert.Equal(2m, paid.Amount);
        Assert.Equal("USD", paid.Currency);
        Assert.Equal(P("product", "gems_500", "amount", 500, "result", AnalyticsPurchaseResult.Fail), Unity("purchase").Parameters);

        Assert.Equal("{\"eventName\":\"transaction\",\"eventParams\":{\"transactionName\":\"Purchase GEMS\",\"transactionID\":\"T-1\","
            + "\"productID\":\"gems_100\",\"transactionType\":\"PURCHASE\",\"productsReceived\":{\"virtualCurrencies\":[{\"virtualCurrency\":"
            + "{\"virtualCurrencyName\":\"GEMS\",\"virtualCurrencyType\":\"PREMIUM\",\"virtualCurrencyAmount\":100}}]},"
            + "\"productsSpent\":{\"realCurrency\":{\"realCurrencyType\":\"USD\",\"realCurrencyAmount\":2}}}}",
            Singleton<DDNA>.Instance.RecordedEvents.Single(e => e.Name == "transaction").ToString());
        // A failed purchase passed with a null transaction ID reaches DeltaDNA as
        // transaction_failed with the ID "XXXX".
        Assert.Equal(P("transactionName", "Purchase GEMS", "transactionID", "XXXX", "productID", "gems_500", "result", AnalyticsPurchaseResult.Fail),
            Dna("transaction_failed"));
    }
}
