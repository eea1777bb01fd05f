/*
 * Event payload carrying a monster object and its previous and new layer numbers.
 */
using UnityEngine;

public class MonsterChangeLayer : EventData
{
    public MonsterChangeLayer()
        : base()
    {
    }

    public GameObject Monster { get; set; }
    public int PreviousLayer { get; set; }
    public int NewLayer { get; set; }
}
