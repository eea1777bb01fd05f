/*
 * Gives or takes an amount of one of the Exchange's currencies as a store creator. Validate
 * accepts only a currency the Exchange knows whose tender type is Virtual. Create fills a
 * PurchaseInfo from the optional extra parameters, applies the quantity as an add or a subtract,
 * and returns the new balance.
 */
using Accounting;
using Newtonsoft.Json;

namespace Store
{
	/// <summary>
	/// Gives an amount of a currency of the Exchange (Name is the currency ID, e.g. KI-RAD-BASIC-1).
	/// Create returns the new balance.
	/// </summary>
	[JsonObject]
	public class CurrencyCreator : Creator
	{
		public CurrencyCreator()
		{
		}

		public CurrencyCreator(string a_currencyId)
		{
			Name = a_currencyId;
		}

		public override Factory.ValidateStatus Validate()
		{
			Currency currency = Exchange.GetCurrency(Name);
			if (currency == null)
			{
				return Factory.ValidateStatus.UNKNOWN_TEMPLATE;
			}
			return currency.Type == Currency.TenderType.Virtual ? Factory.ValidateStatus.OK : Factory.ValidateStatus.INVALID;
		}

		[JsonIgnore]
		public override bool CanRefund { get { return true; } }

		public override object Create(int a_quantity, params object[] a_extraParameters)
		{
			// Create does not call Validate. An unknown currency gives null rather than a balance.
			Currency currency = Exchange.GetCurrency(Name);
			if (currency == null)
			{
				return null;
			}
			// Extra parameters are read by position: 1 is the ledger reason (Reward given as the
			// default), 0 the transaction type and 2 the game details (empty strings as defaults).
			PurchaseInfo info = new PurchaseInfo(ExtraParameter(a_extraParameters, 1, Ledger.Reason.Reward));
			info.templateId = ID;
			info.quantity = a_quantity;
			info.transactionType = ExtraParameter(a_extraParameters, 0, string.Empty);
			info.gameDetails = ExtraParameter(a_extraParameters, 2, string.Empty);
			if (a_quantity >= 0)
			{
				currency.Add(a_quantity, info);
			}
			else
			{
				currency.Subtract(a_quantity, info);
			}
			return currency.Balance;
		}
	}
}
