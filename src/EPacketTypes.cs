namespace Pajamorama
{
    /// <summary>
    /// The Int32 that starts every packet the host sends; client input packets carry no type.
    /// </summary>
    enum EPacketTypes
    {
        PlayerData,
        PlayerScore,
        AIData,
        BoardData,
        EngineData,
        GameWon,
        PlaySound,
        CameraShake,
        ParticleEffect,
        GameDescription,
        CountdownTimer,
        GameStart,
        RematchStart
    }
}
