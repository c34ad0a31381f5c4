using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The debug console of the map: F1 shows or hides it; while shown it lists the last MaxLines log
/// messages in its Text.
/// </summary>
public class DConsole : MonoBehaviour
{
    public int MaxLines = 30;

    public Text Output;

    private readonly List<string> _lines = new List<string>();

    private bool _shown;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
            Show(!_shown);
    }

    private void OnDisable()
    {
        Show(false);
    }

    private void Show(bool show)
    {
        if (show == _shown)
            return;

        _shown = show;
        if (show)
            Application.logMessageReceived += OnLog;
        else
            Application.logMessageReceived -= OnLog;
        Output.gameObject.SetActive(show);
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        _lines.Add(type + ": " + condition);
        if (_lines.Count > MaxLines)
            _lines.RemoveAt(0);
        Output.text = string.Join("\n", _lines.ToArray());
    }
}
