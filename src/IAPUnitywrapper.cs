/*
 * Runs in-app purchases through Unity IAP. Start registers the instance, adds every bank bundle
 * SKU as a consumable for the store matching the configured platform, builds a receipt validator
 * and initializes purchasing. When Unity Channel is selected, it first logs in to that store.
 * OnInitialized keeps the controller, copies store prices into the matching VirtualGood entries
 * and replays any purchase requested before initialization. ProcessPurchase validates receipts on
 * the listed platforms and then grants the product through PlayerItems.
 */
using System;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.Store;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using Config = Mimenia.SDK.Config;

public class IAPUnityWrapper : IAPWrapper, IStoreListener
{
    /// <summary>
    /// Holds the SKU requested while no controller existed; OnInitialized replays it, and Buy
    /// clears it once a controller is present.
    /// </summary>
    private string buyItem = string.Empty;


    /// <summary>
    /// Static, so every instance shares it; it stays null until OnInitialized runs.
    /// </summary>
    static IStoreController m_Controller;

    private IAppleExtensions m_AppleExtensions;
    // The store-specific Purchasing subsystems.
    private IMoolahExtension m_MoolahExtensions;
    private ISamsungAppsExtensions m_SamsungExtensions;
    private IMicrosoftExtensions m_MicrosoftExtensions;
    private IUnityChannelExtensions m_UnityChannelExtensions;
    private UnityChannelLoginHandler unityChannelLoginHandler;

    private CrossPlatformValidator validator;

    /// <summary>
    /// Both flags are set in Start and require Android with the matching store selected in the
    /// purchasing module; they decide the login path and whether receipts are validated.
    /// </summary>
    private bool m_IsGooglePlayStoreSelected;
    private bool m_IsUnityChannelSelected;
    /// <summary>
    /// This field has no assignment, so it is false; it feeds both the Unity Channel configuration
    /// and the validation condition.
    /// </summary>
    private bool m_FetchReceiptPayloadOnPurchase;
    /// <summary>
    /// Buy also calls this when no controller exists, so it can run more than once, and each run
    /// builds a fresh configuration and initializes again.
    /// </summary>
    private void Start()
    {
        Instance = this;

        StandardPurchasingModule tModule = StandardPurchasingModule.Instance();

        m_IsGooglePlayStoreSelected =
            Application.platform == RuntimePlatform.Android && tModule.appStore == AppStore.GooglePlay;
        m_IsUnityChannelSelected =
            Application.platform == RuntimePlatform.Android && tModule.appStore == AppStore.XiaomiMiPay;

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(tModule);

        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(Config.BundleManager.publicMarketKey);
        builder.Configure<IUnityChannelConfiguration>().fetchReceiptPayloadOnPurchase = m_FetchReceiptPayloadOnPurchase;

        string[] iaps = BankBundles.assets();
        foreach (string iap in iaps)
        {
            // Each SKU is registered under its own id for the single store chosen by the
            // configured platform, and platforms not listed fall back to Google Play.
            switch (Config.CurrentBundle.platform)
            {
                case Config.PlatformType.IOS:
                    builder.AddProduct(iap, ProductType.Consumable, new IDs {{iap, AppleAppStore.Name}});
                    break;
                case Config.PlatformType.AMAZON:
                    builder.AddProduct(iap, ProductType.Consumable, new IDs {{iap, AmazonApps.Name}});
                    break;
                case Config.PlatformType.ANDROID:
                    builder.AddProduct(iap, ProductType.Consumable, new IDs {{iap, GooglePlay.Name}});
                    break;
                case Config.PlatformType.XIAOMI:
                    builder.AddProduct(iap, ProductType.Consumable, new IDs {{iap, XiaomiMiPay.Name}});
                    break;
                default:
                    builder.AddProduct(iap, ProductType.Consumable, new IDs {{iap, GooglePlay.Name}});
                    break;
            }

        }

        // Built from the tangle data and this app's identifier; ProcessPurchase uses it, and a
        // receipt that fails its checks makes Validate throw IAPSecurityException.
        validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        // Kept as a delegate so that the Unity Channel path can call it only after store
        // initialization succeeds.
        Action initializeUnityIap = () =>
        {
            // Now we're ready to initialize Unity IAP.
            UnityPurchasing.Initialize(this, builder);
        };
        if (m_IsUnityChannelSelected)
        {
            // Before doing Unity IAP initialize,
            // do login first and then initialize UnityIAP after login succeeds.
            AppInfo appInfo = new AppInfo
            { 
                appId = "YOUR_APP_ID",
                appKey = "YOUR_APP_KEY",
                clientId = "YOUR_CLIENT_ID",
                clientKey = "YOUR_CLIENT_KEY",
                debug = false
            };
            unityChannelLoginHandler = new UnityChannelLoginHandler();
            unityChannelLoginHandler.initializeFailedAction = (string message) =>
            {
                Debug.LogError("Failed to initialize and login to UnityChannel: " + message);
            };
            // On success, IAP initialization begins first and login is requested after it; an
            // initialization failure only logs.
            unityChannelLoginHandler.initializeSucceededAction = () =>
            {
                initializeUnityIap();
                StoreService.Login(unityChannelLoginHandler);
            };
            StoreService.Initialize(appInfo, unityChannelLoginHandler);
        }
        else
        {
            initializeUnityIap();
        }

     
    }

    private void OnTransactionsRestored(bool success)
    {
    }

    private void OnDeferred(Product item)
    {
    
    }


    /// <summary>
    /// Forwards each login listener callback to the matching action; Start assigns only the two
    /// initialize actions.
    /// </summary>
    private class UnityChannelLoginHandler : ILoginListener
    {
        internal Action initializeSucceededAction;
        internal Action<string> initializeFailedAction;
        internal Action<UserInfo> loginSucceededAction;
        internal Action<string> loginFailedAction;

        public void OnInitialized()
        {
            initializeSucceededAction.Execute();
        }

        public void OnInitializeFailed(string message)
        {
            initializeFailedAction.Execute(message);
        }

        public void OnLogin(UserInfo userInfo)
        {
            loginSucceededAction.Execute(userInfo);
        }

        public void OnLoginFailed(string message)
        {
            loginFailedAction.Execute(message);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_Controller = controller;


        // Store specific subsystems, for accessing device-specific store features.
        m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
        m_SamsungExtensions = extensions.GetExtension<ISamsungAppsExtensions>();
        m_MoolahExtensions = extensions.GetExtension<IMoolahExtension>();
        m_MicrosoftExtensions = extensions.GetExtension<IMicrosoftExtensions>();
        m_UnityChannelExtensions = extensions.GetExtension<IUnityChannelExtensions>();

        // Deferred Apple purchases are routed to OnDeferred.
        m_AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

        // For each product, a purchasable one with a known VirtualGood takes the store's price
        // string and currency code, but only when the price exceeds 0.1 and the string is not
        // empty; otherwise its details are logged. For example, 0.99 with "$0.99" sets price to
        // "$0.99". A known but unavailable product is marked not purchasable, and an unknown SKU
        // is logged.
        foreach (var p in controller.products.all)
        {
            VirtualGood good = BankBundles.getBySKU(p.definition.id);
            if (p.availableToPurchase && good != null)
            {
                if (p.metadata.localizedPrice > new decimal(0.1) &&
                    !string.IsNullOrEmpty(p.metadata.localizedPriceString))
                {
                    good.price = p.metadata.localizedPriceString;
                    good.currency = p.metadata.isoCurrencyCode;
                }
                else
                {
                    UnityEngine.Debug.LogError("Strange price for " + string.Join(" - ",
                                                  new string[]
                                                  {
                            p.receipt, p.metadata.localizedTitle, p.metadata.localizedDescription,
                            p.metadata.isoCurrencyCode,
                            p.metadata.localizedPrice.ToString(), p.metadata.localizedPriceString
                                                  }));    
                }
            }
            else if (good != null)
            {
                good.canPurchase = false;
            }
            else
            {
                UnityEngine.Debug.LogError("Unknown bundle [" + p.definition.id + "]");   
            }
        }

        // Completes a Buy call that arrived before initialization.
        if (!string.IsNullOrEmpty(buyItem))
        {
            Buy(buyItem);
        }
    }

    /// <summary>
    /// Without a controller, it stores the SKU and restarts initialization, and the purchase then
    /// runs from OnInitialized. With a controller, it clears the pending SKU and starts the
    /// purchase for the first product whose id matches, logging an error when none does.
    /// </summary>
    public override void Buy(string pBundle)
    {
        if (m_Controller == null)
        {
            buyItem = pBundle;
            Start();
        }
        else
        {
            buyItem = string.Empty;
            foreach (var p in m_Controller.products.all)
            {
                if (p.definition.id == pBundle)
                {
                    m_Controller.InitiatePurchase(p);
                    return;
                }
            }
            UnityEngine.Debug.LogError("Unknown bundle " + pBundle);     
        }

    }


    /// <summary>
    /// On Unity Channel, the receipt payload is parsed only to log its ids.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        if (m_IsUnityChannelSelected)
        {
            UnifiedReceipt unifiedReceipt = UnityEngine.JsonUtility.FromJson<UnifiedReceipt>(e.purchasedProduct.receipt);
            if (unifiedReceipt != null && !string.IsNullOrEmpty(unifiedReceipt.Payload))
            {
                UnityChannelPurchaseReceipt unityChannelReceipt
                    = UnityEngine.JsonUtility.FromJson<UnityChannelPurchaseReceipt>(unifiedReceipt.Payload);
                UnityEngine.Debug.LogFormat(
                    "UnityChannel receipt: storeSpecificId = {0}, transactionId = {1}, orderQueryToken = {2}",
                    unityChannelReceipt.storeSpecificId,
                    unityChannelReceipt.transactionId,
                    unityChannelReceipt.orderQueryToken
                );
            }
        }

        // Then validate the receipt when using Google Play Store or perform local receipt validation
        // if fetching receipt payload on purchase flow is enabled.
        if (m_IsGooglePlayStoreSelected ||
            (m_IsUnityChannelSelected && m_FetchReceiptPayloadOnPurchase) ||
            Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.tvOS)
        {
            // An invalid receipt returns Complete without granting anything, so the store closes
            // the transaction; platforms outside the condition skip validation and grant directly.
            try {
                var result = validator.Validate(e.purchasedProduct.receipt);
                foreach (IPurchaseReceipt productReceipt in result) {
                    var googleReceipt = productReceipt as GooglePlayReceipt;
                    var unityChannelReceipt = productReceipt as UnityChannelReceipt;
                    var appleReceipt = productReceipt as AppleInAppPurchaseReceipt;
                }
            } catch (IAPSecurityException reason) {
                UnityEngine.Debug.Log("Invalid receipt, not unlocking content. " + reason);
                return PurchaseProcessingResult.Complete;
            }
        }

        // Unlock the appropriate content here.
        Mimenia.SDK.Items.PlayerItems.purchase(e.purchasedProduct.definition.id);

        // Complete is returned after the product has already been granted synchronously above.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {

    }

    /// <summary>
    /// Only logs; reasons not listed in the switch get the generic message alone.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Billing failed to initialize!");
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                Debug.Log("No products available for purchase!");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                Debug.Log("Billing disabled!");
                break;
        }
    }
}
