using Newtonsoft.Json.Linq;

/// <summary>
/// One item of a daily reward: a template ID, how many, and the creator that gives it.
/// </summary>
public class DailyReward
{
	public string TemplateId { get; private set; }
	public int Quantity { get; private set; }
	public Store.Creator Creator { get; private set; }

	/// <summary>
	/// Reads {"templateId", "quantity"}; null when the item has no template ID or the factory
	/// has no creator for it.
	/// </summary>
	public static DailyReward CreateRewardFromJson(Factory a_factory, JObject a_object)
	{
		string templateId = (a_object != null) ? a_object.Value<string>("templateId") : null;
		if (string.IsNullOrEmpty(templateId))
		{
			return null;
		}
		Store.Creator creator = (a_factory != null) ? a_factory.GetCreator(templateId) : null;
		if (creator == null)
		{
			Platform.Logging.Logger.LogWarning("DailyReward", "No creator for reward item " + templateId);
			return null;
		}
		DailyReward reward = new DailyReward();
		reward.TemplateId = templateId;
		reward.Quantity = a_object.Value<int?>("quantity") ?? 0;
		reward.Creator = creator;
		return reward;
	}
}
