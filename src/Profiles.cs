using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's saved values, kept through PlayerPrefs. Set writes at once; Flush commits what was
/// set to storage, and Restore drops what was set since the last commit and reads the stored
/// profile again. Bools are kept as 0/1 ints and dates as their binary form in a string.
/// </summary>
public class Profiles
{
    public void Restore()
    {
        PlayerPrefs.Reload();
    }

    public void Flush()
    {
        PlayerPrefs.Save();
    }

    public void Set(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public void Set(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public void Set(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public void Set(string key, DateTime value)
    {
        PlayerPrefs.SetString(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }

    public void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public bool GetBool(string key, bool defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public float GetFloat(string key, float defaultValue)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public string GetString(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public DateTime GetDateTime(string key, DateTime defaultValue)
    {
        long binary;
        if (long.TryParse(PlayerPrefs.GetString(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out binary))
        {
            return DateTime.FromBinary(binary);
        }
        return defaultValue;
    }
}
