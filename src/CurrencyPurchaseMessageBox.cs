/*
 * Static helpers that check, confirm and carry out purchases paid with the player's in-game
 * resources or through the store. The DoPurchaseWithConfirmation overloads only open a yes/no box
 * or a purchase box. Each passes the matching DoPurchase overload as the confirm action, so
 * nothing is charged until the player confirms. One DoPurchase path deducts basic or premium
 * resources locally and saves them. The other sends the item's sku to Store.Purchasing and reports
 * the response later. Both paths first run CanAfford and, when it fails, send the player toward
 * the shop page for that currency.
 */
using UnityEngine;
using System;
using Platform.Utility;
using Platform.Logging;
using Store;

internal class CurrencyPurchaseMessageBox : MonoBehaviour
{
    /// <summary>
    /// Real currency always passes, leaving payment to the store call. For other types the cost
    /// must not exceed the count held, so a cost of 100 passes with exactly 100 held and fails with
    /// 99.
    /// </summary>
    public static bool CanAfford(int a_cost, PlayerDataManager.ResourceType a_resourceType)
    {
		if (a_resourceType == PlayerDataManager.ResourceType.REAL_CURRENCY)
		{
			return true;
		}

        int currentResource = MonsterClient.Instance.PlayerDataManager.GetResourceCount(a_resourceType);
        return a_cost <= currentResource;
    }

    /// <summary>
    /// Only RESOURCE_BASIC maps to the basic currency label; every other type, real currency
    /// included, gets the premium label.
    /// </summary>
    public static string GetStringForCurrency(PlayerDataManager.ResourceType a_resourceType)
    {
        ClientConstants constants = MonsterClient.Instance.ClientConstants;
        return (a_resourceType != PlayerDataManager.ResourceType.RESOURCE_BASIC) ?
            constants.m_premiumCurrencyString.Text : constants.m_basicCurrencyString.Text;
    }

    /// <summary>
    /// Adds the amount and then calls SaveResourceData for that type, so the grant is written out
    /// in the same call.
    /// </summary>
    public static void GiveResource(PlayerDataManager.ResourceType a_resourceType, int a_amount, uint a_templateID, string a_reason, string a_transType, string a_saleType)
    {
        MonsterClient.Instance.PlayerDataManager.AddResource(a_resourceType, a_amount, a_templateID, a_reason, a_transType, a_saleType);
        MonsterClient.Instance.PlayerDataManager.SaveResourceData(a_resourceType);
    }

    /// <summary>
    /// Fills the localized message with the currency name and the cost, then delegates to the
    /// string overload; the cost shown is the same a_cost that is later charged.
    /// </summary>
    public static void DoPurchaseWithConfirmation(LocalizationText a_message, 
                                                    int a_cost,
                                                    int a_quantity,
                                                    PlayerDataManager.ResourceType a_resourceType, 
                                                    Action<Purchasing.Response> a_purchasedCallback,
                                                    EventDelegate.Callback a_cancelCallback,
                                                    Store.Item a_storeItem,
                                                    string a_reason)
    {
        L10N.MadlibBlock madlibs = new L10N.MadlibBlock();
        madlibs.AddArg<string>(Constants.TOKEN_CURRENCY, GetStringForCurrency(a_resourceType));
        madlibs.AddArg<int>(Constants.TOKEN_COUNT, a_cost);

        DoPurchaseWithConfirmation(a_message.GetStringWithFormat(madlibs), a_cost, a_quantity, a_resourceType, a_purchasedCallback, a_cancelCallback, a_storeItem, a_reason);
    }

    /// <summary>
    /// Nothing is charged while the box is open; the purchase runs only from the yes action, and
    /// a_cancelCallback is passed as the box's other action.
    /// </summary>
    public static void DoPurchaseWithConfirmation(string a_message, 
                                                    int a_cost,
                                                    int a_quantity,
                                                    PlayerDataManager.ResourceType a_resourceType, 
                                                    Action<Purchasing.Response> a_purchasedCallback,
                                                    EventDelegate.Callback a_cancelCallback,
                                                    Store.Item a_storeItem,
                                                    string a_reason)
    {
        ClientConstants constants = MonsterClient.Instance.ClientConstants;
        MessageBox.OpenYesNoMessageBox(constants.m_confirmPurchaseTitle.Text, 
                                        a_message, false, 
        () => DoPurchase(a_cost, a_quantity, a_resourceType, a_purchasedCallback, a_storeItem, a_reason),
		a_cancelCallback);
    }

    /// <summary>
    /// Purchase-box variant for local resources: the confirm action uses the ledger-based
    /// DoPurchase with its default of prompting on low funds.
    /// </summary>
    public static void DoPurchaseWithConfirmation(MessageBox.PurchaseBoxData a_purchaseBoxData,
                                                    int a_cost,
                                                    int a_quantity,
                                                    PlayerDataManager.ResourceType a_resourceType, 
                                                    EventDelegate.Callback a_purchasedCallback,
                                                    EventDelegate.Callback a_cancelCallback,
                                                    uint a_templateId,
                                                    Accounting.Ledger.ItemType a_type)
    {
        MessageBox.OpenPurchaseMessageBox(a_purchaseBoxData, () => DoPurchase(a_cost, a_quantity, a_resourceType, a_purchasedCallback, a_templateId, a_type), a_cancelCallback);
    }


    /// <summary>
    /// Same store-item flow as the string overload above, but it uses a purchase box and returns
    /// the opened MessageBox to the caller.
    /// </summary>
    public static MessageBox DoPurchaseWithConfirmation(MessageBox.PurchaseBoxData a_purchaseBoxData,
                                                    int a_cost, 
                                                    int a_quantity,
                                                    PlayerDataManager.ResourceType a_resourceType, 
                                                    Action<Purchasing.Response> a_purchasedCallback,
                                                    EventDelegate.Callback a_cancelCallback,
                                                    Store.Item a_storeItem,
                                                    string a_reason)
    {
        return MessageBox.OpenPurchaseMessageBox(a_purchaseBoxData, () => DoPurchase(a_cost, a_quantity, a_resourceType, a_purchasedCallback, a_storeItem, a_reason), a_cancelCallback);
    }

    /// <summary>
    /// Returns false without charging when the cost can't be afforded. Otherwise it deducts premium
    /// or basic resources, saves them, runs the callback, plays the confirm sound and returns true.
    /// Any other type that passes CanAfford, such as real currency, is not deducted here but still
    /// gets the callback and sound.
    /// </summary>
    public static bool DoPurchase(int a_cost, int a_quantityPurchased, PlayerDataManager.ResourceType a_resourceType, EventDelegate.Callback a_purchasedCallback,
                                    uint a_templateId, Accounting.Ledger.ItemType a_type, bool a_promptIfNotEnough = true, EventDelegate.Callback a_cancelNotEnoughCallback = null)
    {
        if (!CanAfford(a_cost, a_resourceType))
        {

            // Every type except RESOURCE_BASIC opens the premium currency page.
            string pageToOpen = a_resourceType != PlayerDataManager.ResourceType.RESOURCE_BASIC ? "PremiumCurrency" : "BasicCurrency";

            if (a_promptIfNotEnough)
            {
                // Shortfall passed to the low-funds box, for example a cost of 150 with 100 held
                // gives 50. The box's confirm action opens the shop page, and
                // a_cancelNotEnoughCallback is its cancel action.
                int amountStillNeeded = a_cost - MonsterClient.Instance.PlayerDataManager.GetResourceCount(a_resourceType);
                LowFundsMessageBox.Open(a_resourceType, amountStillNeeded,
                                        () => ShopWindow.OpenShop(pageToOpen),
                                         a_cancelNotEnoughCallback);
            }
            else
            {
                // With prompting turned off, the shop opens directly with no explanation box.
                ShopWindow.OpenShop(pageToOpen);
            }
            return false;
        }

		if (a_resourceType == PlayerDataManager.ResourceType.RESOURCE_PREMIUM ||
            a_resourceType == PlayerDataManager.ResourceType.RESOURCE_BASIC )
		{
	        // Passes "Sale" as the ledger label, and the save that follows writes the deduction
	        // out at once.
	        MonsterClient.Instance.PlayerDataManager.RemoveResource(a_resourceType, a_cost, a_quantityPurchased, a_templateId, a_type, true, "Sale");
	        MonsterClient.Instance.PlayerDataManager.SaveResourceData(a_resourceType);
		}

        if (a_purchasedCallback != null)
        {
            a_purchasedCallback();
        }

        AudioManager.Instance().Play("UI_Shop_PurchaseConfirm_Up");
        return true;
    }

    /// <summary>
    /// Store variant: on low funds it behaves like the ledger variant but also calls
    /// a_purchasedCallback with null, so callers must treat a null response as a failed attempt.
    /// When affordable it returns true as soon as the store request is sent, and the outcome
    /// arrives later in the response callback.
    /// </summary>
    public static bool DoPurchase(int a_cost, int a_quantityPurchased, PlayerDataManager.ResourceType a_resourceType, Action<Purchasing.Response> a_purchasedCallback, Store.Item a_storeItem, string a_reason, bool a_promptIfNotEnough = true, EventDelegate.Callback a_cancelNotEnoughCallback = null)
    {
        if (!CanAfford(a_cost, a_resourceType))
        {
            string pageToOpen = a_resourceType != PlayerDataManager.ResourceType.RESOURCE_BASIC ? "PremiumCurrency" : "BasicCurrency";

            if (a_promptIfNotEnough)
            {
                int amountStillNeeded = a_cost - MonsterClient.Instance.PlayerDataManager.GetResourceCount(a_resourceType);
                LowFundsMessageBox.Open(a_resourceType, amountStillNeeded,
                                        () => ShopWindow.OpenShop(pageToOpen),
                                        a_cancelNotEnoughCallback);
            }
            else
            {
                ShopWindow.OpenShop(pageToOpen);
            }

            if (a_purchasedCallback != null)
            {
                a_purchasedCallback(null);
            }

            return false;
        }

        // Only a zero ResponseCode counts as success here. Success plays the confirm sound, and a
        // completed real-tender purchase also posts a "purchase" marketing event with the item's
        // cost. The caller's callback receives the response in every case, success or not.
        Store.Purchasing.Purchase(a_storeItem.sku, delegate(Store.Purchasing.Response a_response)
        {
            if(a_response.ResponseCode == 0)
            {
                if((a_response.Item.currency == Accounting.Currency.TenderType.Real) && (a_response.State == Store.Purchasing.State.Completed))
                {
                    // Cost is cast to float only for the marketing event.
                    float purchaseCost = (float)a_response.Item.cost;
                    MonoSingleton<MonsterMarketingManager>.Instance.PostEvent("purchase", purchaseCost, a_response.Item.currencyType);
                }

                AudioManager.Instance().Play("UI_Shop_PurchaseConfirm_Up");
            }

            if (a_purchasedCallback != null)
            {
                a_purchasedCallback(a_response);
            }
        });
        return true;
    }

}
