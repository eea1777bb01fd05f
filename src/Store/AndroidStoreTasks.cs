/*
 * Bridges the store layer to a native Android purchasing singleton in Java. AndroidInterface
 * creates one task object per operation, and each task is an AndroidJavaProxy that passes itself
 * to the Java side as the listener. Start must run before Execute, because the listener methods
 * call Set on the wait handle that Start stores. Execute invokes the native method. The Java side
 * then calls a listener method such as onPurchased, which stores the result code and data in
 * fields and signals the handle. Callback later hands those stored results to the C# callback.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading;
using Platform.Logging;
using System.Linq;

namespace Store
{
	/// <summary>
	/// Interface to the Android version of the NativeIAP.
	/// </summary>
	class AndroidInterface : NativeStore.Interface
	{
		/// <summary>
		/// The Java class is looked up once, and CallFunction fetches its singleton through the
		/// static Instance method on every call.
		/// </summary>
		private static AndroidJavaClass		m_InAppPurchasing = new AndroidJavaClass("com.SelnoDex.iap.InAppPurchasing");
		private NativeStore.OnStarted	m_callback;

		public AndroidInterface()
		{
			Catalog.LogStatus("AndroidInterface::ctor");
			// Stays false until a start or resume listener reports response 0.
			Active = false;
		}

		public bool Active
		{
			get;
			set;
		}

		/// <summary>
		/// Only builds the task, and the native Start call happens when the task's Execute runs.
		/// </summary>
		public IStoreTask Start(NativeStore.OnStarted a_callback)
		{
			Catalog.LogStatus("AndroidInterface::Start");
			return new AndroidStartListener(this, a_callback);
		}

		public void Stop()
		{
			Catalog.LogStatus("AndroidInterface::Stop");
			CallFunction("Stop");
			Active = false;
		}
		
		public IStoreTask OnResume(NativeStore.OnStarted a_callback)
		{
			Catalog.LogStatus("AndroidInterface::OnResume");
			// Uses the same listener as Start, but with the resume flag set so that Execute calls
			// the native OnResume instead.
			return new AndroidStartListener(this, a_callback, true);
		}
		
		public void OnPause()
		{
			Catalog.LogStatus("AndroidInterface::OnPause");
			CallFunction("OnPause");
		}

		public IStoreTask GetCatalog(string[] a_skuList, CatalogCallback a_callback)
		{
			Catalog.LogStatus("AndroidInterface::GetCatalog skus-" + string.Join(", ", a_skuList));
			return new AndroidCatalog(a_skuList, a_callback);
		}

		public IStoreTask GetPendingPurchases(PurchaseCallback a_callback)
		{
			Catalog.LogStatus("AndroidInterface::GetPendingPurchases");
			return new AndroidPendingPurchases(a_callback);
		}

		public IStoreTask InitiatePurchase(string a_sku, string a_type, PurchaseCallback a_callback)
		{
			Catalog.LogStatus("AndroidInterface::InitiatePurchase sku-" + a_sku + " type-" + a_type);
			return new AndroidPurchase(a_sku, a_type, a_callback);
		}

		public IStoreTask FulfillPurchase(string a_token, FulfillmentCallback a_callback)
		{
			Catalog.LogStatus("AndroidInterface::FulfillPurchase");
			return new AndroidFulfillment(a_token, a_callback);
		}

		/// <summary>
		/// Every native call passes through here. The task object is usually the last argument, so
		/// that Java can call back into its proxy methods.
		/// </summary>
		public static void CallFunction(string a_fn, params object[] a_args)
		{
			Catalog.LogStatus("AndroidInterface::CallFunction fn-" + a_fn + " parms-" + string.Join(", ", a_args.Select(a_o=>a_o.ToString()).ToArray()));

			using (var jimpObj = m_InAppPurchasing.CallStatic<AndroidJavaObject>("Instance"))
			{
				// A local JNI frame is opened for the arguments plus the instance. PopLocalFrame
				// then releases the local references created while converting the arguments, so
				// they do not pile up over repeated calls.
				AndroidJNI.PushLocalFrame(a_args.Length+1);
				jimpObj.Call(a_fn, a_args);
				AndroidJNI.PopLocalFrame(System.IntPtr.Zero);
			}
		}
	}

	class AndroidStartListener : AndroidJavaProxy, IStartListener, Store.IStoreTask
	{
		AndroidInterface 				m_storeInterface;

		NativeStore.OnStarted			m_callback;
		EventWaitHandle 				m_finished;
		/// <summary>
		/// Stays -1 until onStartFinished arrives, so a Callback without a native reply leaves
		/// Active false.
		/// </summary>
		int 							m_response = -1;

		bool							m_resume = false;

		internal AndroidStartListener(AndroidInterface a_interface, NativeStore.OnStarted a_callback, bool a_resume = false)
		   :base("com.SelnoDex.iap.StartListener")
		{
			m_storeInterface	= a_interface;
			m_callback			= a_callback;
			m_resume = a_resume;
		}

		public void Start(EventWaitHandle a_finished)
		{
			Catalog.LogStatus("AndroidStartListener::Start");
			m_finished 		= a_finished;
		}
		public void Execute()
		{
			Catalog.LogStatus("AndroidStartListener::Execute");
			if(m_resume)
				AndroidInterface.CallFunction("OnResume", this);
			else
				AndroidInterface.CallFunction("Start", this);
		}		
		public void Callback()
		{
			Catalog.LogStatus("AndroidStartListener::Callback");

			// Only response 0 counts as a successful start or resume.
			m_storeInterface.Active = (m_response == 0);

			Platform.Logging.Logger.LogStatus(GetType().Name, "Callback");
			if(m_callback != null)
				m_callback();
		}

		public void onStartFinished(int a_response)
		{
			Catalog.LogStatus("AndroidStartListener::onStartFinished");
			m_response = a_response;
			// Relies on Start having already assigned m_finished.
			m_finished.Set();
		}

	}

	/// <summary>
	/// The AndroidCatalog is used to request the catalog from the native subsystems.
	/// It implements the IStoreTask.
	/// </summary>
	class AndroidCatalog : AndroidJavaProxy, ICatalogListener, Store.IStoreTask
	{
		CatalogCallback					m_callback;
		EventWaitHandle 				m_finished;
		string[]						m_skuList;
		List<StoreData>					m_storeData;
		int 							m_response;

		internal AndroidCatalog(string[] a_skuList, CatalogCallback a_callback)
		   :base("com.SelnoDex.iap.CatalogListener")
		{
			m_skuList = a_skuList;
			m_callback = a_callback;
		}
		public void Start(EventWaitHandle a_finished)
		{
			Catalog.LogStatus("AndroidCatalog::Start");
			m_finished 		= a_finished;
		}
		public void Execute()
		{
			Catalog.LogStatus("AndroidCatalog::Execute");

			// Passes the sku array together with this proxy as the listener.
			object[] args = { m_skuList, this };

			Catalog.LogStatus("AndroidCatalog::Execute skus-" + string.Join(", ", m_skuList));

			AndroidInterface.CallFunction("GetCatalog", args);
		}		
		public void Callback()
		{
			Catalog.LogStatus("AndroidCatalog::Callback resp-" + m_response);
			Platform.Logging.Logger.LogStatus(GetType().Name, "Callback");
			
			if(m_callback != null)
				m_callback(m_response, m_storeData);
		}

		public void onCatalogList(int a_response, string a_jsonList)
		{
			Catalog.LogStatus("AndroidCatalog::onCatalogList resp-" + a_response + " json-" + a_jsonList);
			Platform.Logging.Logger.LogStatus(GetType().Name, "onCatalogList");
			m_response = a_response;
			
			// m_storeData stays null when the response is nonzero or the JSON is empty, and
			// Callback then passes null to the callback.
			if(m_response == 0)
			{
				if(!string.IsNullOrEmpty(a_jsonList))
				{
					JsonSerializerSettings settings = new JsonSerializerSettings();
					settings.Converters.Add(new WebToPurchaseType());
					m_storeData = JsonConvert.DeserializeObject<List<StoreData>>(a_jsonList, settings);
					if(m_storeData != null)
					{
						Catalog.LogStatus("AndroidCatalog::onCatalogList skus-" + string.Join(", ", m_skuList));
					}
				}
				else
				{
					Platform.Logging.Logger.LogError(GetType().Name, "onCatalogList - a_jsonList is invalid");
				}
			}

			// The handle is signaled on every path, including errors, so a wait on it ends as soon
			// as the native side replies.
			m_finished.Set();
		}
	}

	/// <summary>
	/// The AndroidPurchase is used to request a purchase from the native subsystems.
	/// It implements the IStoreTask.
	/// </summary>
	class AndroidPurchase : AndroidJavaProxy, IPurchaseListener, Store.IStoreTask
	{
		EventWaitHandle 				m_finished;
		PurchaseCallback				m_callback;
		AndroidReceipt					m_receipt;
		int 							m_response;
		string							m_sku;
		string							m_type;
		string							m_supportID;

		internal AndroidPurchase(string a_sku, string a_type, PurchaseCallback a_callback)
		   :base("com.SelnoDex.iap.PurchaseListener")
		{
			m_sku = a_sku;
			m_type = a_type;
			m_callback = a_callback;
		}

		public void Start(EventWaitHandle a_finished)
		{
			m_finished 		= a_finished;
			// The stored SupportID is read at Start time and passed to the native InitiatePurchase
			// together with the sku and type.
			m_supportID		= PlayerPrefs.GetString("SupportID");
		}

		public void Execute()
		{
			object[] args = { m_sku, m_type, m_supportID, this };
			AndroidInterface.CallFunction("InitiatePurchase", args);
		}		

		public void Callback()
		{
			if(m_callback != null)
			{
				m_callback(m_response, m_receipt);
			}
		}

		public void onPurchased(int a_response, string a_sku, string a_purchaseData, string a_signature)
		{
			Platform.Logging.Logger.LogStatus(GetType().Name, "onPurchased");

			m_response	= a_response;	
			// A receipt is built only for response 0. Otherwise Callback passes a null receipt
			// along with the nonzero code.
			if(a_response == 0)
			{
				m_receipt	= new AndroidReceipt(a_sku, a_purchaseData, a_signature);
			}

			m_finished.Set();
		}
	}

	/// <summary>
	/// Collects receipts from repeated onPurchased calls until onFinished signals the handle.
	/// </summary>
	class AndroidPendingPurchases : AndroidJavaProxy, IPendingPurchasesListener, Store.IStoreTask
	{
		EventWaitHandle 				m_finished;
		PurchaseCallback				m_callback;
		List<AndroidReceipt>			m_receipt = new List<AndroidReceipt>();
		int 							m_response;
		
		internal AndroidPendingPurchases(PurchaseCallback a_callback)
		   :base("com.SelnoDex.iap.PendingPurchasesListener")
		{
			m_callback = a_callback;
		}
		
		public void Start(EventWaitHandle a_finished)
		{
			m_finished 		= a_finished;
		}
		public void Execute()
		{
			AndroidInterface.CallFunction("GetPendingPurchases", this);
		}		

		public void Callback()
		{
			if(m_callback != null)
			{
				// Each collected receipt goes out with code 0, and a final null receipt marks the
				// end. When there are no pending purchases, the callback sees only the null.
				for(int i=0; i<m_receipt.Count; ++i)
					m_callback(0, m_receipt[i]);

				m_callback(0, null);
			}
		}

		public void onPurchased(int a_response, string a_sku, string a_purchaseData, string a_signature)
		{
			Platform.Logging.Logger.LogStatus(GetType().Name, "onPurchased");

			// Nonzero responses are dropped without a record and do not end the task, because only
			// onFinished signals completion.
			if(a_response == 0)
			{
				m_receipt.Add(new AndroidReceipt(a_sku, a_purchaseData, a_signature));
			}
		}

		public void onFinished()
		{
			Platform.Logging.Logger.LogStatus(GetType().Name, "onFinished");
			m_finished.Set();
		}
	}

	/// <summary>
	/// The AndroidFulfillment is used to confirm a purchase with the native subsystems.
	/// It implements the IStoreTask.
	/// </summary>
	class AndroidFulfillment : AndroidJavaProxy, IFulfillmentListener, Store.IStoreTask
	{
		EventWaitHandle 				m_finished;
		FulfillmentCallback				m_callback;
		string							m_token;
		int 							m_response;

		internal AndroidFulfillment(string a_token, FulfillmentCallback a_callback)
		   :base("com.SelnoDex.iap.FulfillmentListener")
		{
			m_callback = a_callback;
			m_token	= a_token;
		}

		public void Start(EventWaitHandle a_task)
		{
			m_finished 		= a_task;
		}
		public void Execute()
		{
			object[] args = { m_token, this };
			AndroidInterface.CallFunction("FulfillPurchase", args);
		}		
		public void Callback()
		{	
			Platform.Logging.Logger.LogStatus(GetType().Name, "Callback");
			if(m_callback != null)
			{
				m_callback(m_response);
			}
		}		
		
		public void onOrderFilled(int a_result)
		{
			Platform.Logging.Logger.LogStatus(GetType().Name, "onOrderFilled");

			// The native result code reaches the FulfillmentCallback unchanged.
			m_response	= a_result;	
			m_finished.Set();
		}
	}
}
