using System;

/// <summary>
/// The four stats of a part or a whole body.
/// </summary>
[Serializable]
public class StatsBlock
{
    public int hp;
    public int attack;
    public int defense;
    public int speed;

    public static StatsBlock operator +(StatsBlock a, StatsBlock b)
    {
        return new StatsBlock
        {
            hp = a.hp + b.hp,
            attack = a.attack + b.attack,
            defense = a.defense + b.defense,
            speed = a.speed + b.speed
        };
    }
}
