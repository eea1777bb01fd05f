/*
 * Shared store types. The delegates and listener interfaces report integer response codes,
 * IReceipt describes one purchase, and two internal enums give the result codes for schema and
 * send operations. A catalog result arrives as a status plus a list of StoreData, and a purchase
 * arrives as a response plus an IReceipt.
 */
using System.Collections.Generic;
using Accounting;

namespace Store
{
    internal delegate void PurchaseCallback(int a_response, IReceipt a_receipt);

    internal enum eSchemaResponse
    {
        NEEDS_BACKEND,
        NEEDS_LOGIN,
        DATA_CORRUPTED,
        DATA_EMPTY
    }

    internal enum eSendResponse
    {
        SUCCEED,
        ERROR_SERVER,
        ERROR_JSON,
        ERROR_ACCOUNT,
    }

    /// <summary>
    /// A purchase receipt whose Price and CurrencyCode are settable; PopulateFormData writes its
    /// fields into a Unity WWWForm.
    /// </summary>
    public interface IReceipt
    {
        string Sku { get; }
        decimal Price { get; set; }
        string CurrencyCode { get; set; }
        void PopulateFormData(UnityEngine.WWWForm a_form);
        string ReceiptToken { get; }
        bool IsCanceled { get; }
        bool PromptToAcceptPending();
    }

    internal delegate void CatalogCallback(int a_status, List<StoreData> a_storeData);
    internal delegate void FulfillmentCallback(int a_response);

    internal interface ICatalogListener
    {
        void onCatalogList(int a_response, string a_jsonList);
    }

    internal interface IFulfillmentListener
    {
        void onOrderFilled(int a_response);
    }

    internal interface IPendingPurchasesListener
    {
        void onPurchased(int a_response, string a_sku, string a_purchaseData, string a_signature);
        void onFinished();
    }

    internal interface IPurchaseListener
    {
        void onPurchased(int a_response, string a_sku, string a_purchaseData, string a_signature);
    }

    internal interface IStartListener
    {
        void onStartFinished(int a_response);
    }
}
