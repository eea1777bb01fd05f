/*
 * Store item that buys the single monster named by m_monsterName, which FromJSON reads after the
 * base fields. Create sends that player monster's purchase request and returns ID. ID is the
 * TemplateID component on the monster's character prefab.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject]
public class MonsterCreator : Store.Creator {

	[JsonProperty]
	private string m_monsterName;

	public MonsterCreator() {}

	public override Factory.ValidateStatus Validate() {        
		return Factory.ValidateStatus.OK;
	}

	[JsonIgnore]
	public override bool CanRefund { get { return false; } }

	[JsonIgnore]
	public override uint ID {
		get {

			// With a live client and player data, the name is looked up among the player's monster
			// instances; otherwise it is looked up among static templates. If either lookup finds
			// nothing, ID is 0.
			if (BaseClient.HasInstance && MonsterClient.Instance.PlayerDataManager != null) {
				MonsterDataInstance userMonster = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(m_monsterName);
				if(userMonster != null) {
					TemplateID templateID = userMonster.MonsterDataTemp.m_characterRef.GetComponent<TemplateID>();
					return (uint)templateID;
				}
			} else {
				MonsterDataTemplate data = MonsterClientUtility.GetMonsterDataTemplate(m_monsterName);
				if(data != null) {
					return (uint)(data.m_characterRef.GetComponent<TemplateID>());
				}
			}

			return 0;
		}
	}
	
	[JsonIgnore]
	public string Type { get { return Name; } }

	public override object Create(int a_quantity, params object[] a_extraParameters) {

		MonsterDataInstance monster = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(m_monsterName);
		monster.PurchaseRequest();

		return ID;
	}

	public override bool FromJSON(JObject a_object)
	{
		// If the base fields fail to load, the monster name is never read.
		if(!base.FromJSON(a_object))
		{
			return false;
		}


		m_monsterName = a_object.Value<string>("m_monsterName");


		return true;
	}
}
