// Stands in for Unity IAP (UnityEngine.Purchasing, .Extension): there is no store here. The store
// initializes with the products it is given (no price metadata), and every purchase answers
// unpaid: OnPurchaseFailed with PaymentDeclined. Only a test may let purchases go through, by
// setting StandardPurchasingModule.TestPaid; the purchase then reaches ProcessPurchase with a
// receipt that names no store.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public enum AppStore
	{
		NotSpecified,
		GooglePlay,
		AmazonAppStore,
		CloudMoolah,
		SamsungApps,
		XiaomiMiPay,
		MacAppStore,
		AppleAppStore,
		WinRT,
		TizenStore,
		FacebookStore,
	}

	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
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
		Unknown,
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown,
	}

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class AmazonApps { public const string Name = "AmazonApps"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class XiaomiMiPay { public const string Name = "XiaomiMiPay"; }

	public class StandardPurchasingModule : IPurchasingModule
	{
		/// <summary>Test hook, false by default: when a test sets it true, purchases are answered
		/// as paid. Nothing in the game sets it.</summary>
		public static bool TestPaid;

		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}

		/// <summary>The platform's own store, as the module picks it: Google Play on Android, the Apple
		/// stores on iOS, tvOS and macOS; none on other platforms.</summary>
		public AppStore appStore
		{
			get
			{
				switch (Application.platform)
				{
					case RuntimePlatform.Android: return AppStore.GooglePlay;
					case RuntimePlatform.IPhonePlayer:
					case RuntimePlatform.tvOS: return AppStore.AppleAppStore;
					case RuntimePlatform.OSXPlayer: return AppStore.MacAppStore;
					default: return AppStore.NotSpecified;
				}
			}
		}
	}

	/// <summary>A product's IDs in the stores: product id → store names.</summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores)
				ids[store] = id;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return ids.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}

	/// <summary>What a store tells about a product; with no store here the price is 0 and the
	/// texts are empty.</summary>
	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }

		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; internal set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata(string.Empty, string.Empty, string.Empty, string.Empty, 0m);
			availableToPurchase = true;
		}
	}

	public class ProductCollection
	{
		readonly List<Product> products;

		internal ProductCollection(List<Product> products)
		{
			this.products = products;
		}

		public Product[] all
		{
			get { return products.ToArray(); }
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RegisterPurchaseDeferredListener(Action<Product> callback);
	}

	public interface IMoolahExtension : IStoreExtension { }
	public interface ISamsungAppsExtensions : IStoreExtension { }
	public interface IMicrosoftExtensions : IStoreExtension { }
	public interface IUnityChannelExtensions : IStoreExtension { }

	public interface IGooglePlayConfiguration : IStoreConfiguration
	{
		void SetPublicKey(string key);
	}

	public interface IUnityChannelConfiguration : IStoreConfiguration
	{
		bool fetchReceiptPayloadOnPurchase { get; set; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		readonly LocalStoreConfiguration configuration = new LocalStoreConfiguration();

		ConfigurationBuilder() { }

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public T Configure<T>() where T : IStoreConfiguration
		{
			return (T)(object)configuration;
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.RemoveAll(p => p.id == id);
			products.Add(new ProductDefinition(id, id, type));
			return this;
		}
	}

	/// <summary>Takes the store settings (kept, used for nothing: no store here).</summary>
	class LocalStoreConfiguration : IGooglePlayConfiguration, IUnityChannelConfiguration
	{
		public string publicKey;

		public void SetPublicKey(string key)
		{
			publicKey = key;
		}

		public bool fetchReceiptPayloadOnPurchase { get; set; }
	}

	public static class UnityPurchasing
	{
		/// <summary>Initializes at once with the builder's products: OnInitialized, or
		/// OnInitializeFailed(NoProductsAvailable) when there are none.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			var products = builder.products.ConvertAll(d => new Product(d));
			var store = new LocalStore(listener, products);
			listener.OnInitialized(store, store);
		}
	}

	/// <summary>The store stand-in: answers every purchase unpaid unless TestPaid is set.</summary>
	class LocalStore : IStoreController, IExtensionProvider, IAppleExtensions, IMoolahExtension, ISamsungAppsExtensions, IMicrosoftExtensions, IUnityChannelExtensions
	{
		readonly IStoreListener listener;
		readonly ProductCollection collection;
		Action<Product> deferredListener;
		int transactions;

		public LocalStore(IStoreListener listener, List<Product> products)
		{
			this.listener = listener;
			collection = new ProductCollection(products);
		}

		public ProductCollection products
		{
			get { return collection; }
		}

		public void InitiatePurchase(Product product)
		{
			if (!StandardPurchasingModule.TestPaid)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			product.transactionID = "local-" + (++transactions);
			product.receipt = "{\"Store\":\"none\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"\"}";
			listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return (T)(object)this;
		}

		public void RegisterPurchaseDeferredListener(Action<Product> callback)
		{
			deferredListener = callback;
		}
	}

	/// <summary>The receipt wrapper Unity IAP puts around a store receipt.</summary>
	[Serializable]
	public class UnifiedReceipt
	{
		public string Payload;
		public string Store;
		public string TransactionID;
	}

	/// <summary>A Unity Channel (Xiaomi) receipt payload.</summary>
	[Serializable]
	public class UnityChannelPurchaseReceipt
	{
		public string storeSpecificId;
		public string transactionId;
		public string orderQueryToken;
	}
}

namespace UnityEngine.Purchasing.Extension
{
	/// <summary>A purchasing module (a store implementation) given to ConfigurationBuilder.</summary>
	public interface IPurchasingModule { }

	/// <summary>Store-specific settings, got from ConfigurationBuilder.Configure.</summary>
	public interface IStoreConfiguration { }

	/// <summary>Store-specific features, got from IExtensionProvider.GetExtension.</summary>
	public interface IStoreExtension { }
}
