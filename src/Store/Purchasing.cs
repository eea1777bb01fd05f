using System;
using System.Collections;
using System.Collections.Generic;
using Accounting;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using UnityEngine;
using Logger = Platform.Logging.Logger;

namespace Store
{
	/// <summary>
	/// Buys catalogue items. A virtual item is paid from its Exchange currency (the sale price) and
	/// its products are given through the item factory at once. A real-money item is bought through
	/// the native store; its receipt is checked by the store server ("StoreURL" + validateReceipt),
	/// whose reply lists the products to give, and only then is the native purchase consumed. A
	/// paid purchase whose check could not be made stays pending on the device and is claimed by
	/// GetPendingPurchases or by buying the (Pending) item again.
	/// </summary>
	public static class Purchasing
	{
		public enum Result
		{
			Success,
			Pending,
			Failed
		}

		/// <summary>
		/// How far a purchase got: NONE (not started: unknown item, store not running, not enough
		/// currency), DECLINED (the native store did not take the payment), PAID (paid, receipt not
		/// checked yet), REFUSED (the server refused the receipt), COMPLETED (products given).
		/// </summary>
		public enum ResponseState
		{
			NONE,
			DECLINED,
			PAID,
			REFUSED,
			COMPLETED
		}

		/// <summary>
		/// Short names for the response states.
		/// </summary>
		public static class State
		{
			public const ResponseState None = ResponseState.NONE;
			public const ResponseState Declined = ResponseState.DECLINED;
			public const ResponseState Paid = ResponseState.PAID;
			public const ResponseState Refused = ResponseState.REFUSED;
			public const ResponseState Completed = ResponseState.COMPLETED;
		}

		/// <summary>
		/// ResponseCode values made here; other codes are the native store's (DECLINED) or the
		/// server's status (REFUSED).
		/// </summary>
		public const int RESPONSE_OK = 0;
		public const int RESPONSE_STORE_UNAVAILABLE = -1;
		public const int RESPONSE_ITEM_NOT_FOUND = -2;
		public const int RESPONSE_NOT_PURCHASABLE = -3;
		public const int RESPONSE_INSUFFICIENT_FUNDS = -4;
		public const int RESPONSE_NO_CONNECTION = -5;

		public class Response
		{
			public Response(int a_code, ResponseState a_state, Item a_item)
			{
				ResponseCode = a_code;
				State = a_state;
				Item = a_item;
			}

			public int ResponseCode { get; private set; }
			public ResponseState State { get; private set; }
			public Item Item { get; private set; }
			/// <summary>
			/// The server's reference for a checked real-money purchase.
			/// </summary>
			public string TransactionRef { get; internal set; }

			public override string ToString()
			{
				return string.Format("Purchase[{0} {1} code {2}]", Item != null ? Item.sku : "<none>", State, ResponseCode);
			}
		}

		const string SUBSYSTEM = "Purchasing";
		const string RUNNABLE = "Purchasing";

		private static int sm_realTransactions = 0;
		private static bool sm_started = false;

		public static IEnumerator Start()
		{
			Catalog.LogStatus("Purchasing::Start");
			sm_started = true;
			yield break;
		}

		public static void Stop()
		{
			Catalog.LogStatus("Purchasing::Stop");
			sm_started = false;
			sm_realTransactions = 0;
			Runnable.Stop(RUNNABLE);
		}

		/// <summary>
		/// Real-money purchases and receipt checks still running.
		/// </summary>
		public static int RealTransactionCount()
		{
			return sm_realTransactions;
		}

		/// <summary>
		/// Buys the catalogue item a_sku; a_callback gets the outcome (never null).
		/// </summary>
		public static void Purchase(string a_sku, Action<Response> a_callback)
		{
			Catalog.LogStatus("Purchasing::Purchase sku-" + a_sku);
			Item item = Catalog.GetItem(a_sku);
			if (!sm_started || item == null)
			{
				Finish(a_callback, new Response(sm_started ? RESPONSE_ITEM_NOT_FOUND : RESPONSE_STORE_UNAVAILABLE, ResponseState.NONE, item));
			}
			else if (item.purchasable <= 0 || item.availability == Item.Availability.NotAvailable)
			{
				Finish(a_callback, new Response(RESPONSE_NOT_PURCHASABLE, ResponseState.NONE, item));
			}
			else if (item.currency == Currency.TenderType.Real)
			{
				Runnable.Run(RealPurchase(item, a_callback), RUNNABLE);
			}
			else
			{
				VirtualPurchase(item, a_callback);
			}
		}

		public static Result EvaluatePurchase(Response a_response)
		{
			if (a_response == null)
			{
				return Result.Failed;
			}
			if (a_response.State == ResponseState.COMPLETED && a_response.ResponseCode == RESPONSE_OK)
			{
				return Result.Success;
			}
			return a_response.State == ResponseState.PAID ? Result.Pending : Result.Failed;
		}

		/// <summary>
		/// Claims the real-money purchases the native store holds as paid but not consumed.
		/// </summary>
		public static void GetPendingPurchases()
		{
			if (!NativeStore.Active)
			{
				return;
			}
			List<IReceipt> receipts = new List<IReceipt>();
			NativeStore.GetPendingPurchases(delegate(int a_response, IReceipt a_receipt)
			{
				if (a_receipt == null)
				{
					foreach (IReceipt receipt in receipts)
					{
						Runnable.Run(Claim(receipt, Catalog.GetItem(receipt.Sku), null), RUNNABLE);
					}
				}
				else if (a_response == 0 && !a_receipt.IsCanceled && !a_receipt.PromptToAcceptPending())
				{
					receipts.Add(a_receipt);
				}
			});
		}

		static void VirtualPurchase(Item a_item, Action<Response> a_callback)
		{
			Currency tender = Exchange.GetCurrency(a_item.currencyType);
			if (tender == null || !Exchange.CanAfford(a_item.currencyType, a_item.sale))
			{
				Finish(a_callback, new Response(RESPONSE_INSUFFICIENT_FUNDS, ResponseState.NONE, a_item));
				return;
			}
			PurchaseInfo info = new PurchaseInfo(Ledger.Reason.Purchase);
			info.itemType = Ledger.ItemType.GetItemType(a_item.sku);
			info.templateId = HashAlgorithms.DJBHash(a_item.sku);
			info.quantity = 1;
			info.transactionType = "Sale";
			info.gameDetails = a_item.sku;
			tender.Subtract(a_item.sale, info);
			GiveProducts(a_item.products, a_item.sku, a_item.currency.ToString());
			Finish(a_callback, new Response(RESPONSE_OK, ResponseState.COMPLETED, a_item));
		}

		static IEnumerator RealPurchase(Item a_item, Action<Response> a_callback)
		{
			sm_realTransactions++;
			IReceipt receipt = (a_item.availability == Item.Availability.Pending) ? a_item.pendingReceipt : null;
			if (receipt == null)
			{
				if (!NativeStore.Active)
				{
					sm_realTransactions--;
					Finish(a_callback, new Response(RESPONSE_STORE_UNAVAILABLE, ResponseState.NONE, a_item));
					yield break;
				}
				bool waiting = true;
				int code = RESPONSE_STORE_UNAVAILABLE;
				NativeStore.InitiatePurchase(a_item.sku, "inapp", delegate(int a_response, IReceipt a_receipt)
				{
					code = a_response;
					receipt = a_receipt;
					waiting = false;
				});
				while (waiting)
				{
					yield return null;
				}
				if (code != 0 || receipt == null || receipt.IsCanceled)
				{
					Logger.LogStatus(SUBSYSTEM, "Native purchase of " + a_item.sku + " not paid, code " + code);
					sm_realTransactions--;
					Finish(a_callback, new Response(code != 0 ? code : RESPONSE_STORE_UNAVAILABLE, ResponseState.DECLINED, a_item));
					yield break;
				}
			}
			receipt.Price = a_item.sale;
			receipt.CurrencyCode = a_item.currencyType;
			IEnumerator claim = Claim(receipt, a_item, a_callback);
			while (claim.MoveNext())
			{
				yield return claim.Current;
			}
			sm_realTransactions--;
		}

		/// <summary>
		/// Checks a paid receipt with the server; on acceptance gives the products the reply lists,
		/// consumes the native purchase and marks the item available again.
		/// </summary>
		static IEnumerator Claim(IReceipt a_receipt, Item a_item, Action<Response> a_callback)
		{
			sm_realTransactions++;
			string cid = LoginClient.Instance().GetCID();
			WWWForm form = new WWWForm();
			form.AddField("cid", cid ?? string.Empty);
			form.AddField("sku", a_receipt.Sku);
			form.AddField("price", a_receipt.Price.ToString(System.Globalization.CultureInfo.InvariantCulture));
			form.AddField("currencyCode", a_receipt.CurrencyCode ?? string.Empty);
			a_receipt.PopulateFormData(form);
			KIWWW.Request request = KIWWW.RequestContentsWithTransaction(ClientConfig.Instance().Get<string>("StoreURL") + "validateReceipt", cid, form);
			while (!request.isDone)
			{
				yield return null;
			}

			Response response;
			JObject reply = (request.Status == KIWWW.Status.Success) ? request.json : null;
			if (reply == null)
			{
				Logger.LogWarning(SUBSYSTEM, "Receipt check for " + a_receipt.Sku + " not made: " + request.Status);
				response = new Response(RESPONSE_NO_CONNECTION, ResponseState.PAID, a_item);
			}
			else if ((reply.Value<int?>("status") ?? -1) != 0)
			{
				int status = reply.Value<int?>("status") ?? -1;
				Logger.LogWarning(SUBSYSTEM, string.Format("Receipt for {0} refused: ({1}) {2}", a_receipt.Sku, status, reply.Value<string>("statusMessage")));
				response = new Response(status, ResponseState.REFUSED, a_item);
			}
			else
			{
				JObject result = reply.Value<JObject>("result") ?? new JObject();
				List<Product> products = new List<Product>();
				JArray items = result.Value<JArray>("items");
				if (items != null)
				{
					foreach (JToken product in items.Children())
					{
						if (product is JObject)
						{
							products.Add(Product.FromJObject((JObject)product));
						}
					}
				}
				GiveProducts(products, a_receipt.Sku, Currency.TenderType.Real.ToString());
				if (NativeStore.Active)
				{
					bool finalizing = true;
					NativeStore.FinalizePurchase(a_receipt.ReceiptToken, delegate(int a_response)
					{
						finalizing = false;
					});
					while (finalizing)
					{
						yield return null;
					}
				}
				if (a_item != null)
				{
					a_item.availability = Item.Availability.Available;
					a_item.pendingReceipt = null;
				}
				response = new Response(RESPONSE_OK, ResponseState.COMPLETED, a_item);
				response.TransactionRef = result.Value<string>("transRefNum");
			}
			sm_realTransactions--;
			Finish(a_callback, response);
		}

		static void GiveProducts(List<Product> a_products, string a_sku, string a_transactionType)
		{
			if (a_products == null)
			{
				return;
			}
			foreach (Product product in a_products)
			{
				Creator creator = (product != null) ? Manager.ItemFactory.GetCreator(product.itemId) : null;
				if (creator == null)
				{
					Logger.LogError(SUBSYSTEM, "No creator for product " + (product != null ? product.itemId : "<null>") + " of " + a_sku);
					continue;
				}
				creator.Create(product.quantity, a_transactionType, Ledger.Reason.Purchase, a_sku);
			}
		}

		static void Finish(Action<Response> a_callback, Response a_response)
		{
			Catalog.LogStatus("Purchasing::Finish " + a_response);
			if (a_callback != null)
			{
				a_callback(a_response);
			}
		}
	}
}
