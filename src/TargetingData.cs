using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class keeps track of all important targeting information.
/// </summary>
public class TargetingData : EventData
{
	/// <summary>
	/// Gets or sets the target.
	/// </summary>
	/// <value>
	/// The target.
	/// </value>
	public GameObject Target
	{
		get;
		set;
	}
	
	/// <summary>
	/// Gets or sets the target list.
	/// </summary>
	/// <value>
	/// The target list.
	/// </value>
	public List<GameObject> TargetList
	{
		// Never initialized here, so the list stays null until assigned.
		get;
		set;
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="TargetingData"/> is new target.
	/// </summary>
	/// <value>
	/// true if a new target false otherwise.
	/// </value>
	public bool NewTarget
	{
		get;
		set;
	}
	
	/// <summary>
	/// Gets or sets the target direction.
	/// </summary>
	/// <value>
	/// The target direction.
	/// </value>
	public Direction TargetDirection
	{
		get;
		set;
	}
	
	/// <summary>
	/// Gets or sets the target location.
	/// </summary>
	/// <value>
	/// The target location.
	/// </value>
	public Vector3? TargetLocation
	{
		get;
		set;
	}
	
	
	/// <summary>
	/// Returns a string with all the targeting information.
	/// </summary>
	/// <returns>
	/// string
	/// </returns>
	public override string ToString() 
	{
		string targetTag = Target != null ? Target.name : "Null";
		// The nullable location is checked so an unset location prints as "Null".
		string targetLoc = TargetLocation != null ? TargetLocation.ToString() : "Null";
		return "Target Data--  Target: " + targetTag 
				+ "; Target Location: " + targetLoc 
				+ "; Direction: " + TargetDirection 
				+ "; New Target: " + NewTarget;
	}
}
