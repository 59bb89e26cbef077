using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace SPFLib;

/// <summary>
/// Counts down from a start time. Never started means expired; after expiry the remaining
/// time keeps going negative.
/// </summary>
public class CEggTimer
{
    private float m_fRemaining;

    /// <summary>Starts counting down from the given number of seconds.</summary>
    public void Start(float seconds)
    {
        m_fRemaining = seconds;
    }

    /// <summary>Counts down by the frame's elapsed time.</summary>
    public void Update(GameTime gameTime)
    {
        Update((float)gameTime.ElapsedGameTime.TotalSeconds);
    }

    /// <summary>Counts down by the given seconds.</summary>
    internal void Update(float seconds)
    {
        m_fRemaining -= seconds;
    }

    /// <summary>Seconds left; zero or less once expired.</summary>
    public float RemainingTime()
    {
        return m_fRemaining;
    }

    /// <summary>Writes the remaining time.</summary>
    public void WriteToNetwork(PacketWriter writer)
    {
        writer.Write(m_fRemaining);
    }

    /// <summary>Reads the remaining time.</summary>
    public void ReadFromNetwork(PacketReader reader)
    {
        m_fRemaining = reader.ReadSingle();
    }
}
