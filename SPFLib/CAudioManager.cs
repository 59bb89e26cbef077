using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace SPFLib;

/// <summary>
/// Plays XACT cues; silent while no game has loaded the banks.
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
        m_AudioEngine = new AudioEngine(FullPath(xgsFile));
        m_WaveBank = new WaveBank(m_AudioEngine, FullPath(xwbFile));
        m_SoundBank = new SoundBank(m_AudioEngine, FullPath(xsbFile));
        game.Components.Add(new CAudioUpdater(game));
    }

    /// <summary>The path relative to the application folder, with forward slashes.</summary>
    private static string FullPath(string file)
    {
        return file.Replace('\\', '/');
    }

    /// <summary>Plays a cue from the sound bank; does nothing without audio.</summary>
    public static void PlayCue(string cueName)
    {
        if (m_SoundBank == null || string.IsNullOrEmpty(cueName))
            return;
        m_SoundBank.PlayCue(cueName);
    }

    /// <summary>Sets the volume of the "Music" category and of the media player.</summary>
    public static void MusicVolume(float volume)
    {
        if (m_AudioEngine != null)
            m_AudioEngine.GetCategory("Music").SetVolume(volume);
        MediaPlayer.Volume = volume;
    }

    /// <summary>Lets the audio engine do its per-frame work.</summary>
    internal static void Update()
    {
        if (m_AudioEngine != null)
            m_AudioEngine.Update();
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

        /// <summary>The banks go with the game that loaded them.</summary>
        protected override void Dispose(bool disposing)
        {
            m_SoundBank = null;
            m_WaveBank = null;
            m_AudioEngine = null;
            base.Dispose(disposing);
        }
    }
}
