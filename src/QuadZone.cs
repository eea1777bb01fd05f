/// <summary>
/// A connected region of open leaves in a QuadNavTree. Two points can reach each other when their
/// leaves' zones carry the same Id; merging regions points one zone at the other's Id.
/// </summary>
public class QuadZone
{
	public int Id { get; private set; }

	public QuadZone(QuadNavTree a_tree)
	{
		Id = a_tree.GetNewZoneId();
		a_tree.Zones.Add(this);
	}

	public void ReassignTo(QuadZone a_zone)
	{
		Id = a_zone.Id;
	}
}
