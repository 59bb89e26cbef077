namespace SPFLib;

/// <summary>Who drives a player. The k-names are aliases used by the selection screen.</summary>
public enum EObjectType
{
    /// <summary>A person with a controller.</summary>
    Human,
    /// <summary>The computer.</summary>
    AI,
    /// <summary>Same as Human.</summary>
    kHumanPlayer = Human,
    /// <summary>Same as AI.</summary>
    kCPUPlayer = AI
}

/// <summary>Particle effects the engine can play.</summary>
public enum EDefaultParticleEffects
{
    /// <summary>An attack connected.</summary>
    Hit,
    /// <summary>An attack was blocked.</summary>
    Block,
    /// <summary>A player dodged.</summary>
    Dodge,
    /// <summary>A player left the blast zone.</summary>
    Death,
    /// <summary>A player landed or (re)appeared.</summary>
    Land
}

/// <summary>What a character is doing.</summary>
public enum ECharacterState
{
    /// <summary>Free to act (standing, walking or in the air).</summary>
    Idle,
    /// <summary>Performing a move.</summary>
    Attack,
    /// <summary>Knocked back, no control.</summary>
    Hitstun,
    /// <summary>Holding block.</summary>
    Block,
    /// <summary>Dodging, invulnerable.</summary>
    Dodge,
    /// <summary>Lost a stock, waiting to respawn.</summary>
    Dead,
    /// <summary>Out of stocks.</summary>
    Out
}

/// <summary>The three attack buttons.</summary>
public enum EAttackKind
{
    /// <summary>No attack.</summary>
    None,
    /// <summary>Quick attack.</summary>
    Quick,
    /// <summary>Strong attack.</summary>
    Strong,
    /// <summary>Special attack.</summary>
    Special
}

/// <summary>Direction held with an attack.</summary>
public enum EAttackDir
{
    /// <summary>No direction.</summary>
    Neutral,
    /// <summary>Left or right.</summary>
    Side,
    /// <summary>Up.</summary>
    Up,
    /// <summary>Down.</summary>
    Down
}
