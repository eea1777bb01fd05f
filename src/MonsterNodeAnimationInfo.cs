/*
 * Serializable pair linking a monster template with the name of an animation to play.
 */
using UnityEngine;

[System.Serializable]
public class MonsterNodeAnimationInfo
{
    public MonsterDataTemplate monster;
    public string animationToPlay;
}
