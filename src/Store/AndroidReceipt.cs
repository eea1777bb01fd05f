/*
 * Turns the purchase JSON from the native store into receipt fields and later writes them into a
 * WWWForm. The constructor branches on the uppercased store name. GOOGLE reads productId,
 * purchaseToken, packageName, orderId, developerPayload and purchaseState. AMAZON reads sku,
 * receiptId and isCanceled, and it takes the user ID from the third constructor argument. Any
 * other store leaves every field except the sku unset.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Security;
using System.Text;

namespace Store
{
	class AndroidReceipt : IReceipt
	{
		string			m_storeId;
		string			m_receiptId;
		string			m_packageName;
		string			m_sku;
		string			m_orderId;

		// information for Pending Purchases Prompt
		string			m_googleSupportId;

		// Amazon Only
		string			m_amazonUserId;
		bool			m_canceled;

		public AndroidReceipt(string a_sku, string a_purchaseData, string a_security)
		{
			// Uppercased so that the later comparisons with "GOOGLE" and "AMAZON" ignore the case
			// that OS.GetStoreName returns.
			m_storeId = OS.GetStoreName().ToUpper();

			m_sku = a_sku;

			if(m_storeId == "GOOGLE")
			{
				var json = JObject.Parse(a_purchaseData);

				string sku = json.Value<string>("productId");
				if(!sku.Equals(m_sku))
				{
					//this should never happen
				}

				// A missing token or package name becomes an empty string, so PopulateFormData
				// never adds a null field here. A missing orderId becomes the text
				// "AndroidSandbox".
				m_receiptId = json.Value<string>("purchaseToken");
				if(m_receiptId == null)
				{
					m_receiptId = string.Empty;
					Store.Catalog.LogStatus("AndroidReceipt found null data for m_receiptId");
				}

				m_packageName	= json.Value<string>("packageName");
				if(m_packageName == null)
				{
					m_packageName = string.Empty;
					Store.Catalog.LogStatus("AndroidReceipt found null data for m_packageName");
				}

				m_orderId = json.Value<string>("orderId");
				if(m_orderId == null)
				{
					m_orderId = "AndroidSandbox";
					Store.Catalog.LogStatus("AndroidReceipt found null data for m_orderId");
				}

				// Kept as it is, which may be null, for PromptToAcceptPending to compare with the
				// stored SupportID.
				m_googleSupportId = json.Value<string>("developerPayload");

				// The values 1 and 2 mark the receipt as canceled, and 0 or any other value does
				// not.
				int purchaseState = json.Value<int>("purchaseState");
				m_canceled = purchaseState == 1
						  || purchaseState == 2;
			}
			else if(m_storeId == "AMAZON")
			{
				var json = JObject.Parse(a_purchaseData);

				string sku = json.Value<string>("sku");
				if(!sku.Equals(m_sku))
				{
					//this should never happen
				}

				m_receiptId = json.Value<string>("receiptId");
				// For this store the third constructor argument carries the user ID instead of a
				// signature.
				m_amazonUserId = a_security;

				m_canceled = json.Value<bool>("isCanceled");
			}
		}

		/// <summary>
		/// Only storeId and receiptId are sent for every store. The other fields depend on the
		/// store, and an unrecognised store sends just these two.
		/// </summary>
		public void PopulateFormData(WWWForm a_formData)
		{			
			a_formData.AddField("storeId", m_storeId);
			a_formData.AddField("receiptId", m_receiptId);

			if(m_storeId == "GOOGLE")
			{
				a_formData.AddField("packageName", m_packageName);
				a_formData.AddField("productId", m_sku);
				a_formData.AddField("orderId", m_orderId);
			}
			else if(m_storeId == "AMAZON")
			{
				a_formData.AddField("userId", m_amazonUserId);
			}
		}

		///////////////////////////////////////////////////////////////////////
		// IReceipt Methods
		///////////////////////////////////////////////////////////////////////

		public string Sku
		{
			get { return m_sku; }
		}

		/// <summary>
		/// Not filled from the receipt JSON.
		/// </summary>
		public decimal Price{get;set;}

		public string CurrencyCode{get;set;}

		public string ReceiptToken
		{
			get { return m_receiptId; }
		}

		public bool IsCanceled
		{
			get { return m_canceled; }
		}

		/// <summary>
		/// Returns true when the stored SupportID differs from the receipt's payload. For example,
		/// stored "A" against payload "B" gives true. A null payload also gives true even when
		/// nothing is stored, because PlayerPrefs.GetString returns an empty string for a missing
		/// key. Other stores never prompt.
		/// </summary>
		public bool PromptToAcceptPending()
		{
			if(m_storeId == "GOOGLE") 
			{
				string localSupportID = PlayerPrefs.GetString("SupportID");
				return localSupportID != m_googleSupportId;
			}
			return false;
		}
	}
}
