using System;

/// <summary>
/// This attribute is used to indicate what property or value in the object or property
/// should be used as the displayName when sending snapshots and adding new entries to the ETL log.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
public class ETLDisplayNameAttribute : Attribute
{
	/// <summary>
	/// Initializes a new instance of the<see cref="ETLDisplayNameAttribute"/> class.
	/// </summary>
	public ETLDisplayNameAttribute()
	{
	}
}
