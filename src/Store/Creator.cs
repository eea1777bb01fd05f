using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Store
{
	/// <summary>
	/// Makes one kind of purchasable or rewarded thing (a currency, a monster, blueprint pieces)
	/// for a template ID. A Factory builds them; Create gives the player a_quantity of it. The extra
	/// parameters, when given, are the transaction type (string), the Accounting.Ledger.Reason and
	/// the game details (string) for the ledger.
	/// </summary>
	[JsonObject]
	public abstract class Creator
	{
		/// <summary>
		/// The template ID this creator makes.
		/// </summary>
		[JsonProperty]
		public string Name { get; set; }

		public abstract Factory.ValidateStatus Validate();

		[JsonIgnore]
		public virtual bool CanRefund { get { return false; } }

		[JsonIgnore]
		public virtual uint ID { get { return HashAlgorithms.DJBHash(Name); } }

		public abstract object Create(int a_quantity, params object[] a_extraParameters);

		/// <summary>
		/// Reads the base fields ("Name") and then runs OnAfterDeserialize. False when the name is
		/// missing.
		/// </summary>
		public virtual bool FromJSON(JObject a_object)
		{
			if (a_object == null)
			{
				return false;
			}
			Name = a_object.Value<string>("Name");
			OnAfterDeserialize();
			return !string.IsNullOrEmpty(Name);
		}

		public virtual void OnAfterDeserialize()
		{
		}

		protected static T ExtraParameter<T>(object[] a_parameters, int a_index, T a_default)
		{
			if (a_parameters != null && a_index < a_parameters.Length && a_parameters[a_index] is T)
			{
				return (T)a_parameters[a_index];
			}
			return a_default;
		}

		public override string ToString()
		{
			return GetType().Name + "[" + Name + "]";
		}
	}
}
