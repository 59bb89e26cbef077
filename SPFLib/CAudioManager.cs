using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace SPFLib;

/// <summary>
/// Plays XACT cues. When the files are missing or audio does not work, it stays silent.
/// </summary>
public static class CAudioManager
{
    private static AudioEngine m_AudioEngine;
    private static WaveBank m_WaveBank;
    private static SoundBank m_SoundBank;

    /// <summary>
    /// Loads the XACT project, wave bank and sound bank; paths are relative to the application
    /// folder and may use backslashes.
    /// </summary>
    public static void Initialize(Game game, string xgsFile, string xwbFile, string xsbFile)
    {
        try
        {
            m_AudioEngine = new AudioEngine(FullPath(xgsFile));
            m_WaveBank = new WaveBank(m_AudioEngine, FullPath(xwbFile));
            m_SoundBank = new SoundBank(m_AudioEngine, FullPath(xsbFile));
            if (game != null)
                game.Components.Add(new CAudioUpdater(game));
        }
        catch (Exception)
        {
            m_AudioEngine = null;
            m_WaveBank = null;
            m_SoundBank = null;
        }
    }

    private static string FullPath(string file)
    {
        string path = Path.Combine(AppContext.BaseDirectory, file.Replace('\\', '/'));
        if (!File.Exists(path))
            throw new FileNotFoundException(path);
        return path;
    }

    /// <summary>Plays a cue from the sound bank; does nothing without audio.</summary>
    public static void PlayCue(string cueName)
    {
        if (m_SoundBank == null || string.IsNullOrEmpty(cueName))
            return;
        try
        {
            m_SoundBank.PlayCue(cueName);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>Sets the volume of the "Music" category and of the media player.</summary>
    public static void MusicVolume(float volume)
    {
        try
        {
            if (m_AudioEngine != null)
                m_AudioEngine.GetCategory("Music").SetVolume(volume);
            MediaPlayer.Volume = volume;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>Lets the audio engine do its per-frame work.</summary>
    internal static void Update()
    {
        try
        {
            if (m_AudioEngine != null)
                m_AudioEngine.Update();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>Updates the audio engine once a frame.</summary>
    private class CAudioUpdater : GameComponent
    {
        public CAudioUpdater(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            CAudioManager.Update();
        }
    }
}
