/*
 * Store item that grants blueprint pieces. Create gathers the pieces from GiftManager, shows them
 * together in BlueprintAddedWindow, refreshes the shop tab and returns ID. ID is the DJB hash of
 * Name, set in OnAfterDeserialize, so it reads 0 until deserialization has run.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject]
public class BlueprintCreator : Store.Creator {

	private uint m_id;

	public BlueprintCreator() {

	}

	public override Factory.ValidateStatus Validate() {

        return Factory.ValidateStatus.OK;
	}

	[JsonIgnore]
	public override bool CanRefund { get { return false; } }

	[JsonIgnore]
	public override uint ID { get { return m_id; } }

	[JsonIgnore]
	public string Type { get { return Name; } }

	public override object Create(int a_quantity, params object[] a_extraParameters) {

        List<GiftManager.GiftRewardData> blueprintData = new List<GiftManager.GiftRewardData>();

		if(UIPopupController.TutorialActive()) {
			blueprintData.AddRange(GiftManager.GetBlueprintTutorialPieces());
		} else {
			for (int i = 0; i < a_quantity;i++) {
				// The big rare chance grows with quantity: a quantity of 3 gives 0.3 per piece,
				// and 10 or more makes every piece big rare because Random.value never exceeds 1.
				// If that rarity yields nothing, the other rarity is tried.
				var n = (float)a_quantity / 10.0f;
				bool bigRare = (n > 0) && (UnityEngine.Random.value <= n);
				var data = GiftManager.GetBlueprintPiece(bigRare);
                if (data == null)
                {
                    data = GiftManager.GetBlueprintPiece(!bigRare);
                }
                if (data != null)
                {
                    Object.Destroy(data.UIElement);
                    blueprintData.Add(data);
                }
            }
		}

		BlueprintAddedWindow.OpenMultiple(blueprintData, null);

		ShopWindow.RefreshCurrentTab();

		return ID;
	}

	public override void OnAfterDeserialize() {
		m_id = HashAlgorithms.DJBHash(Name);
	}
}
