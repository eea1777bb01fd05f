/*
 * Event payload that carries one game object reference, exposed as Weapon.
 */
using UnityEngine;

public class WeaponData : EventData
{
    public WeaponData()
           : base()
    {
    }

    public GameObject Weapon { get; set; }
}
