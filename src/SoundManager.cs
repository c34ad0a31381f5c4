using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds and music through AudioSources on its own object. Each group has a
/// volume from 0 to 1 (kept in the profile by GameGlobals); new sounds start at their group's
/// volume, and ApplyVolume sets the current volumes on everything playing.
/// </summary>
public class SoundManager : SingletonBehaviour<SoundManager>
{
    public enum AudioGroup
    {
        SFX,
        Music
    }

    private class PlayingSound
    {
        public string Id;

        public AudioSource Source;

        /// <summary>
        /// Time.time at which a sound that does not loop has played to its end.
        /// </summary>
        public float EndTime;
    }

    private readonly Dictionary<AudioGroup, float> _volumes = new Dictionary<AudioGroup, float>
    {
        { AudioGroup.SFX, 1f },
        { AudioGroup.Music, 1f }
    };

    private readonly List<PlayingSound> _sounds = new List<PlayingSound>();

    private readonly List<string> _musics = new List<string>();

    private AudioSource _music;

    public void PlaySoundByID(string id, bool loop = false, float pitch = 1f)
    {
        AudioClip clip = Resources.Load<AudioClip>("Sounds/" + id);

        // A source whose sound has ended is used again.
        PlayingSound sound = _sounds.Find(s => s.Id == null);
        if (sound == null)
        {
            sound = new PlayingSound { Source = gameObject.AddComponent<AudioSource>() };
            sound.Source.playOnAwake = false;
            _sounds.Add(sound);
        }

        sound.Id = id;
        sound.EndTime = Time.time + clip.length / pitch;
        sound.Source.clip = clip;
        sound.Source.loop = loop;
        sound.Source.pitch = pitch;
        sound.Source.volume = _volumes[AudioGroup.SFX];
        sound.Source.Play();
    }

    public void StopSoundByID(string id)
    {
        foreach (var sound in _sounds)
        {
            if (sound.Id == id)
                Stop(sound);
        }
    }

    public void AddMusic(string path)
    {
        if (!_musics.Contains(path))
            _musics.Add(path);
    }

    /// <summary>
    /// Loops one of the added tracks, picked at random.
    /// </summary>
    public void PlayRandomMusic()
    {
        if (_music == null)
        {
            _music = gameObject.AddComponent<AudioSource>();
            _music.playOnAwake = false;
        }

        _music.clip = Resources.Load<AudioClip>(_musics[Random.Range(0, _musics.Count)]);
        _music.loop = true;
        _music.volume = _volumes[AudioGroup.Music];
        _music.Play();
    }

    public float GetVolume(AudioGroup group)
    {
        return _volumes[group];
    }

    public void SetVolume(AudioGroup group, float volume)
    {
        _volumes[group] = Mathf.Clamp01(volume);
    }

    public void ApplyVolume()
    {
        if (_music != null)
            _music.volume = _volumes[AudioGroup.Music];

        foreach (var sound in _sounds)
            sound.Source.volume = _volumes[AudioGroup.SFX];
    }

    private void Update()
    {
        foreach (var sound in _sounds)
        {
            if (sound.Id != null && !sound.Source.loop && Time.time >= sound.EndTime)
                Stop(sound);
        }
    }

    private static void Stop(PlayingSound sound)
    {
        sound.Source.Stop();
        sound.Id = null;
    }
}
