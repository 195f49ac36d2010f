// BILLING STAND-IN for the Unity IAP plug-in (UnityEngine.Purchasing and UnityEngine.Purchasing.Security).
// There is no store here and nothing is ever paid for: it answers UNPAID. UnityPurchasing.Initialize hands the
// listener the builder's products, none owned, each available, with metadata made from the product id;
// a purchase is answered on the next frame with OnPurchaseFailed(PaymentDeclined). Only a test may set
// UnityPurchasing.TestPurchasesGoThrough to let a purchase through to ProcessPurchase with a fake receipt.
// The receipt validator validates nothing (it throws IAPSecurityException); the tangles give empty data.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public interface IPurchasingModule
	{
	}

	public abstract class AbstractPurchasingModule : IPurchasingModule
	{
	}

	public enum FakeStoreUIMode
	{
		Default = 0,
		StandardUser = 1,
		DeveloperUser = 2
	}

	public class StandardPurchasingModule : AbstractPurchasingModule
	{
		static StandardPurchasingModule s_Instance;

		StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			if (s_Instance == null)
				s_Instance = new StandardPurchasingModule();
			return s_Instance;
		}

		public FakeStoreUIMode useFakeStoreUIMode { get; set; }
	}

	public interface IStoreConfiguration
	{
	}

	public interface IGooglePlayConfiguration : IStoreConfiguration
	{
		void SetPublicKey(string key);
	}

	public interface IAmazonConfiguration : IStoreConfiguration
	{
		void WriteSandboxJSON(HashSet<ProductDefinition> products);
	}

	public class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public enum ProductType
	{
		Consumable = 0,
		NonConsumable = 1,
		Subscription = 2
	}

	// Store name -> the product's id in that store.
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> m_Ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores)
				m_Ids[store] = id;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return m_Ids.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	// Two definitions are the same product when their ids match.
	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}

		public string id { get; private set; }
		public ProductType type { get; private set; }

		public override bool Equals(object obj)
		{
			ProductDefinition other = obj as ProductDefinition;
			return other != null && other.id == id;
		}

		public override int GetHashCode()
		{
			return id == null ? 0 : id.GetHashCode();
		}
	}

	public class ProductMetadata
	{
		internal ProductMetadata()
		{
		}

		public string localizedPriceString { get; internal set; }
		public string localizedTitle { get; internal set; }
		public string localizedDescription { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }

		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}
	}

	public class ProductCollection
	{
		readonly Product[] m_Products;

		internal ProductCollection(Product[] products)
		{
			m_Products = products;
		}

		public Product[] all
		{
			get { return m_Products; }
		}

		public Product WithID(string id)
		{
			foreach (Product p in m_Products)
			{
				if (p.definition.id == id)
					return p;
			}
			return null;
		}
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public enum PurchaseProcessingResult
	{
		Complete = 0,
		Pending = 1
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
		void RegisterPurchaseDeferredListener(Action<Product> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public class ConfigurationBuilder
	{
		readonly HashSet<ProductDefinition> m_Products = new HashSet<ProductDefinition>();
		readonly StoreConfiguration m_Configuration = new StoreConfiguration();

		ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public HashSet<ProductDefinition> products
		{
			get { return m_Products; }
		}

		// The store settings (Google Play key, Amazon sandbox): accepted and kept to no effect.
		public T Configure<T>() where T : IStoreConfiguration
		{
			if (m_Configuration is T)
				return (T)(object)m_Configuration;
			return default(T);
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			m_Products.Add(new ProductDefinition(id, type));
			return this;
		}

		sealed class StoreConfiguration : IGooglePlayConfiguration, IAmazonConfiguration
		{
			public void SetPublicKey(string key)
			{
			}

			public void WriteSandboxJSON(HashSet<ProductDefinition> products)
			{
			}
		}
	}

	public abstract class UnityPurchasing
	{
		// For tests only: when true, a purchase goes through to ProcessPurchase with a receipt instead of failing.
		public static bool TestPurchasesGoThrough = false;

		// Answers at once: the catalogue is the builder's products, none owned.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			List<Product> products = new List<Product>();
			foreach (ProductDefinition d in builder.products)
			{
				ProductMetadata m = new ProductMetadata();
				m.localizedTitle = d.id;
				m.localizedDescription = "Product " + d.id;
				m.isoCurrencyCode = "USD";
				m.localizedPrice = 0.99m;
				m.localizedPriceString = "$0.99";
				products.Add(new Product(d, m));
			}
			listener.OnInitialized(new StoreController(listener, new ProductCollection(products.ToArray())), new ExtensionProvider());
		}

		sealed class StoreController : IStoreController
		{
			readonly IStoreListener m_Listener;
			readonly ProductCollection m_Products;

			public StoreController(IStoreListener listener, ProductCollection products)
			{
				m_Listener = listener;
				m_Products = products;
			}

			public ProductCollection products
			{
				get { return m_Products; }
			}

			// The store answers later, as a real one does: on the next frame.
			public void InitiatePurchase(Product product)
			{
				IStoreListener listener = m_Listener;
				if (product == null)
					return;
				if (TestPurchasesGoThrough)
				{
					PurchasingDispatcher.Post(() =>
					{
						product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"\"}";
						listener.ProcessPurchase(new PurchaseEventArgs(product));
					});
				}
				else
				{
					PurchasingDispatcher.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
				}
			}
		}

		sealed class ExtensionProvider : IExtensionProvider
		{
			readonly AppleExtensions m_Apple = new AppleExtensions();

			public T GetExtension<T>() where T : IStoreExtension
			{
				if (m_Apple is T)
					return (T)(object)m_Apple;
				return default(T);
			}
		}

		// No transactions to restore; deferred purchases never happen.
		sealed class AppleExtensions : IAppleExtensions
		{
			public void RestoreTransactions(Action<bool> callback)
			{
				if (callback != null)
					PurchasingDispatcher.Post(() => callback(false));
			}

			public void RegisterPurchaseDeferredListener(Action<Product> callback)
			{
			}
		}
	}

	// Runs the store's answers on the main loop, from a behaviour on a kept object named "IAPUtil"
	// (as the plug-in does), one frame after the request.
	internal sealed class PurchasingDispatcher : MonoBehaviour
	{
		static PurchasingDispatcher s_Instance;
		static readonly List<Action> s_Pending = new List<Action>();

		internal static void Post(Action a)
		{
			if (s_Instance == null)
			{
				// A new dispatcher after an engine reset: answers meant for the old scene are dropped.
				s_Pending.Clear();
				GameObject go = new GameObject("IAPUtil");
				Object.DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<PurchasingDispatcher>();
			}
			s_Pending.Add(a);
		}

		void Update()
		{
			if (s_Instance != this || s_Pending.Count == 0)
				return;
			Action[] due = s_Pending.ToArray();
			s_Pending.Clear();
			foreach (Action a in due)
				a();
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public interface IPurchaseReceipt
	{
		string transactionID { get; }
		string productID { get; }
		DateTime purchaseDate { get; }
	}

	public enum GooglePurchaseState
	{
		Purchased = 0,
		Canceled = 1,
		Refunded = 2
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string productID { get; private set; }
		public string transactionID { get; private set; }
		public string packageName { get; private set; }
		public DateTime purchaseDate { get; private set; }
		public GooglePurchaseState purchaseState { get; private set; }
	}

	public class AppleInAppPurchaseReceipt : IPurchaseReceipt
	{
		public int quantity { get; set; }
		public string productID { get; set; }
		public string transactionID { get; set; }
		public string originalTransactionIdentifier { get; set; }
		public DateTime purchaseDate { get; set; }
		public DateTime cancellationDate { get; set; }
	}

	// Validates nothing: with no store keys there is no receipt it could accept.
	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			throw new IAPSecurityException("Receipt validation is not available in this billing stand-in");
		}
	}

	// The plug-in generates these from the store keys; there are none here.
	public class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}
}
