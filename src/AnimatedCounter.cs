using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the number in the Text beside it to a new value over Duration seconds, from the number it
/// shows now.
/// </summary>
public class AnimatedCounter : MonoBehaviour
{
    public float Duration = 0.5f;

    private Text _text;

    private int _from;

    private int _to;

    private float _time;

    public bool Animated { get; private set; }

    private void Awake()
    {
        _text = GetComponent<Text>();
    }

    /// <summary>
    /// Callers may ask for the same value every frame: a run already heading there goes on.
    /// </summary>
    public void Animate(int value)
    {
        if (Animated && value == _to)
            return;
        int shown;
        _from = int.TryParse(_text.text, out shown) ? shown : value;
        _to = value;
        _time = 0f;
        Animated = true;
    }

    private void Update()
    {
        if (!Animated)
            return;

        _time += Time.deltaTime;
        float part = Mathf.Clamp01(_time / Duration);
        _text.text = Mathf.RoundToInt(Mathf.Lerp(_from, _to, part)).ToString();
        if (part >= 1f)
            Animated = false;
    }
}
