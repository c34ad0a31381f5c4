using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

/// <summary>
/// Runs the start (play/) as the player does: a process of its own on a profile folder, with typed
/// commands on its standard input; returns what it printed.
/// </summary>
public static class Start
{
    public static string NewProfile()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A profile made by a first start, then given these levels' statistics and saved values.</summary>
    public static string Profile(string levels, params (string key, JsonNode value)[] values)
    {
        string profile = NewProfile();
        Run(profile, "frames 2");
        JsonObject prefs = Saved(profile);
        prefs["LevelsStatistics"] = levels;
        foreach (var (key, value) in values) prefs[key] = value;
        File.WriteAllText(Path.Combine(profile, "PlayerPrefs.json"), prefs.ToJsonString());
        return profile;
    }

    /// <summary>What the profile's PlayerPrefs.json holds.</summary>
    public static JsonObject Saved(string profile)
    {
        return JsonNode.Parse(File.ReadAllText(Path.Combine(profile, "PlayerPrefs.json"))).AsObject();
    }

    public static string Run(string profile, params string[] commands)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Play.dll") + "\"")
        {
            WorkingDirectory = profile,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        info.Environment["PLAYERPREFS_PATH"] = Path.Combine(profile, "PlayerPrefs.json");
        string data = Path.Combine(profile, "Resources");
        info.Environment["RESOURCES_PATH"] = Directory.Exists(data) ? data : Path.Combine(Repository(), "src", "Assets", "Resources");
        using (Process p = Process.Start(info))
        {
            var error = p.StandardError.ReadToEndAsync();
            p.StandardInput.Write(string.Join("\n", commands) + "\n");
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output + error.Result;
        }
    }

    /// <summary>Gives the profile its own copy of the game's data, which Run then reads, with one file changed.</summary>
    public static void ChangeData(string profile, string file, params (string from, string to)[] changes)
    {
        string source = Path.Combine(Repository(), "src", "Assets", "Resources");
        foreach (string path in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(profile, "Resources", Path.GetRelativePath(source, path));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(path, copy);
        }
        string changed = Path.Combine(profile, "Resources", file);
        string text = File.ReadAllText(changed);
        foreach (var (from, to) in changes) text = text.Replace(from, to);
        File.WriteAllText(changed, text);
    }

    public static string Repository([CallerFilePath] string here = "")
    {
        return Path.GetDirectoryName(Path.GetDirectoryName(here));
    }
}
