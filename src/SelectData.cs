using UnityEngine;

/// <summary>
/// Contains information regarding a select event.
/// </summary>
public class SelectData : EventData
{
	/// <summary>
	/// Constructs a select data packet.
	/// </summary>
	/// <param name='a_object'>
	/// Object.
	/// </param>
	public SelectData( GameObject a_object )
		: this( a_object, Direction.Invalid )
	{
		
	}
	
	/// <summary>
	/// Constructs a select data packet.
	/// </summary>
	/// <param name='a_object'>
	/// Object.
	/// </param>
	/// <param name='a_direction'>
	/// Direction.
	/// </param>
	public SelectData( GameObject a_object, Direction a_direction )
		: this( a_object, a_direction, null )
	{
		
	}
	
	/// <summary>
	/// Constructs a select data packet.
	/// </summary>
	/// <param name='a_object'>
	/// Object.
	/// </param>
	/// <param name='a_direction'>
	/// Direction.
	/// </param>
	/// <param name='a_location'>
	/// a location.
	/// </param>
	public SelectData( GameObject a_object, Direction a_direction, Vector3? a_location )
	{
		Object = a_object;
		Direction = a_direction;
		Location = a_location;
	}
	
	/// <summary>
	/// Gets the game object for this select event.
	/// </summary>
	/// <value>
	/// The game object.
	/// </value>
	public GameObject Object
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Gets the direction of the select event.
	/// </summary>
	/// <value>
	/// The direction.
	/// </value>
	public Direction Direction
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Gets the location of the select event.
	/// </summary>
	/// <value>
	/// The location.
	/// </value>
	public Vector3? Location
	{
		get;
		private set;
	}
}
