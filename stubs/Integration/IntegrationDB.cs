// Stand-in for the game's own server database behind Integration.Instance.DB, written for this
// project; it is not the server. Its answers come from local data: the purchase catalogue from the
// "PurchaseCatalogue" data asset (none there means an empty catalogue), and the player's data, which
// the game syncs to it, kept here in memory (DropDBProfile logs what it drops).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IntegrationDB
{
    /// <summary>
    /// The player's data as last synced: the values of the profile, the best score and stars of
    /// each level, and the count and level of each skill.
    /// </summary>
    public readonly Dictionary<string, string> PlayerData = new Dictionary<string, string>();
    public readonly Dictionary<string, string> LevelScores = new Dictionary<string, string>();
    public readonly Dictionary<string, string> SkillsData = new Dictionary<string, string>();

    private List<InAppProduct> _products;

    /// <summary>
    /// The products of a category in catalogue order, leaving out the first skip of them.
    /// </summary>
    public List<InAppProduct> GetPurchaseData(string category, int skip = 0)
    {
        if (_products == null)
        {
            var catalogue = Resources.Load<PurchaseCatalogue>("PurchaseCatalogue");
            _products = catalogue == null ? new List<InAppProduct>() : catalogue.Products;
        }
        return _products.Where(product => product.Category == category).Skip(skip).ToList();
    }

    /// <summary>
    /// Fetches the category's current offers, then calls done: the catalogue is read again.
    /// </summary>
    public void UpdatePurchaseData(string category, Action done)
    {
        _products = null;
        done();
    }

    public void SyncPlayerData()
    {
        GameGlobals globals = GameGlobals.Instance;
        PlayerData["GlobalScores"] = globals.GlobalScores.ToString();
        PlayerData["FreeCurrencyCount"] = globals.CurrencyCount.Free.ToString();
        PlayerData["PurchasedCurrencyCount"] = globals.CurrencyCount.Purchased.ToString();
        PlayerData["LifeCount"] = globals.LifeCount.ToString();
        PlayerData["CurrentChapter"] = globals.CurrentChapter.ToString();
        PlayerData["ClientVersion"] = globals.ClientVersion;
    }

    public void SyncLevelScore(string levelName)
    {
        LevelStatistics stat = GameGlobals.Instance.LevelsStatistics[levelName];
        LevelScores[levelName] = stat.Score + "," + stat.Stars;
    }

    public void SyncSkills(List<Skill> skills)
    {
        foreach (var skill in skills)
            SkillsData[skill.Id] = skill.Count.Value + "," + skill.Level;
    }

    public void DropDBProfile()
    {
        Debug.Log("DB: dropped the player's data: " + PlayerData.Count + " values, " + LevelScores.Count + " level scores, " + SkillsData.Count + " skills");
        PlayerData.Clear();
        LevelScores.Clear();
        SkillsData.Clear();
    }
}
