using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The chapters and levels of the game in play order, read from the "StoryLine" data asset. Each
/// chapter's Name is also the prefab under chapters/ that draws it on the map.
/// </summary>
public class StoryLine : ScriptableObject
{
    [Serializable]
    public class ChapterDesc
    {
        public string Name;

        public List<LevelDesc> Levels = new List<LevelDesc>();
    }

    public List<ChapterDesc> Chapters = new List<ChapterDesc>();

    private readonly List<LevelDesc> _allLevels = new List<LevelDesc>();

    /// <summary>
    /// Loads the asset and numbers its levels through all chapters.
    /// </summary>
    public static StoryLine Initialize()
    {
        var story = Resources.Load<StoryLine>("StoryLine");

        story._allLevels.Clear();
        foreach (var chapter in story.Chapters)
        {
            foreach (var level in chapter.Levels)
            {
                level.Index = story._allLevels.Count;
                level.Chapter = chapter;
                story._allLevels.Add(level);
            }
        }
        return story;
    }

    public List<LevelDesc> GetAllLevels()
    {
        return _allLevels;
    }

    /// <summary>
    /// The level being played or just played: the one whose prefab is loaded. Null when none is
    /// loaded or it is not part of the story.
    /// </summary>
    public LevelDesc GetLastChapterData()
    {
        GameObject levelObject = GameGlobals.Instance.ToLoadLevelObject;
        return levelObject == null ? null : FindLevel(levelObject.name);
    }

    public LevelDesc FindLevel(string name)
    {
        return _allLevels.FirstOrDefault(level => level.Name == name);
    }

    /// <summary>
    /// The first level of the given kind.
    /// </summary>
    public LevelDesc FindLevel(LevelType type)
    {
        return _allLevels.FirstOrDefault(level => level.Type == type);
    }

    /// <summary>
    /// Position of the level in the story, or -1 when it is not there.
    /// </summary>
    public int FindLevelIndex(string name)
    {
        return _allLevels.FindIndex(level => level.Name == name);
    }

    /// <summary>
    /// The level after the named one, or null after the last level or for an unknown name.
    /// </summary>
    public LevelDesc NextLevel(string name)
    {
        int index = FindLevelIndex(name);
        return index < 0 || index + 1 >= _allLevels.Count ? null : _allLevels[index + 1];
    }

    public string NextLevelName(string name)
    {
        LevelDesc next = NextLevel(name);
        return next == null ? null : next.Name;
    }
}
