/// <summary>
/// Actor data carrying one saved flag, m_stopsCombo.
/// </summary>
public class ComboActionData : ExtendedActorData
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_stopsCombo;

	public ComboActionData()
	{
		
	}
}
