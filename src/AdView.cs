/*
 * Forwards StartAds calls straight to FreeGemsWindow.Open, adding no logic of its own.
 */
using UnityEngine;

public class AdView : MonoBehaviour {

	public void StartAds()
	{
		FreeGemsWindow.Open();
	}
}
