/*
 * Event payload naming the monster object replaced and the one replacing it.
 */
using UnityEngine;

public class MonsterSwapData : EventData
{
    public MonsterSwapData()
           :base()
    {
    }

    public GameObject PreviousMonster { get;  set; }
    public GameObject NewMonster { get; set; }
}
