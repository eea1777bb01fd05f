/*
 * Holds the animation name, start position and camera placement used by a character window.
 */
using UnityEngine;
using System;

public class CharacterWindowData 
{
	public string m_animationToPlay;
	public float m_animationStartPos;
	public CharacterCameraData m_characterTransData;
}

[Serializable]
public class CharacterCameraData
{
	public Vector3 m_characterPostion;
	public Vector3 m_characterRotation;
}
