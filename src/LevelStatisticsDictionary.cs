using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Statistics of every level by name. Reading a level never seen before adds a fresh entry, so
/// changes made to it are kept. It is saved as one string: an entry per level separated by ';',
/// each "name,state,stars,gift,score".
/// </summary>
public class LevelStatisticsDictionary
{
    private readonly Dictionary<string, LevelStatistics> _levels = new Dictionary<string, LevelStatistics>();

    public LevelStatistics this[string levelName]
    {
        get
        {
            LevelStatistics stat;
            if (!_levels.TryGetValue(levelName, out stat))
            {
                stat = new LevelStatistics();
                _levels.Add(levelName, stat);
            }
            return stat;
        }
    }

    public static explicit operator string(LevelStatisticsDictionary dictionary)
    {
        var builder = new StringBuilder();
        foreach (var pair in dictionary._levels)
        {
            if (builder.Length > 0)
            {
                builder.Append(';');
            }
            builder.Append(pair.Key).Append(',')
                .Append((int)pair.Value.State).Append(',')
                .Append(pair.Value.Stars).Append(',')
                .Append(pair.Value.Gift ? 1 : 0).Append(',')
                .Append(pair.Value.Score);
        }
        return builder.ToString();
    }

    public static explicit operator LevelStatisticsDictionary(string saved)
    {
        var dictionary = new LevelStatisticsDictionary();
        foreach (string entry in saved.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] fields = entry.Split(',');
            var stat = dictionary[fields[0]];
            stat.State = (LevelPoint.LevelPointStates)int.Parse(fields[1], CultureInfo.InvariantCulture);
            stat.Stars = int.Parse(fields[2], CultureInfo.InvariantCulture);
            stat.Gift = fields[3] == "1";
            stat.Score = int.Parse(fields[4], CultureInfo.InvariantCulture);
        }
        return dictionary;
    }
}
