/*
 * Runs the in-game shop window. It is a single instance, built from a UI prefab and reached
 * through static open, query and refresh calls. Opening pauses a running game and waits for
 * pending real-money transactions before asking the server for the catalog. Once the catalog is
 * in, it builds one tab button per category and sets `m_initialized`. The open coroutines wait on
 * that flag before showing a tab. Showing a tab destroys the previous product buttons and builds
 * new ones. A nested manager polls timed products, refreshes their countdowns and rebuilds the tab
 * when one expires. While a purchase is pending, `m_pendingPurchase` blocks tab switches, product
 * clicks, new buys and closing.
 */
using Platform;
using Platform.Utility;
using Platform.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopWindow : MonoBehaviour
{
	/// <summary>
	/// Seconds allowed for the whole catalog load. The transaction wait and the catalog wait in
	/// UpdateCatalog share one start time, so if transactions take 10 seconds only 5 remain for the
	/// catalog.
	/// </summary>
	public const float CATALOG_TIMEOUT = 15.0f;

	public GameObject m_tabButtonPrefab;
	public GameObject m_productButtonPrefab;
	public UIGrid m_tabButtonsGrid;
	public UIGrid m_productsGrid;
	public UIScrollView m_productsScrollView;
	public UILabel m_labelSelectedDescription;
	public UILabel m_labelSelectedDescription2;
	public Transform m_selectedAbilitiesParent;
	public NGUITexture m_productButtonSelectedBg;
	public NGUITexture m_productButtonUnselectedBg;
	public LocalizationText m_purchasedText;
	public LocalizationText m_buyText;
	public LocalizationText m_claimPendingText;
	public LocalizationText m_freeText;
	public LocalizationText m_catalogUpdateFailedTitle;
	public LocalizationText m_catalogUpdateFailedText;
	public RenderTextureData m_cameraTextureData;
	public GlobalSoundGroup m_shopOpenedSound = new GlobalSoundGroup();

	private ShopTabData m_selectedTabData = null;
	private List<ShopTabData> m_tabDataList = new List<ShopTabData>();
	private ShopProductData m_selectedProductData = null;
	private List<ShopProductData> m_productDataList = new List<ShopProductData>();
	/// <summary>
	/// Number of monster product cameras placed on the current tab. DisplayShopTab resets it to 0
	/// and uses it to spread the cameras apart along x.
	/// </summary>
	private int m_cameraCount = 0;
	/// <summary>
	/// The one live window. It is set in CreateShopWindow and cleared in OnCloseShopButton, so
	/// IsOpen and the static calls act only while a window exists.
	/// </summary>
	private static ShopWindow sm_instance = null;
	/// <summary>
	/// Set only at the end of a successful UpdateCatalog. The open coroutines poll it each frame
	/// before they read categories or tab data.
	/// </summary>
	private bool m_initialized = false;

	/// <summary>
	/// Fraction of a grid cell width added as extra margin when a selected button is scrolled into
	/// view.
	/// </summary>
	public float m_showButtonFactor = 0.5f;
	/// <summary>
	/// Non-null from OnBuyButton until the purchase finishes or is cancelled. While set, tab and
	/// product clicks, further buys and closing are ignored.
	/// </summary>
	private ShopProductData m_pendingPurchase = null;

	private ProductExpirationManager m_productExpirationManager;

	/// <summary>
	/// Created lazily on first access. That first access also starts the manager's polling loop as
	/// a coroutine on this window, so StopAllCoroutines on close ends the loop.
	/// </summary>
	private ProductExpirationManager ExpirationManager
	{
		get
		{
			if (m_productExpirationManager == null)
			{
				m_productExpirationManager = new ProductExpirationManager();
				StartCoroutine(m_productExpirationManager.Update());
			}
			return m_productExpirationManager;
		}
	}

	/// <summary>
	/// Returns the existing window if one is open, so repeated opens reuse it. Otherwise it
	/// instantiates the prefab, attaches it to the UI camera, posts the open event when the client
	/// exists and runs Init, which starts the catalog load.
	/// </summary>
	private static ShopWindow CreateShopWindow()
	{
		if (sm_instance != null)
			return sm_instance;

		GameObject shopWindowObject = UIUtils.InstantiateFromString("UI/Shop/UI_ShopWindow", false);
		UIUtils.AttachToUICamera(shopWindowObject.transform);

		if (MonsterClient.HasInstance)
		{
			Platform.Utility.MonoSingleton<MonsterMarketingManager>.Instance.PostEvent("openShop");
		}

		sm_instance = shopWindowObject.GetComponent<ShopWindow>();
		sm_instance.Init();

		return sm_instance;
	}

	/// <summary>
	/// Every OpenShop variant creates or reuses the window and then runs an open coroutine. The
	/// coroutine waits for initialization, so the returned window may still be loading.
	/// </summary>
	public static ShopWindow OpenShop()
	{
		ShopWindow shopWindow = CreateShopWindow();
		Runnable.Run(sm_instance.OpenShopInternal());

		return shopWindow;
	}

	/// <summary>
	/// Waits for the tab buttons to exist, then shows the first category and selects its first
	/// product. An empty or null category list gives a null category, which DisplayShopTab ignores.
	/// </summary>
	IEnumerator OpenShopInternal()
	{
		while (m_initialized == false)
			yield return null;

		List<Store.ItemCategory> categories = Store.Catalog.GetCategories();
		Store.ItemCategory displayCategory = (categories != null && categories.Count > 0) ? categories[0] : null;
		DisplayShopTab(displayCategory, true);
		StartTimerCoroutine();
	}

	/// <summary>
	/// Picks the first category whose name contains `a_categoryType`, ignoring case. For example,
	/// "premium" matches "PremiumCurrency". With no match it stays on the first category. If a
	/// monster is given, it is then selected among that tab's products.
	/// </summary>
	IEnumerator OpenShopInternal(string a_categoryType, MonsterDataTemplate a_monster)
	{
		while (m_initialized == false)
			yield return null;

		List<Store.ItemCategory> categories = Store.Catalog.GetCategories();
		Store.ItemCategory pickedCategory = (categories != null && categories.Count > 0) ? categories[0] : null;

		if (pickedCategory != null)
		{
			string categoryUpper = a_categoryType.ToUpper();
			foreach (Store.ItemCategory cat in categories)
			{
				if (cat.name.ToUpper().Contains(categoryUpper))
				{
					pickedCategory = cat;
					break;
				}
			}
		}

		DisplayShopTab(pickedCategory, true);
		StartTimerCoroutine();

		if (a_monster != null)
			SelectProduct(a_monster);
	}

	/// <summary>
	/// Opens on the first category whose sku list contains `a_sku` and then selects that product.
	/// An empty sku or no match logs an error and falls back to the first category, and the product
	/// selection runs only for a non-empty sku.
	/// </summary>
	IEnumerator OpenShopInternal(string a_sku)
	{
		while (m_initialized == false)
			yield return null;

		bool validSku = string.IsNullOrEmpty(a_sku) == false;

		List<Store.ItemCategory> categories = Store.Catalog.GetCategories();
		Store.ItemCategory firstCategory = (categories != null && categories.Count > 0) ? categories[0] : null;
		Store.ItemCategory pickedCategory = null;

		if (firstCategory != null)
		{
			if (validSku == true)
			{
				foreach (Store.ItemCategory cat in categories)
				{
					if (cat != null && cat.skus.Contains(a_sku))
					{
						pickedCategory = cat;
						break;
					}
				}
			}
		}

		if (pickedCategory == null || validSku == false)
		{
			Platform.Logging.Logger.LogError("ShopWindow", "Unable to find a shop category that has sku[" + a_sku + "]");
			pickedCategory = firstCategory;
		}

		DisplayShopTab(pickedCategory, true);
		StartTimerCoroutine();

		if (validSku == true)
			SelectProduct(a_sku, true);
	}

	/// <summary>
	/// Starts no timer itself. It hands the tab list to the expiration manager, and the first use
	/// of ExpirationManager starts the polling loop.
	/// </summary>
	void StartTimerCoroutine()
	{
		ExpirationManager.m_tabDataList = m_tabDataList;
	}

	public static ShopWindow OpenShop(string a_categoryType, MonsterDataTemplate a_monster = null)
	{
		ShopWindow shopWindow = CreateShopWindow();
		Runnable.Run(sm_instance.OpenShopInternal(a_categoryType, a_monster));

		return shopWindow;
	}

	public static ShopWindow OpenShopToItem(string a_sku)
	{
		ShopWindow shopWindow = CreateShopWindow();
		Runnable.Run(sm_instance.OpenShopInternal(a_sku));

		return shopWindow;
	}

	public static bool IsOpen()
	{
		return (sm_instance != null);
	}

	public static bool IsLoaded()
	{
		return IsOpen() && sm_instance.m_initialized;
	}

	/// <summary>
	/// Called after a purchase completes. It clears the pending state on both the window and the
	/// manager. An item whose `purchasable` is now 0 needs the tab rebuilt, because the rebuild
	/// filters out such items; otherwise only the existing buttons are refreshed in place.
	/// </summary>
	public static void OnProductPurchased(ShopProduct a_product)
	{
		if (IsOpen() == false)
			return;

		sm_instance.m_pendingPurchase = null;
		sm_instance.ExpirationManager.ClearPendingBuy();

		if (a_product.StoreItem.purchasable == 0)
			sm_instance.DisplayShopTab(sm_instance.m_selectedTabData.m_category, false, true);
		else
			RefreshCurrentTab();

		MonsterClient.Instance.RemoveLoadingAnim();
	}

	/// <summary>
	/// Pauses a running game so it stays frozen while the shop is open; OnCloseShopButton unpauses
	/// it with the same check.
	/// </summary>
	void Init()
	{
        Store.Catalog.LogStatus("ShopWindow::Init");
		if (MonsterClient.Instance != null && MonsterClient.Instance.GameManager != null && MonsterClient.Instance.GameManager.IsGameStarted())
			BaseClient.Instance.Pause();

		StartCoroutine(UpdateCatalog());
	}

	/// <summary>
	/// Shows the loading animation, waits until no real transactions are in progress and then
	/// requests the catalog. Either wait that runs past CATALOG_TIMEOUT closes the window through
	/// CloseTimeout. After loading, it creates one tab button per category, registers the
	/// back-button handler and sets `m_initialized` last.
	/// </summary>
	IEnumerator UpdateCatalog()
	{
        Store.Catalog.LogStatus("ShopWindow::UpdateCatalog");
		MonsterClient.Instance.DisplayLoadingAnim();
		
		UIUtils.SetLabelText(gameObject, "label_free", m_freeText.Text);

		DateTime startTime = DateTime.UtcNow;

		while (Store.Purchasing.RealTransactionCount() > 0)
		{
            var elapsedTime = DateTime.UtcNow - startTime;
		    if (elapsedTime.TotalSeconds >= CATALOG_TIMEOUT)
		    {
		        CloseTimeout();
                yield break;
            }

		    yield return null;
		}

		// The catalog request goes out only after the transaction wait has ended.
		Store.Catalog.UpdateFromServer(LoginClient.Instance().GetCID());

		while (Store.Catalog.IsCatalogLoaded == false)
		{
		    var elapsedTime = DateTime.UtcNow - startTime;
		    if (elapsedTime.TotalSeconds >= CATALOG_TIMEOUT)
		    {
		        CloseTimeout();
                yield break;
            }
            
            yield return null;
		}

		MonsterClient.Instance.ShopManager.UpdateShopCatalog();
		MonsterClient.Instance.RemoveLoadingAnim();

		foreach (Store.ItemCategory category in Store.Catalog.GetCategories())
		{
			GameObject tabButton = Instantiate(m_tabButtonPrefab) as GameObject;
			UIUtils.SetParentKeepLocalTransform(tabButton.transform, m_tabButtonsGrid.transform);

			UITexture tabTexture = tabButton.GetComponentWithName<UITexture>("sprite_icon", true);
			if (tabTexture != null)
			{
				// A category icon that isn't loaded yet is filled in later by a coroutine that
				// shows the button's loading indicator meanwhile.
				if (category.icon != null)
					tabTexture.mainTexture = category.icon;
				else
					StartCoroutine(WaitForCategoryIcon(tabTexture, tabButton, category));
			}


			UIButton tabUIButton = tabButton.GetComponent<UIButton>();
			EventDelegate.Add(tabUIButton.onClick, OnTabButton);
			
			m_tabDataList.Add(new ShopTabData(tabButton, category));
            Store.Catalog.LogStatus("ShopWindow::UpdateCatalog cat-" + category);
		}

		SetDisabledTabs();
		m_tabButtonsGrid.Reposition();
		// Registered here and unregistered in OnCloseShopButton.
		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		AudioManager.Instance().Play(m_shopOpenedSound.m_soundGroup);
		StartTimerCoroutine();
		m_initialized = true;
	}

	/// <summary>
	/// Logs the timeout, replaces the loading animation with a failure message box and closes
	/// through the normal close path.
	/// </summary>
	private void CloseTimeout()
	{
	    Platform.Logging.Logger.LogError("ShopWindow", string.Format("Catalog hasn't loaded in {0} seconds, closing store", CATALOG_TIMEOUT));
        MonsterClient.Instance.RemoveLoadingAnim();
        MessageBox.OpenOkMessageBox(m_catalogUpdateFailedTitle.Text, m_catalogUpdateFailedText.Text);
        OnCloseShopButton();
    }

    /// <summary>
    /// Does nothing while a message box, low-funds box or free-gems window is open; otherwise it
    /// acts as the close button.
    /// </summary>
    public void OnAndroidBackButton(EventParticipant a_participant, Events a_event)
	{
		if (MessageBox.IsOpen() || LowFundsMessageBox.IsOpen() || FreeGemsWindow.IsOpen())
			return;

		OnCloseShopButton();
	}

	void SetDisabledTabs()
	{
		foreach (ShopTabData tabData in m_tabDataList)
		{
			//set to false to disable the category
			bool enableCategory = true;

			SetTabButtonEnabled(tabData.m_tabButton, enableCategory);
		}
	}

	/// <summary>
	/// Rebuilds the product strip for `a_category`. The same tab returns early unless
	/// `a_refreshContents` is set. A refresh keeps the selected product's name and the scroll
	/// position so it can restore both. Products that are expired or not purchasable are skipped. A
	/// tab that ends up with no buttons is removed and the shop reopens on the premium currency
	/// tab. A category with no products at all shows an error chosen from connectivity and store
	/// status.
	/// </summary>
	private void DisplayShopTab(Store.ItemCategory a_category, bool a_selectFirstProduct = false, bool a_refreshContents = false)
	{
	    Store.Catalog.LogStatus("ShopWindow::DisplayShopTab cat-" + a_category);
		
		if (a_category == null)
			return;

		// Scroll value captured before the rebuild. A refresh that finds a product to reselect
		// restores it, undoing ResetPosition below.
		float margin = m_productsScrollView.horizontalScrollBar.value;

		string productName = string.Empty;
		ShopProduct reselectProduct = null;

		if (m_selectedTabData != null)
		{
	        if (m_selectedTabData.m_category == a_category)
	        {
	            if (a_refreshContents == false)
	                return;

				if (m_selectedProductData != null)
					productName = m_selectedProductData.m_product.Name;
	        }
	        else
	        {
			    SetTabButtonSelection(m_selectedTabData.m_tabButton, false);
	        }

			// Destroys the old buttons and releases their render textures before the new ones are
			// built.
			ClearCurrentTabInfo();
		}

		if (MonsterClient.HasInstance == false)
		{
		    Platform.Logging.Logger.LogError("ShopWindow", "MonsterClient is invalid!");
			return;
		}

		if (MonsterClient.Instance.ShopManager == null)
		{
		    Platform.Logging.Logger.LogError("ShopWindow", "ShopManager is invalid!");
			return;
		}

		m_cameraCount = 0;

		List<ShopProduct> productsForTab = MonsterClient.Instance.ShopManager.GetProductsForTab(a_category.name);

		if (productsForTab != null && productsForTab.Count > 0)
		{
			foreach (ShopProduct product in productsForTab)
			{
				if (product == null)
					continue;

				// During the tutorial only the one sku named here is listed.
				if (UIPopupController.TutorialActive() && product.Sku != "com.selnodex.rad.blueprint.creepling_pack_triple")
					continue;

				if (product.IsExpired == true || product.StoreItem.purchasable <= 0)
				{
					// If the previously selected product is now gone, the button built just before
					// it becomes the reselect candidate. For example, with B selected in [A, B, C]
					// and B expired, A is reselected. If B was first, nothing is.
					if (product.Name == productName && m_productDataList.Count > 0)
						reselectProduct = m_productDataList[m_productDataList.Count - 1].m_product;

					continue;
				}

				if (m_productButtonPrefab == null)
				{
				    Platform.Logging.Logger.LogWarning("ShopWindow", "Product button prefab is invalid!");
					break;
				}

				// Each product gets its own button instance and camera. Monster products render
				// through that camera into a temporary texture; other products have the camera
				// disabled.
				GameObject productButton = Instantiate(m_productButtonPrefab) as GameObject; // the main gameobject for the product button

				if (productButton == null)
				{
				    Platform.Logging.Logger.LogWarning("ShopWindow", string.Format("Failed to create instance of {0}", ((m_productButtonPrefab != null) ? m_productButtonPrefab.name : "<null>")));
					break;
				}

				if (m_productsGrid != null)
					UIUtils.SetParentKeepLocalTransform(productButton.transform, m_productsGrid.transform);

				Camera productCam = productButton.GetComponentInChildren<Camera>();

				RenderTexture productTexture = null;

				if (product is MonsterProduct)
				{
					// The second monster's camera sits 300 units further along x and the third
					// 600, keeping each camera apart from the others.
					productCam.transform.position += new Vector3(300 * m_cameraCount, 0, 0);
					++m_cameraCount;
					
					// Render the product texture to a temp render texture
					UITexture renderTexture = productButton.GetComponentWithName<UITexture>("texture_model_render", true);

					// Temporary texture stored with the product data; ClearCurrentTabInfo releases
					// it when the tab is cleared.
					productTexture = m_cameraTextureData.GetTemporaryTexture();

					if (productCam)
					{
						productCam.targetTexture = productTexture;
						productCam.Render();
					}

					if (renderTexture)
						renderTexture.mainTexture = productTexture;
				}
				else
				{
					productCam.enabled = false; //if its not a monster product disable the camera rendering the model
				}

				ShopProductData productData = new ShopProductData(productButton, product, productTexture);
				UpdateProductButton(productData);
				
				UIButton productUIButton = productButton.GetComponentInChildren<UIButton>();
				if (productUIButton != null)
					EventDelegate.Set(productUIButton.onClick, OnProductButton);

				if (m_productDataList == null)
					m_productDataList = new List<ShopProductData>();
				
				m_productDataList.Add(new ShopProductData(productButton, product, productTexture));

				// Only on a refresh does a still-listed product with the remembered name become
				// the one to reselect.
				if(a_refreshContents == true && product.Name == productName)
					reselectProduct = product;
			}

			//If there are no products to display. Remove the tab and reopen the shop on the premium tab.
			if (m_productDataList.Count == 0)
			{
				// The tab is destroyed and forgotten. `m_selectedTabData` is cleared before
				// reopening, so the reopen's DisplayShopTab doesn't treat this as the current tab.
				// OpenShop reuses this window through CreateShopWindow.
				ShopTabData shopTabDataToRemove = GetTabData(a_category);
				m_tabDataList.Remove(shopTabDataToRemove);
				DestroyImmediate(shopTabDataToRemove.m_tabButton);
				m_tabButtonsGrid.Reposition();
				m_selectedTabData = null;
				OpenShop("PremiumCurrency");
				return;
			}
		}
		else
		{
			ClientConstants constants = MonsterClient.Instance.ClientConstants;
			string errorTitle = string.Empty;
			string errorText = string.Empty;

			// Error priority: no full mobile or Wi-Fi connection comes first, then a failed native
			// store status on the Google store, then a plain empty-category message.
			if (Reachability.CurrentStatus != ReachabilityStatus.Mobile_Full && Reachability.CurrentStatus != ReachabilityStatus.WiFi_Full)
			{
				errorTitle = constants.m_shopReachabilityErrorTitle.Text;
				errorText = constants.m_shopReachabilityErrorText.Text;
			}
			else if (OS.GetStoreName() == "Google" && Store.Catalog.NativeStatus == Store.Catalog.NativeStatusState.FAIL)
			{
				errorTitle = constants.m_shopGooglePlayErrorTitle.Text;
				errorText = constants.m_shopGooglePlayErrorText.Text;
			}
			else
			{
				errorTitle = constants.m_shopEmptyCategoryErrorTitle.Text;
				errorText = constants.m_shopEmptyCategoryErrorText.Text;
			}

			MessageBox.OpenOkErrorMessageBox(errorTitle, errorText);
		}

		if (m_productsGrid != null)
			m_productsGrid.Reposition();
		else
		    Platform.Logging.Logger.LogWarning("ShopWindow", "Products grid is invalid");

		if (m_productsScrollView != null)
			m_productsScrollView.ResetPosition();
		else
		    Platform.Logging.Logger.LogWarning("ShopWindow", "Products scroll view is invalid");
		
		m_selectedTabData = GetTabData(a_category);

		if (m_selectedTabData != null)
		    SetTabButtonSelection(m_selectedTabData.m_tabButton, true);
		else
		    Platform.Logging.Logger.LogWarning("ShopWindow", string.Format("Selected tab data is invalid: a_shopTab = {0}", ((a_category != null) ? a_category.ToString() : "<null>")));

		// The manager gets the same list object the window uses, so later clears and refills are
		// visible to it. UpdateProducts runs immediately so timers show without waiting for the
		// next poll.
		ExpirationManager.m_productTab = m_selectedTabData;
		ExpirationManager.m_productDataList = m_productDataList;
		ExpirationManager.UpdateProducts();

		if (a_refreshContents == true)
		{
			// If nothing could be reselected after a refresh, the first-product rule below picks a
			// product instead.
			if (reselectProduct == null)
				a_selectFirstProduct = true;
			else
			{
				m_productsScrollView.horizontalScrollBar.value = margin;
				SelectProduct(reselectProduct, false);
			}
		}
		
		if (a_selectFirstProduct && m_productDataList != null && m_productDataList.Count > 0)
		{
		    // No automatic selection during the tutorial.
		    if (UIPopupController.TutorialActive())
		        return;

		    // Selects the first product that is neither expired nor purchased; if none exists, the
		    // first non-expired one. For example, [expired, purchased, new] selects index 2, and
		    // [expired, purchased, purchased] selects index 1.
		    var selected = false;
		    var validProduct = int.MaxValue;

		    for (var idx = 0; idx < m_productDataList.Count; ++idx)
		    {
                var product = m_productDataList[idx].m_product;
                if (product.IsExpired)
                    continue;

                if (validProduct > idx)
                    validProduct = idx;

		        if (!product.Purchased)
		        {
		            SelectProduct(product);
                    
                    selected = true;
                    break;
                }
		    }

		    if (!selected && validProduct < int.MaxValue)
		        SelectProduct(m_productDataList[validProduct].m_product);
        }
	}

	/// <summary>
	/// Looks up the current tab's products again and selects the first non-expired monster product
	/// whose data object is this monster's game object. Nothing happens if no tab is selected.
	/// </summary>
	private void SelectProduct(MonsterDataTemplate a_monster)
	{
		Store.Catalog.LogStatus("ShopWindow::SelectProduct network-" + Reachability.CurrentStatus);
		Store.Catalog.LogNetwork();

		if (m_selectedTabData == null)
			return;

		List<ShopProduct> productsForTab = MonsterClient.Instance.ShopManager.GetProductsForTab(m_selectedTabData.m_category.name);

		foreach (ShopProduct product in productsForTab)
		{
			if (product.IsExpired == true)
				continue;

			MonsterProduct monsterProduct = product as MonsterProduct;

			if (monsterProduct != null && monsterProduct.m_monsterData == a_monster.gameObject)
			{
				SelectProduct(product);
				break;
			}
		}
	}

	/// <summary>
	/// Re-selecting the current product is a no-op. Otherwise the old button is deselected, and the
	/// description goes to the first label for monsters or the second label for other products,
	/// with the other label cleared. The abilities panel is filled or hidden. The button is found
	/// by product reference; if it isn't among the built buttons, none is highlighted.
	/// </summary>
	private void SelectProduct(ShopProduct a_product, bool a_center = false)
	{
		if (a_product == null)
			return;

		Store.Catalog.LogStatus("ShopWindow::SelectProduct prod-" + a_product.Name + " network-" + Reachability.CurrentStatus);
		Store.Catalog.LogNetwork();

		if (m_selectedProductData != null)
		{
			if (m_selectedProductData.m_product == a_product)
				return;

			SetProductButtonSelection(m_selectedProductData.m_productButton, false);
		}

		if (a_product is MonsterProduct)
		{
			m_labelSelectedDescription.text = UIUtils.ConvertNewLineCharacters(a_product.Description);
			m_labelSelectedDescription2.text = string.Empty;
		}
		else
		{
			m_labelSelectedDescription.text = string.Empty;
			m_labelSelectedDescription2.text = UIUtils.ConvertNewLineCharacters(a_product.Description);
		}

		SetSelectedMonsterData(a_product as MonsterProduct);
		m_selectedProductData = GetProductData(a_product);
		if (m_selectedProductData != null)
			SetProductButtonSelection(m_selectedProductData.m_productButton, true);
	}

	/// <summary>
	/// Selects the first non-expired product on the current tab whose sku matches exactly.
	/// </summary>
	private void SelectProduct(string a_sku, bool a_center = false)
	{
		if (m_selectedTabData == null)
			return;

		Store.Catalog.LogStatus("ShopWindow::SelectProduct sku-" + a_sku + " network-" + Reachability.CurrentStatus);
		Store.Catalog.LogNetwork();

		List<ShopProduct> productsForTab = MonsterClient.Instance.ShopManager.GetProductsForTab(m_selectedTabData.m_category.name);

		foreach (ShopProduct product in productsForTab)
		{
			if (product != null && !product.IsExpired && product.Sku == a_sku)
			{
				SelectProduct(product, a_center);
				break;
			}
		}
	}

	/// <summary>
	/// Refuses to close while a purchase is pending. Otherwise it unpauses a running game, stops
	/// every coroutine on this window, including the expiration loop and icon waits, and clears
	/// `sm_instance` so the next OpenShop builds a new window. It then unregisters the back button,
	/// schedules destruction and broadcasts the shop-closed event.
	/// </summary>
	public void OnCloseShopButton()
	{
	    Store.Catalog.LogStatus("ShopWindow::OnCloseShopButton m_pendingPurchase-" + m_pendingPurchase);

		if (m_pendingPurchase != null)
		{
		    return;
		}

		if (MonsterClient.Instance != null && MonsterClient.Instance.GameManager != null && MonsterClient.Instance.GameManager.IsGameStarted())
			BaseClient.Instance.Unpause();

		StopAllCoroutines();
		sm_instance = null;

		MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		UIUtils.DestroyAfter(gameObject);

		EventParticipant participant = new EventParticipant();
		EventManager.NotifyEventAll(Events.EVENT_ON_SHOP_CLOSED, participant);
	}

	public void OnTabButton()
	{
	    Store.Catalog.LogStatus("ShopWindow::OnTabButton m_pendingPurchase-" + m_pendingPurchase);

		if (m_pendingPurchase != null)
		    return;
		
		// UIButton.current is the button whose click is being handled; its game object is the tab
		// root stored in ShopTabData.
		ShopTabData tabButtonData = GetTabData(UIButton.current.gameObject);

		if (tabButtonData == null)
			return;

		if (m_selectedTabData != null && m_selectedTabData.m_category == tabButtonData.m_category)
			return;

		DisplayShopTab(tabButtonData.m_category, true);
    }

	public void OnProductButton()
	{
	    Store.Catalog.LogStatus("ShopWindow::OnProductButton m_pendingPurchase-" + m_pendingPurchase);

		if (m_pendingPurchase != null)
		    return;

		// The clickable UIButton is a child of the product root, so its parent is the object
		// stored in ShopProductData.
		GameObject productButton = UIButton.current.transform.parent.gameObject;
		ShopProductData productData = GetProductData(productButton);

		if (productData == null)
			return;

		SelectProduct(productData.m_product);
	}

	/// <summary>
	/// Clears any stale pending-buy record first, even when the buy is then refused. The pending
	/// purchase is set before the request is made, which blocks other clicks. The returned message
	/// box is kept so an expiring product can close it.
	/// </summary>
	private void OnBuyButton(ShopProductData a_productData)
	{
	    Store.Catalog.LogStatus("ShopWindow::OnBuyButton network-" + Reachability.CurrentStatus);

		ExpirationManager.ClearPendingBuy();

		if (a_productData == null || !a_productData.m_product.CanPurchase || m_pendingPurchase != null)
			return;

		SelectProduct(a_productData.m_product);
		m_pendingPurchase = a_productData;

		MonsterClient.Instance.DisplayLoadingAnim();
		MessageBox messageBox = MonsterClient.Instance.ShopManager.PurchaseProductRequest(a_productData.m_product, OnPurchaseRequest, OnCancelRequest);
		ExpirationManager.SetPendingBuy(a_productData.m_product, messageBox);
	}

	public void OnScrollBarChanged()
	{
	    Store.Catalog.LogStatus("ShopWindow::OnScrollBarChanged network-" + Reachability.CurrentStatus);
		AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_scrollBarChangedSound.m_soundGroup);
	}

	public void OnTapjoyButton()
	{
	    Store.Catalog.LogStatus("ShopWindow::OnTapjoyButton network-" + Reachability.CurrentStatus);
		FreeGemsWindow.Open();
	}

	/// <summary>
	/// `failedPurchase` is true for no pending purchase, a non-zero response code, or any product
	/// that is not a LockableProduct. Result dialogs appear only when it is true and no tutorial is
	/// active, so for non-lockable products a Success result still reaches the success box. The
	/// pending state is always cancelled and the web flush always runs.
	/// </summary>
	private void OnPurchaseRequest(Store.Purchasing.Response a_response)
	{
	    Store.Catalog.LogStatus("ShopWindow::OnPurchaseRequest resp-" + ((a_response != null) ? a_response.ToString() : "<null>"));

		bool failedPurchase = m_pendingPurchase == null || m_pendingPurchase.m_product == null || (a_response != null && a_response.ResponseCode != 0) || !(m_pendingPurchase.m_product is LockableProduct);

		ExpirationManager.CancelPendingBuy();

		if (failedPurchase == true && !UIPopupController.TutorialActive())
		{
			ClientConstants constants = MonsterClient.Instance.ClientConstants;
			Store.Purchasing.Result purchaseResult = Store.Purchasing.EvaluatePurchase(a_response);
			bool isRealPurchase = (a_response != null && a_response.Item != null && a_response.Item.currency == Accounting.Currency.TenderType.Real);

			switch (purchaseResult)
			{
			case Store.Purchasing.Result.Failed:
				// A failed purchase shows a dialog only for real-money items. A response state of
				// NONE is reported as a reachability error; any other state adds the state and
				// code to the failure text.
				if (isRealPurchase)
				{
					if (a_response.State == Store.Purchasing.ResponseState.NONE)
					{
						MessageBox.OpenOkErrorMessageBox(constants.m_deviceReachabilityErrorTitle.Text, constants.m_deviceReachabilityErrorText.Text);
					}
					else
					{
						L10N.MadlibBlock errorMessage = new L10N.MadlibBlock();
						errorMessage.AddArg("STATE", (int)a_response.State);
						errorMessage.AddArg("CODE", a_response.ResponseCode);
						MessageBox.OpenOkErrorMessageBox(constants.m_shopPurchaseFailedTitle.Text,
							constants.m_shopPurchaseFailedText.Text + "\n" + constants.m_purchaseErrorInfo.GetStringWithFormat(errorMessage));
					}
				}
				break;

			case Store.Purchasing.Result.Pending:
				MessageBox.OpenOkMessageBox(constants.m_shopPurchasePendingTitle.Text, constants.m_shopPurchasePendingText.Text);
				break;

			case Store.Purchasing.Result.Success:
				{
					// A successful real-money purchase marks the saved monetization data as a paid
					// user with ads off, creating that data if none exists, and rechecks remote
					// storage.
					if (isRealPurchase)
					{
						string cid = LoginClient.Instance().GetCID();
						MonetizationData data = MonetizationData.GetFromCID(cid) ?? new MonetizationData();
						data.PaidUser = true;
						data.ShowAds = false;
						data.SaveToStorage(cid);
						MonsterClient.Instance.PersistenceManager.RecheckEnableRemoteStorage();
					}
					MessageBox.OpenOkMessageBox(constants.m_shopPurchaseSuccessTitle.Text, constants.m_shopPurchaseSuccessText.Text);
				}
				break;
			}
		}

		PersistClient.Instance().FlushWeb();
	}

	private void OnCancelRequest()
	{
	    Store.Catalog.LogStatus("ShopWindow::OnCancelRequest");
		ExpirationManager.CancelPendingBuy();
	}

	/// <summary>
	/// Updates every built button in place without rebuilding the tab; it does nothing when no
	/// window is open.
	/// </summary>
	public static void RefreshCurrentTab()
	{
	    Store.Catalog.LogStatus("ShopWindow::RefreshCurrentTab");

		if (IsOpen() == false)
			return;

		//Update all product buttons
		foreach (ShopProductData productData in sm_instance.m_productDataList)
			sm_instance.UpdateProductButton(productData);
	}

	/// <summary>
	/// Brings one button in line with its product: name, model or icon, price and currency,
	/// strike-through price, purchase button, purchased ribbon, lock overlay, small icon, banner
	/// and selection background. The purchase handler is replaced with a lambda capturing this
	/// product data, so each refresh leaves only one handler.
	/// </summary>
	private void UpdateProductButton(ShopProductData a_productData)
	{
	    Store.Catalog.LogStatus("ShopWindow::UpdateProductButton");

		UIUtils.SetLabelText(a_productData.m_productButton, "label_item_name", a_productData.m_product.Name);
		
		UIUtils.SetGameObjectActive(a_productData.m_productButton, "texture_model_render", a_productData.m_product.Has3DModel);
		UIUtils.SetGameObjectActive(a_productData.m_productButton, "sprite_item_icon", !a_productData.m_product.Has3DModel);

		if (a_productData.m_product.Has3DModel)
		{
			// Display the product model
			DisplayProductModel(a_productData);
		}
		else
		{
			UITexture iconSprite = a_productData.m_productButton.GetComponentWithName<UITexture>("sprite_item_icon", true);

			if (iconSprite != null)
			{
				if (a_productData.m_product.StoreItem.icon != null)
				{
					iconSprite.mainTexture = a_productData.m_product.StoreItem.icon;
				}
				else
				{
					// Waits for the store item's image to load, with no timeout, and shows the
					// button's loading indicator meanwhile.
					StartCoroutine(WaitForItemIcon(iconSprite, a_productData.m_productButton, a_productData.m_product.StoreItem));
				}
			}
		}
		
		UIUtils.SetLabelText(a_productData.m_productButton, "label_cost", a_productData.m_product.SaleString);

		//Show the currency based on the item cost
		bool showCurrency = a_productData.m_product.CostIcon != null;
		UIUtils.SetGameObjectActive(a_productData.m_productButton, "sprite_currency", showCurrency);

		if (showCurrency == true)
			NGUITexture.SetSprite(a_productData.m_productButton, "sprite_currency", a_productData.m_product.CostIcon);

		//Show the strikethrough price
		bool showStrikeThrough = a_productData.m_product.HasStrikeThrough;

		Transform slashPrice = a_productData.m_productButton.GetComponentWithName<Transform>("SlashPrice", true);
		slashPrice.gameObject.SetActive(showStrikeThrough);

		if (showStrikeThrough)
		{
			UIUtils.SetLabelText(slashPrice.gameObject, "label_costStrike", a_productData.m_product.CostString);
			UIUtils.SetGameObjectActive(slashPrice.gameObject, "sprite_currencyStrike", showCurrency);

			if (showCurrency)
				NGUITexture.SetSprite(slashPrice.gameObject, "sprite_currencyStrike", a_productData.m_product.CostIcon);

			// The strike sprite is hidden here and turned back on by EnableStrikeThrough at the
			// end of the frame.
			Transform strikeSprite = slashPrice.gameObject.GetComponentWithName<Transform>("sprite_strike", true);
			strikeSprite.gameObject.SetActive(false);
			StartCoroutine(EnableStrikeThrough(strikeSprite));
		}

		//Show the purchase button if the player cannot get the item for free (starter kit)
		UIUtils.SetGameObjectActive(a_productData.m_productButton, "button_purchase", a_productData.m_product.CanPurchase);

		if (a_productData.m_product.CanPurchase)
		{
			UIButton purchaseButton = a_productData.m_productButton.GetComponentWithName<UIButton>("button_purchase", false);
			EventDelegate.Set(purchaseButton.onClick, () => { OnBuyButton(a_productData); });
			// The label reads the claim-pending text when the product is pending, and the buy text
			// otherwise.
			UIUtils.SetLabelText(a_productData.m_productButton, "label_button_text", !a_productData.m_product.IsPending ? m_buyText.Text : m_claimPendingText.Text);
		}
		

        //Show the purchased ribbon if the player has purchased the item
		UIUtils.SetGameObjectActive(a_productData.m_productButton, "ProductPurchased", a_productData.m_product.Purchased);
		
		if (a_productData.m_product.Purchased)
			UIUtils.SetLabelText(a_productData.m_productButton, "label_purchased", m_purchasedText.Text);

		//Show the lock overlay if the item is locked
		UIUtils.SetGameObjectActive(a_productData.m_productButton, "LockedParent", !a_productData.m_product.Unlocked);

		if (!a_productData.m_product.Unlocked)
			UIUtils.SetLabelText(a_productData.m_productButton, "label_locked", a_productData.m_product.LockedText);

		NGUITexture.SetSprite(a_productData.m_productButton, "sprite_selected_item_icon_small", a_productData.m_product.SelectedIconSmall);

		//Show any banners for the item
		ShopCatalogData.BannerData bannerData = a_productData.m_product.GetBanner;
		Transform bannerParent = a_productData.m_productButton.GetComponentWithName<Transform>("BannerParent", true);
		bannerParent.gameObject.SetActive(bannerData != null);

		if (bannerData != null)
		{
			NGUITexture.SetSprite(bannerParent.gameObject, "sprite_banner", bannerData.m_bannerIconRef);
			UIUtils.SetLabelText(bannerParent.gameObject, "label_banner", bannerData.GetBannerText(a_productData.m_product.StoreItem.banner));
		}
		
		// Compared by reference with the selected product data.
		bool selected = (m_selectedProductData != null && m_selectedProductData == a_productData);
		SetProductButtonSelection(a_productData.m_productButton, selected);
	}

	/// <summary>
	/// Turns the strike sprite back on only after the current frame has been rendered.
	/// </summary>
	IEnumerator EnableStrikeThrough(Transform a_strikeSprite)
	{
		yield return new WaitForEndOfFrame();

		a_strikeSprite.gameObject.SetActive(true);
	}

	/// <summary>
	/// Spawns the monster model under the button's camera only when the spawn point has no children
	/// yet, so repeated refreshes don't add more models. It then places the spawn point using the
	/// idle camera data of tier 1 for that monster.
	/// </summary>
	private void DisplayProductModel(ShopProductData a_productData)
	{
	    Store.Catalog.LogStatus("ShopWindow::DisplayProductModel");

		MonsterProduct product = a_productData.m_product as MonsterProduct;

		if (product != null)
		{
			Transform productModelSpawnPoint = a_productData.m_productButton.GetComponentWithName<Transform>("model_spawn_point", false);

			if (productModelSpawnPoint.childCount == 0)
			{
				Camera productCam = a_productData.m_productButton.GetComponentInChildren<Camera>();
				ZoomView.SpawnMonsterModel(productCam.gameObject, product.m_monsterData.GetComponent<MonsterDataTemplate>(), 1);

				MonsterDataTemplate monsterDataTemplate = product.m_monsterData.GetComponent<MonsterDataTemplate>();
				MonsterDataInstance monsterDataInstance = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterDataTemplate);
				MonsterTierData monsterTierData = monsterDataInstance.GetTierData(1);

				productModelSpawnPoint.localPosition = monsterTierData.m_idleCameraData.m_characterPostion;
				productModelSpawnPoint.localRotation = Quaternion.Euler(monsterTierData.m_idleCameraData.m_characterRotation);
			}
		}
	}

	/// <summary>
	/// Empties both description labels, hides the abilities panel, destroys every product button
	/// and releases each render texture before clearing the list and the selection.
	/// </summary>
	private void ClearCurrentTabInfo()
	{
        Store.Catalog.LogStatus("ShopWindow::ClearCurrentTabInfo");

		m_labelSelectedDescription.text = string.Empty;
		m_labelSelectedDescription2.text = string.Empty;

		m_selectedAbilitiesParent.gameObject.SetActive(false);

		foreach (ShopProductData productData in m_productDataList)
		{
			DestroyImmediate(productData.m_productButton);

			if (productData.m_productTexture != null)
				RenderTexture.ReleaseTemporary(productData.m_productTexture);
		}

		m_productDataList.Clear();
		m_selectedProductData = null;
	}

	/// <summary>
	/// This GetTabData and the three lookups after it scan linearly by reference, return the first
	/// match and return null if nothing matches.
	/// </summary>
	private ShopTabData GetTabData(GameObject a_tabButton)
	{
		foreach (ShopTabData tabData in m_tabDataList)
		{
			if (tabData.m_tabButton == a_tabButton)
				return tabData;
		}

		return null;
	}

	private ShopTabData GetTabData(Store.ItemCategory a_category)
	{
		foreach (ShopTabData tabData in m_tabDataList)
		{
			if (tabData.m_category == a_category)
				return tabData;
		}

		return null;
	}

	private ShopProductData GetProductData(ShopProduct a_product)
	{
		foreach (ShopProductData productData in m_productDataList)
		{
			if (productData.m_product == a_product)
				return productData;
		}

		return null;
	}

	private ShopProductData GetProductData(GameObject a_productButton)
	{
		foreach (ShopProductData productData in m_productDataList)
		{
			if (productData.m_productButton == a_productButton)
				return productData;
		}

		return null;
	}

	/// <summary>
	/// An enabled tab gets its collider on and its locked overlay off; a disabled tab gets the
	/// reverse.
	/// </summary>
	private void SetTabButtonEnabled(GameObject a_button, bool a_enabled)
	{
		BoxCollider boxCollider = a_button.GetComponent<BoxCollider>();
		boxCollider.enabled = a_enabled;

		UISprite lockedSprite = a_button.GetComponentWithName<UISprite>("sprite_locked_overlay", true);

		if (lockedSprite)
			lockedSprite.enabled = !a_enabled;
	}

	/// <summary>
	/// Replays the button's tweens, passing 2 when selected and 1 when not.
	/// </summary>
	private void SetTabButtonSelection(GameObject a_button, bool a_selected)
	{
		UIUtils.ReenableTweens(a_button, a_selected ? 2 : 1);
	}

	/// <summary>
	/// Swaps the button's normal sprite to the selected or unselected background sprite name. This
	/// happens only if the button has an item background sprite and a UIButton. A selected button
	/// is also scrolled into view.
	/// </summary>
	private void SetProductButtonSelection(GameObject a_button, bool a_selected, bool a_center = false)
	{		
		UISprite background = a_button.GetComponentWithName<UISprite>("sprite_item_background", true);

		if (background)
		{
			NGUITexture tex = a_selected ? m_productButtonSelectedBg : m_productButtonUnselectedBg;
			UIButton uiButton = a_button.GetComponentInChildren<UIButton>();

			if (uiButton)
			{
				uiButton.normalSprite = tex.spriteName;

				if (a_selected)
					SetProductButtonVisible(uiButton, a_center);
			}
		}
	}

	/// <summary>
	/// Scrolls the product strip so the button's parent is visible. If all content fits, the scroll
	/// value is reset to 0. With centering, the view moves by the item's x and is clamped to
	/// bounds. Otherwise the view shifts only when the item lies outside the visible range, adding
	/// `m_showButtonFactor` of a cell width as margin.
	/// </summary>
	private void SetProductButtonVisible(UIButton a_button, bool a_center = false)
	{
		if (a_button == null || m_productsGrid == null || m_productsScrollView == null)
			return;

		Transform t = a_button.gameObject.transform.parent;

		if (t == null)
			return;

		UIPanel productPanel = m_productsGrid.GetComponentInParent(typeof(UIPanel)) as UIPanel;
		if (productPanel == null)
			return;

		UIScrollBar scrollBar = m_productsScrollView.horizontalScrollBar as UIScrollBar;
		if (scrollBar == null)
			return;

		Bounds scrollBounds = m_productsScrollView.bounds;
		
		float scrollableWidth = scrollBounds.size.x;
		float visibleWidth = productPanel.GetViewSize().x;

		//If scroll bar not needed, don't do anything
		if (scrollableWidth <= visibleWidth)
		{
			m_productsScrollView.horizontalScrollBar.value = 0;
			return;
		}
		
		//If we should center the item, scroll the item to the middle
		if (a_center == true)
		{
			float x = t.localPosition.x;
			m_productsScrollView.MoveRelative(new Vector3(x, 0, 0));
			m_productsScrollView.RestrictWithinBounds(true);
		}
		else //Else, bring the button into the click-able window, if it's not already in there
		{
			float itemWidth = m_productsGrid.cellWidth;

			// Visible span and its start within the content, in content units. For example, width
			// 1000 with bar size 0.4 gives a span of 400, and a scroll value of 0.5 gives a start
			// of 0.5 × 600 = 300 and an end of 700.
			float visibleSize = scrollBar.barSize * scrollableWidth;

			float visibleStart = m_productsScrollView.horizontalScrollBar.value * (scrollableWidth - visibleSize);
			float visibleEnd = visibleStart + visibleSize;

			float start = t.localPosition.x;
			float end = start + itemWidth;

			if (start < visibleStart)
			{
				// Item left of view. With the example view, an item at 200 with width 100 and
				// factor 0.5 gives an offset of 100 + 50 = 150, a new start of 150 and a scroll
				// value of 150 / 600 = 0.25.
				float offset = (visibleStart - start) + itemWidth * m_showButtonFactor;
				SetProductButtonVisible_Calc((visibleStart - offset), scrollableWidth, visibleSize);
			}
			else if (end > visibleEnd)
			{
				// Item right of view. With the example view, an item at 750 ends at 850, so the
				// offset is -(150 + 50) = -200, the new start is 500 and the scroll value is about
				// 0.83.
				float offset = -((end - visibleEnd) + itemWidth * m_showButtonFactor);
				SetProductButtonVisible_Calc((visibleStart - offset), scrollableWidth, visibleSize);
			}
		}
	}

	/// <summary>
	/// Converts a desired visible start into a scroll value by dividing by the scrollable range and
	/// clamping to the 0 to 1 range.
	/// </summary>
	private void SetProductButtonVisible_Calc(float a_newX, float a_scrollableWidth, float a_visibleSize)
	{
		float currentValue = a_newX / (a_scrollableWidth - a_visibleSize);

		if (currentValue < 0.0f)
			currentValue = 0.0f;
		else if (currentValue > 1.0f)
			currentValue = 1.0f;

		m_productsScrollView.horizontalScrollBar.value = currentValue;
	}

	/// <summary>
	/// Passing null hides the abilities panel; a monster product fills both ability icons and
	/// texts.
	/// </summary>
	private void SetSelectedMonsterData(MonsterProduct a_monsterProduct)
	{
		if (a_monsterProduct == null)
		{
			m_selectedAbilitiesParent.gameObject.SetActive(false);
			return;
		}

		m_selectedAbilitiesParent.gameObject.SetActive(true);

		NGUITexture.SetSprite(m_selectedAbilitiesParent.gameObject, "sprite_ability1", a_monsterProduct.Ability1Icon);
		NGUITexture.SetSprite(m_selectedAbilitiesParent.gameObject, "sprite_ability2", a_monsterProduct.Ability2Icon);
		UIUtils.SetLabelText(m_selectedAbilitiesParent.gameObject, "label_ability1", a_monsterProduct.Ability1Text);
		UIUtils.SetLabelText(m_selectedAbilitiesParent.gameObject, "label_ability2", a_monsterProduct.Ability2Text);
	}

	/// <summary>
	/// Does nothing for a null texture or item. Otherwise it shows the loading indicator, asks the
	/// item to load its image and polls every frame until the icon exists, with no timeout. Closing
	/// the window stops it.
	/// </summary>
	IEnumerator WaitForItemIcon(UITexture a_texture, GameObject a_button, Store.Item a_item)
	{
		if (a_texture == null || a_item == null)
			yield break;

	    Store.Catalog.LogStatus("ShopWindow::WaitForItemIcon wait item-" + a_item.title);
		UIUtils.SetGameObjectActive(a_button, "LoadingIcon", true);
		a_item.LoadImage();

		while (a_item.icon == null)
		{
			yield return null;
		}

	    Store.Catalog.LogStatus("ShopWindow::WaitForItemIcon ready item-" + a_item.title);
		a_texture.mainTexture = a_item.icon;
		UIUtils.SetGameObjectActive(a_button, "LoadingIcon", false);
	}

	/// <summary>
	/// Same wait as WaitForItemIcon, for a category icon on a tab button.
	/// </summary>
	IEnumerator WaitForCategoryIcon(UITexture a_texture, GameObject a_button, Store.ItemCategory a_category)
	{
		if (a_texture == null || a_category == null)
			yield break;

	    Store.Catalog.LogStatus("ShopWindow::WaitForCategoryIcon wait item-" + a_category.name);
		UIUtils.SetGameObjectActive(a_button, "LoadingIcon", true);
		a_category.LoadImage();

		while (a_category.icon == null)
		{
			yield return null;
		}

	    Store.Catalog.LogStatus("ShopWindow::WaitForCategoryIcon ready item-" + a_category.name);
		a_texture.mainTexture = a_category.icon;
		UIUtils.SetGameObjectActive(a_button, "LoadingIcon", false);
	}

	/// <summary>
	/// Pairs a tab button with its category; tab clicks and category lookups go through this
	/// pairing.
	/// </summary>
	private class ShopTabData
	{
		public GameObject m_tabButton;
		public Store.ItemCategory m_category;

		public ShopTabData(GameObject a_tabButton, Store.ItemCategory a_category)
		{
			m_tabButton = a_tabButton;
			m_category = a_category;
		}
	}

	/// <summary>
	/// Pairs a product button with its product and the temporary render texture for monster
	/// products. The texture is null for other products.
	/// </summary>
	private class ShopProductData
	{
		public GameObject m_productButton;
		public ShopProduct m_product;

		public RenderTexture m_productTexture;

		public ShopProductData(GameObject a_productButton, ShopProduct a_product, RenderTexture a_productTexture)
		{
			m_productButton = a_productButton;
			m_product = a_product;
			m_productTexture = a_productTexture;
		}
	}

	private enum UIProductStatus
	{
		Locked,
		Available,
		Purchased
	}

	/// <summary>
	/// Polls every 0.24 seconds while the window lives. Each pass shows an alert on tabs that have
	/// a live timed product, updates countdown labels and rebuilds the shown tab when a timed
	/// product expires. It also tracks the pending buy so that buy can be cancelled if its product
	/// expires. Its lists are the window's own list objects.
	/// </summary>
	private class ProductExpirationManager
	{
		private bool m_stopped = false;

		private ShopProduct m_pendingProductBuy;
		private MessageBox m_pendingProductBuyMessageBox;

		public List<ShopTabData> m_tabDataList;
		public ShopTabData m_productTab = null;
		public List<ShopProductData> m_productDataList;

		public ProductExpirationManager()
		{}

		public void Stop()
		{
			m_stopped = true;
		}

		public void SetPendingBuy(ShopProduct a_pendingProductBuy, MessageBox a_pendingProductBuyMessageBox)
		{
			m_pendingProductBuy = a_pendingProductBuy;
			m_pendingProductBuyMessageBox = a_pendingProductBuyMessageBox;
		}

		/// <summary>
		/// Closes the purchase message box if one is open, forgets the pending buy, clears the
		/// window's pending purchase and removes the loading animation.
		/// </summary>
		public void CancelPendingBuy()
		{
			if (m_pendingProductBuyMessageBox != null)
			{
				m_pendingProductBuyMessageBox.Close();
			}

			ClearPendingBuy();
			sm_instance.m_pendingPurchase = null;
			MonsterClient.Instance.RemoveLoadingAnim();
		}

		public void ClearPendingBuy()
		{
			m_pendingProductBuy = null;
			m_pendingProductBuyMessageBox = null;
		}

		public IEnumerator Update()
		{
			Platform.Logging.Logger.LogStatus("ShopWindow", "Start expiration check in ProductExpirationData");

			var waitTime = new WaitForSeconds(0.24f);

			while (!m_stopped)
			{
				UpdateTabs();

				UpdateProducts();

				yield return waitTime;
			}

			Platform.Logging.Logger.LogStatus("ShopWindow", "Stop expiration check in ProductExpirationData");
		}

		private void UpdateTabs()
		{
			if (m_tabDataList == null)
				return;

			// A tab's alert shows when any of its products is timed and not yet expired.
			for (var idx = 0; idx < m_tabDataList.Count; ++idx)
			{
				var tabData = m_tabDataList[idx];
				var hasTimedItem = false;
				var productsForTab = MonsterClient.Instance.ShopManager.GetProductsForTab(tabData.m_category.name);

				if (productsForTab != null)
				{
					for (var p = 0; p < productsForTab.Count; p++)
					{
						var prod = productsForTab[p];
						if (prod.IsTimed && !prod.IsExpired)
						{
							hasTimedItem = true;
							break;
						}
					}
				}

				UIUtils.SetGameObjectActive(tabData.m_tabButton, "alert", hasTimedItem);
			}
		}

		public void UpdateProducts()
		{
			if (m_productDataList == null)
				return;

			// Walks the list from the end. An expiry rebuilds the tab only when the manager's tab
			// matches the window's selected tab by category name. Any pending buy for the expiring
			// product is cancelled first. Setting `idx` to Count then restarts the scan from the
			// end of the rebuilt list.
			for (var idx = m_productDataList.Count - 1; idx >= 0; idx--)
			{
				var productData = m_productDataList[idx];

				if (productData.m_product.IsTimed)
				{
					var span = productData.m_product.TimeRemaining;
					var shouldExpire = span < TimeSpan.Zero;

					if (shouldExpire)
					{
						Platform.Logging.Logger.LogStatus("ShopWindow", "Expiring " + productData.m_product.Name);

						if (sm_instance.m_selectedTabData != null && m_productTab != null && sm_instance.m_selectedTabData.m_category.name == m_productTab.m_category.name)
						{
							if (m_pendingProductBuy != null && m_pendingProductBuy.Name == productData.m_product.Name && m_pendingProductBuyMessageBox != null)
							{
								CancelPendingBuy();
							}

							AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_scrollBarChangedSound.m_soundGroup);
							sm_instance.DisplayShopTab(m_productTab.m_category, false, true);

							idx = m_productDataList.Count;
						}
					}
					else
					{
						// Days are shown only when non-zero, since format `#` drops a zero. For
						// example, 1 day 2:03:04 shows "1.02:03:04", and 5 minutes 9 seconds shows
						// "00:05:09".
						UIUtils.SetLabelText(productData.m_productButton, "label_timer",
							string.Format("{0:#}{1}{2:00}:{3:00}:{4:00}", span.Days, (span.Days > 0 ? "." : string.Empty), span.Hours, span.Minutes, span.Seconds));
					}

					UIUtils.SetGameObjectActive(productData.m_productButton, "Timer", !shouldExpire);
				}
				else
				{
					UIUtils.SetGameObjectActive(productData.m_productButton, "Timer", false);
				}
			}
		}
	}
}
