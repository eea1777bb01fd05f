using System;

/// <summary>
/// Marks a member whose value is written to the ETL log.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
public class ETLDataAttribute : Attribute
{
	/// <summary>
	/// Initializes a new instance of the<see cref="ETLDataAttribute"/> class.
	/// </summary>
	public ETLDataAttribute()
	{
	}

	/// <summary>
	/// Gets/Sets the customized name for the property
	/// </summary>
	/// <value>The name.</value>
	public string Name { get; set; }
}
