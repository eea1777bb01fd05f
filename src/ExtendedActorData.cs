/// <summary>
/// Base for extra per-actor data; the default Initialize always reports success.
/// </summary>
public class ExtendedActorData
{
	//
	// Public instance methods
	//

	public virtual bool Initialize(ActorData a_parentActorData)
	{
		return true;
	}
}
