/*
 * Enumerations shared by the core rules. CardType drives the attack rules in Targeting, the point
 * values in DeckStrength and the row choice during placement.
 */
namespace Nanobot.Core
{
    public enum Alignment
    {
        None,
        Good,
        Bad,
    }

    public enum CardType
    {
        Combat,
        Shooter,
        Mage,
        Magic,
        Field,
        BotStation,
        Hero,
    }

    public enum EffectAction
    {
        ModifyStat,
    }

    public enum EffectTarget
    {
        Destroyer,
    }

    public enum EffectTrigger
    {
        OnDestroyed,
    }

    public enum Faction
    {
        None,
        Corporations,
        Government,
        Technocrats,
        Ecologists,
    }

    /// <summary>
    /// The AI advances a turn through these phases in order: Preparation, then Battle, then End.
    /// </summary>
    public enum Phase
    {
        Preparation,
        Battle,
        End,
    }

    public enum Position
    {
        Attack,
        Defense,
    }

    public enum Row
    {
        Front,
        Middle,
        Back,
    }

    public enum Stat
    {
        Attack,
        Defense,
    }
}
