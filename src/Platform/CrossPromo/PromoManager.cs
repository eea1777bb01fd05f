using UnityEngine;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

namespace Platform.CrossPromo
{
	/// <summary>
	/// Cross-promotion of the maker's other games. Initialize takes the template id of the promo
	/// configuration; no promotion is offered until the player accepts one, so the state starts
	/// at None.
	/// </summary>
	public class PromoManager : MonoSingleton<PromoManager>
	{
		protected override bool DestroyGameObjectOnQuit
		{
			get { return false; }
		}

		public int ConfigTemplateId { get; private set; }
		public PromotionState State { get; private set; }

		public void Initialize(int a_configTemplateId)
		{
			ConfigTemplateId = a_configTemplateId;
			State = PromotionState.None;
			Logger.LogStatus("CrossPromo", "Initialized with config " + a_configTemplateId);
		}
	}
}
