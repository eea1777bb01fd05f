/*
 * Objective kinds a sector can have, from Destroy at 0 to BossBattle.
 */
using System;

public enum SectorObjectiveType
{
    Destroy,
    Rescue,
    Outrun,
    Collection,
    Random,
    Survive,
    Gauntlet,
    Meltdown,
    BossBattle
}
