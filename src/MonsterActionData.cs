using UnityEngine;

/// <summary>
/// Holds no data and does nothing on Start or Update.
/// </summary>
public class MonsterActionData : MonoBehaviour
{
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
