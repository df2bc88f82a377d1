/*
 * Registers a fixed catalog of consumable store products with Unity IAP and keeps a SKU-keyed map
 * of BillingProduct records that links each one to its store Product. Start makes the first
 * instance the singleton and runs InitInternal, which builds the catalog and starts asynchronous
 * store initialization; OnInitialized then stores the controller and links every record to its
 * store Product. Purchase uses the shared _purchasing field as a one-at-a-time guard, and
 * ProcessPurchase, OnPurchaseFailed and OnVerifyReceipt clear it and raise OnPurchase. When a
 * KongregateConnection exists, receipts go to it for verification and the transaction stays
 * Pending until confirmed, while TryToRedeem confirms outstanding receipts once game and tutorial
 * state allow.
 */
using System.Collections;
using System.Collections.Generic;
using Kongregate;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Utils.MiniJSON;
using Fabric.Crashlytics;
using DriftwoodIsland.Logic;


/// <summary>
/// Listeners get a success flag and the product involved; a false flag can come with a null product
/// when OnVerifyReceipt runs before the store is initialized.
/// </summary>
public class PurchaseEvent : UnityEvent<bool, BillingProduct> { }

public class BillingManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Raised with true from ProcessPurchase only when there is no connection, with false on any
    /// failure path, and with the verification result from OnVerifyReceipt.
    /// </summary>
    public PurchaseEvent OnPurchase = new PurchaseEvent();

    /// <summary>
    /// Static, so every instance shares it; InitInternal sets it once it gets past its singleton
    /// check.
    /// </summary>
    static bool initRequest = false;

    /// <summary>
    /// Assigned in Start, so it stays null until the first BillingManager's Start has run, and code
    /// running earlier sees null.
    /// </summary>
    private static BillingManager _instance;
    public static BillingManager instance { get { return _instance; } }

    /// <summary>
    /// Null until OnInitialized runs, and IsInitialized depends on it; GetProductWithTransactionId,
    /// GetProductWithStoreId, ConfirmPendingPurchase and the redeem coroutine use it without a null
    /// check, so call them only after initialization.
    /// </summary>
    private IStoreController controller;
    private IExtensionProvider extensions;

    /// <summary>
    /// Keyed by sku, which is also the IAP product id passed to AddProduct, so a store Product's
    /// definition.id looks up its record here. Dictionary.Add throws on a repeated key, so every
    /// sku in InitInternal must be unique.
    /// </summary>
    Dictionary<string, BillingProduct> products = new Dictionary<string, BillingProduct>();
    /// <summary>
    /// Keyed by transactionID and filled in ProcessPurchase before receipt verification; a
    /// transaction processed again overwrites its entry. This class only adds to it, and the public
    /// property lets other code read or replace the whole map.
    /// </summary>
    Dictionary<string, Product> pendingPurchases = new Dictionary<string, Product>();

    /// <summary>
    /// Non-null from Purchase until a result callback clears it; while set, Purchase refuses a
    /// second purchase.
    /// </summary>
    BillingProduct _purchasing;

    /// <summary>
    /// Set when TryToRedeem is called before the store is ready; OnInitialized clears it and
    /// replays the request.
    /// </summary>
    bool delayedRedeemRequest;

    public Dictionary<string, Product> PendingPurchases
    {
        get { return pendingPurchases; }
        set { pendingPurchases = value; }
    }



    #region System
    void Awake()
    {
        // Keeps this object across scene loads so store callbacks still have a live listener.
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // Only the first instance registers with the store; a later one returns here, stays alive
        // and never initializes.
        if (_instance != null)
            return;

        _instance = this;
        InitInternal();
    }

    /// <summary>
    /// Each catalog entry follows the same steps: fill a BillingProduct, add it to products under
    /// its sku, map its Google Play and Apple ids through IDs, and register the sku with the
    /// builder. For example, "gems.first" carries gems = 200 and discount 0.
    /// </summary>
    void InitInternal()
    {
        if (_instance == null)
            return;

        initRequest = true;

        // StandardPurchasingModule selects the store for the running platform, and the IDs
        // attached to each sku decide which store-specific id is looked up there.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        BillingProduct product;
        IDs ids;

        //slot1

        product = new BillingProduct();
        product.title = "t01_hard";
        product.sku = "gems.first";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t01_hard";
        product.appleId = "com.kongregate.mobile.tinkerisland.t01_hard";
        product.discount = 0.00f;
        product.gems = 200;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        // Consumable products can be bought repeatedly, and each purchase stays open in the store
        // until ProcessPurchase returns Complete or ConfirmPendingPurchase is called.
        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);

        product = new BillingProduct();
        product.title = "t02_hard";
        product.sku = "gems.second";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t02_hard";
        product.appleId = "com.kongregate.mobile.tinkerisland.t02_hard";
        product.discount = 0.00f;
        product.gems = 550;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);

        product = new BillingProduct();
        product.title = "t05_hard";
        product.sku = "gems.third";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t05_hard";
        product.appleId = "com.kongregate.mobile.tinkerisland.t05_hard";
        product.discount = 0.00f;
        product.gems = 1400;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);


        product = new BillingProduct();
        product.title = "t10_hard";
        product.sku = "gems.fourth";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t10_hard";
        product.appleId = "com.kongregate.mobile.tinkerisland.t10_hard";
        product.discount = 0.00f;
        product.gems = 3000;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);


        product = new BillingProduct();
        product.title = "t20_hard";
        product.sku = "gems.fifth";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t20_hard";
        product.appleId = "com.kongregate.mobile.tinkerisland.t20_hard";
        product.discount = 0.00f;
        product.gems = 6200;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);


        product = new BillingProduct();
        product.title = "t50_hard";
        product.sku = "gems.sixth";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t50_hard";
        product.appleId = "com.kongregate.mobile.tinkerisland.t50_hard";
        product.discount = 0.00f;
        product.gems = 16000;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);


        product = new BillingProduct();
        product.title = "t60_hard";
        product.sku = "gems.seventh";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t60_hard";
        product.appleId = "com.kongregate.mobile.tinkerisland.t60_hard";
        product.discount = 0.00f;
        product.gems = 35000;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot2
        product = new BillingProduct();
        product.title = "t05_disc";
        // The gems.disc entries repeat the gem amounts of gems.fourth, gems.fifth and gems.sixth
        // (3000, 6200, 16000) under separate store ids, with discount left at 0.
        product.sku = "gems.disc.05";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t05_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t05_disc";
        product.discount = 0.00f;
        product.gems = 3000;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);


        //slot3
        product = new BillingProduct();
        product.title = "t10_disc";
        product.sku = "gems.disc.10";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t10_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t10_disc";
        product.discount = 0.00f;
        product.gems = 6200;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);


        //slot4
        product = new BillingProduct();
        product.title = "t20_disc";
        product.sku = "gems.disc.20";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t20_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t20_disc";
        product.discount = 0.00f;
        product.gems = 16000;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);

        //slot5
        product = new BillingProduct();
        // From here on, value packs come in pairs: the "(discount)" entry has discount 0.5 and its
        // twin has 0; every value pack has gems set to 0.
        product.title = "Value Pack 1 (discount)";
        product.sku = "valuepack.first.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t08_nbp";
        product.appleId = "com.kongregate.mobile.tinkerisland.t08_nbp";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);

        //slot6
        product = new BillingProduct();
        product.title = "Value Pack 1";
        product.sku = "valuepack.first";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t16_nbp_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t16_nbp_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);

        //slot7
        product = new BillingProduct();
        product.title = "Value Pack 2 (discount)";
        product.sku = "valuepack.second.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t15_vp2_discount";
        product.appleId = "com.kongregate.mobile.tinkerisland.t15_vp2_discount";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot8
        product = new BillingProduct();
        product.title = "Value Pack 2";
        product.sku = "valuepack.second";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t30_vp2_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t30_vp2_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot9
        product = new BillingProduct();
        product.title = "Value Pack 3 (discount)";
        product.sku = "valuepack.third.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t20_vp3_discount";
        product.appleId = "com.kongregate.mobile.tinkerisland.t20_vp3_discount";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot10
        product = new BillingProduct();
        product.title = "Value Pack 3";
        product.sku = "valuepack.third";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t40_vp3_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t40_vp3_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot11
        product = new BillingProduct();
        product.title = "Value Pack 4 (discount)";
        product.sku = "valuepack.fourth.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t20_vp4_discount";
        product.appleId = "com.kongregate.mobile.tinkerisland.t20_vp4_discount";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot12
        product = new BillingProduct();
        product.title = "Value Pack 4";
        product.sku = "valuepack.fourth";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t40_vp4_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t40_vp4_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot13
        product = new BillingProduct();
        product.title = "Value Pack 5 (discount)";
        product.sku = "valuepack.fifth.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t08_vp5_discount";
        product.appleId = "com.kongregate.mobile.tinkerisland.t08_vp5_discount";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot14
        product = new BillingProduct();
        product.title = "Value Pack 5";
        product.sku = "valuepack.fifth";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t16_vp5_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t16_vp5_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot15
        product = new BillingProduct();
        product.title = "Value Pack 6 (discount)";
        product.sku = "valuepack.sixth.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t08_vp6_discount";
        product.appleId = "com.kongregate.mobile.tinkerisland.t08_vp6_discount";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot16
        product = new BillingProduct();
        product.title = "Value Pack 6";
        product.sku = "valuepack.sixth";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t16_vp6_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t16_vp6_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot17
        product = new BillingProduct();
        product.title = "Value Pack 7 (discount)";
        product.sku = "valuepack.seventh.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t10_vp7_discount";
        product.appleId = "com.kongregate.mobile.tinkerisland.t10_vp7_discount";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot18
        product = new BillingProduct();
        product.title = "Value Pack 7";
        product.sku = "valuepack.seventh";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t20_vp7_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t20_vp7_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot19
        product = new BillingProduct();
        product.title = "Value Pack 8 (discount)";
        product.sku = "valuepack.eighth.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t03_vp8_discount";
        product.appleId = "com.kongregate.mobile.tinkerisland.t03_vp8_discount";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot20
        product = new BillingProduct();
        product.title = "Value Pack 8";
        product.sku = "valuepack.eighth";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t06_vp8_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t06_vp8_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot21
        product = new BillingProduct();
        product.title = "Value Pack 1 Weak (discount)";
        product.sku = "valuepack.first.weak.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t08_nbp_2_discount";
        product.appleId = "com.kongregate.mobile.tinkerisland.t08_nbp_2_discount";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot22
        product = new BillingProduct();
        product.title = "Value Pack 1 Weak";
        product.sku = "valuepack.first.weak";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t16_nbp_2_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t16_nbp_2_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot23
        product = new BillingProduct();
        product.title = "Value Pack 9 (discount)";
        product.sku = "valuepack.ninth.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t08_vp9_discount";
        product.appleId = "com.kongregate.mobile.tinkerisland.t08_vp9_discount";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot24
        product = new BillingProduct();
        product.title = "Value Pack 9";
        product.sku = "valuepack.ninth";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t16_vp9_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t16_vp9_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot25
        product = new BillingProduct();
        product.title = "Value Pack 9 Weak (discount)";
        product.sku = "valuepack.ninth.weak.discount";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t08_vp9_2_discount";
        product.appleId = "com.kongregate.mobile.tinkerisland.t08_vp9_2_discount";
        product.discount = 0.5f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot26
        product = new BillingProduct();
        product.title = "Value Pack 9 Weak";
        product.sku = "valuepack.ninth.weak";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t16_vp9_2_no_disc";
        product.appleId = "com.kongregate.mobile.tinkerisland.t16_vp9_2_no_disc";
        product.discount = 0f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot27
        product = new BillingProduct();
        // The three daily packs share discount 0.33 and gems 0.
        product.title = "Daily Pack Small";
        product.sku = "daily.small";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t05_dp_small";
        product.appleId = "com.kongregate.mobile.tinkerisland.t05_dp_small";
        product.discount = 0.33f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot28
        product = new BillingProduct();
        product.title = "Daily Pack Medium";
        product.sku = "daily.medium";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t15_dp_medium";
        product.appleId = "com.kongregate.mobile.tinkerisland.t15_dp_medium";
        product.discount = 0.33f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);
        //slot29
        product = new BillingProduct();
        product.title = "Daily Pack Big";
        product.sku = "daily.big";
        product.googleId = "com.kongregate.mobile.tinkerisland.google.t30_dp_big";
        product.appleId = "com.kongregate.mobile.tinkerisland.t30_dp_big";
        product.discount = 0.33f;
        product.gems = 0;
        products.Add(product.sku, product);

        ids = new IDs();
        ids.Add(product.googleId, GooglePlay.Name);
        ids.Add(product.appleId, AppleAppStore.Name);

        builder.AddProduct(product.sku, UnityEngine.Purchasing.ProductType.Consumable, ids);

        // Must run after every AddProduct call. Initialization is asynchronous, and the result
        // arrives through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
        
    }
    #endregion



    #region Product getters

    /// <summary>
    /// Scans every store product linearly, skips those with no transaction id, and maps the first
    /// match back through its definition id. Returns null when nothing matches.
    /// </summary>
    public BillingProduct GetProductWithTransactionId(string transactionId)
    {
        foreach (var item in controller.products.all)
        {
            if (string.IsNullOrEmpty(item.transactionID))
                continue;

            if (item.transactionID == transactionId)
                return products[item.definition.id];
        }

        return null;
    }

    /// <summary>
    /// Asks the controller for the product with this store-specific id and maps it back by
    /// definition id, so STORE_ID must belong to a registered product.
    /// </summary>
    public BillingProduct GetProductWithStoreId(string STORE_ID)
    {
        return products[controller.products.WithStoreSpecificID(STORE_ID).definition.id]; 
    }

    /// <summary>
    /// Matches by reference against the Product each record was linked to in OnInitialized or
    /// GetProductWithSku. A null argument or an unlinked product gives null.
    /// </summary>
    public BillingProduct GetBillingProduct(Product product)
    {
        if (product != null)
        {
            foreach (var item in products.Values)
            {
                if (item.product == product)
                    return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null for an empty or unknown SKU. A record that is not yet linked is linked lazily
    /// here; any exception from WithID is swallowed and leaves product.product null, and Purchase
    /// then rejects it.
    /// </summary>
    public BillingProduct GetProductWithSku(string SKU)
    {
        if (string.IsNullOrEmpty(SKU))
            return null;

        BillingProduct product = null;

        if (!products.TryGetValue(SKU, out product))
            return null;

        if (product.product == null && controller != null && controller.products != null)
        {
            try
            {
                product.product = controller.products.WithID(SKU);
            }
            catch
            {

            }
        }

        return product;
    }

    #endregion

    #region IStore

    /// <summary>
    /// OnInitialized sets both fields together, so this flips to true only after a successful
    /// initialization.
    /// </summary>
    public bool IsInitialized
    {
        get { return controller != null && extensions != null; }
    }

    /// <summary>
    /// Called by Unity IAP after Initialize succeeds. The references are stored first so that
    /// IsInitialized is already true when TryToRedeem is replayed below; otherwise it would only
    /// set delayedRedeemRequest again.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        this.extensions = extensions;

        if (controller.products != null)
        {
            foreach (var item in products.Values)
            {
                // The records were registered under their sku, so WithID(sku) finds each one's
                // store Product.
                item.product = controller.products.WithID(item.sku);
            }
        }
        
        // Notifies ValuePackManager, if one exists, now that products are linked.
        if (ValuePackManager.instance != null)
            ValuePackManager.instance.Refresh();

        if (delayedRedeemRequest)
        {
            delayedRedeemRequest = false;
            TryToRedeem();
        }
    }

    void OnDeferred(Product item)
    {
    }

    /// <summary>
    /// Before initialization it only records the request for OnInitialized to replay. After that it
    /// stops any running copy of the coroutine and starts a new one, so repeated calls leave one
    /// redeem pass running; stopping by string name matches the string-based start.
    /// </summary>
    public void TryToRedeem()
    {
        if (!IsInitialized)
        {
            delayedRedeemRequest = true;
            return;
        }
        
        StopCoroutine("RedeemAfterGameStarted");
        StartCoroutine("RedeemAfterGameStarted");
    }

    bool CheckWait()
    {
        // First gate for redeeming: the game is loaded and ready, a KongregateConnection is
        // registered, and both ValuePackManager and ShopManager exist.
        return DriftwoodIsland.Game.IsLoaded && DriftwoodIsland.Game.IsReady && SocialManager.GetConnection<KongregateConnection>() != null && ValuePackManager.instance != null && ShopManager.instance != null;
    }
    bool CheckWaitTutorial()
    {
        // Second gate: the game and its data are loaded and the tutorial is disabled.
        return DriftwoodIsland.Game.IsLoaded && DriftwoodIsland.Game.IsReady && DriftwoodIsland.Data.Collection.IsGameDataLoaded && !DriftwoodIsland.Data.Collection.Tutorial.Enabled;
    }

    /// <summary>
    /// Waits for CheckWait, then checks whether any product holds a receipt. If one does and the
    /// tutorial gate is not open, it shows a toast for 5 seconds and waits for that gate. It then
    /// yields one frame and confirms every product still carrying a receipt. With no receipts there
    /// is no toast or tutorial wait, and the final loop confirms nothing.
    /// </summary>
    IEnumerator RedeemAfterGameStarted()
    {
        yield return new WaitUntil(CheckWait);
        bool needToWait = false;
        foreach (var item in controller.products.all)
        {
            if (item.hasReceipt)
            {
                needToWait = true;
                break;
            }
        }
        if (needToWait && !CheckWaitTutorial())
        {
            // Localized string 699 wrapped in colour markup for the toast.
            string waitMessage = "<#E04349>" + Localization.Get(699) + "</color>";
            DriftwoodIsland.ToastView.AddToastMessage(waitMessage, 5f);
            yield return new WaitUntil(CheckWaitTutorial);
        }
        yield return null;
        foreach (var item in controller.products.all)
        {
            // Confirming finishes transactions that ProcessPurchase left Pending, so the store
            // stops redelivering them.
            if (item.hasReceipt)
                controller.ConfirmPendingPurchase(item);
        }
    }

    #endregion


    /// <summary>
    /// The failure is only logged; controller stays null, so Purchase does nothing and TryToRedeem
    /// keeps deferring.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        var message = "Billing initialization failed: " + error;
        Crashlytics.Log(message);
    }

    /// <summary>
    /// Silently ignored before initialization.
    /// </summary>
    public void Purchase(string SKU)
    {
        if (!IsInitialized)
            return;

        var billingProduct = GetProductWithSku(SKU);

        // Rejects the call when another purchase is in flight, the SKU is unknown or unlinked, or
        // the store reports the product unavailable. The rejection also resets _purchasing to
        // null, including when the cause was a purchase already in flight.
        if (_purchasing != null || billingProduct == null || billingProduct.product == null || !billingProduct.product.availableToPurchase)
        {
            _purchasing = null;
            return;
        }

        _purchasing = billingProduct;
        KongregateConnection connection = SocialManager.GetConnection<KongregateConnection>();

        // The connection is told about the purchase before the store flow starts, then
        // InitiatePurchase is called with the sku, which is the IAP product id.
        if (connection != null)
            connection.Purchase(billingProduct);

        controller.InitiatePurchase(_purchasing.sku);
    }

    /// <summary>
    /// Called by Unity IAP for each successful purchase, including unfinished ones delivered again
    /// after initialization. With no connection it raises success and completes. With a connection,
    /// a registered product is recorded as pending and its receipt is checked: no receipt means
    /// failure, a receipt rejected by CheckAndroidReciept is reported as success without receipt,
    /// and otherwise verification starts and the transaction stays Pending.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs EVENT)
    {
        KongregateConnection connection = SocialManager.GetConnection<KongregateConnection>();

        if (connection != null)
        {
            var billingProduct = GetBillingProduct(EVENT.purchasedProduct);

            if (billingProduct != null)
            {
                pendingPurchases[EVENT.purchasedProduct.transactionID] = EVENT.purchasedProduct;
                // The Unity IAP receipt is a JSON object whose "Payload" field holds a second JSON
                // string; on Google Play that inner object has "json" and "signature" fields,
                // which are read here.
                Dictionary<string, object> storeSpecificData = Json.Deserialize(EVENT.purchasedProduct.receipt) as Dictionary<string, object>;
                Dictionary<string, object> payload = Json.Deserialize(storeSpecificData["Payload"] as string) as Dictionary<string, object>;
                string json = payload["json"] as string;
                string signature = payload["signature"] as string;

                // A product without a receipt is treated as failed: listeners get false, the guard
                // is cleared, the connection gets the transaction id, and Complete closes the
                // transaction.
                if (!EVENT.purchasedProduct.hasReceipt)
                {
                    OnPurchase.Invoke(false, products[EVENT.purchasedProduct.definition.id]);
                    _purchasing = null;
                    connection.PurchaseFailed(products[EVENT.purchasedProduct.definition.id], EVENT.purchasedProduct.transactionID);
                    return PurchaseProcessingResult.Complete;
                }
                // When CheckAndroidReciept rejects the purchase data, the connection reports
                // success without a receipt and the transaction closes without
                // VerifyReceiptAndroid running.
                if (!connection.CheckAndroidReciept(json))
                {
                    connection.PurchaseSuccessNoReceipt(products[EVENT.purchasedProduct.definition.id]);
                    return PurchaseProcessingResult.Complete;
                }
                // Pending keeps the store transaction open. The result comes back through
                // OnVerifyReceipt, and the transaction closes only through ConfirmPendingPurchase
                // or the redeem coroutine; the guard stays set until OnVerifyReceipt.
                connection.VerifyReceiptAndroid(json, signature);
                return PurchaseProcessingResult.Pending;
            }
            return PurchaseProcessingResult.Complete;
        }
        else
            OnPurchase.Invoke(true, products[EVENT.purchasedProduct.definition.id]);
        _purchasing = null;
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Called by Unity IAP when a purchase fails. The connection gets the reason text, the guard is
    /// cleared, and listeners get false; the product must be a registered sku for the lookups to
    /// succeed.
    /// </summary>
    public void OnPurchaseFailed(Product PRODUCT, PurchaseFailureReason REASON)
    {
        KongregateConnection connection = SocialManager.GetConnection<KongregateConnection>();

        if (connection != null)
        {
            connection.PurchaseFailed(products[PRODUCT.definition.id], REASON.ToString());
        }

        _purchasing = null;

        OnPurchase.Invoke(false, products[PRODUCT.definition.id]);
    }

    /// <summary>
    /// Ends the verification path started in ProcessPurchase by clearing the guard and forwarding
    /// the result. If the store is not initialized, it reports failure with a null product instead.
    /// It does not close the transaction, which takes ConfirmPendingPurchase.
    /// </summary>
    public void OnVerifyReceipt(BillingProduct PRODUCT, bool SUCCESS)
    {
        _purchasing = null;

        if (!IsInitialized)
        {
            OnPurchase.Invoke(false, null);
            return;
        }

        OnPurchase.Invoke(SUCCESS, PRODUCT);
    }


    public void ConfirmPendingPurchase(BillingProduct billingProduct)
    {
        // Needs an initialized controller and a record already linked to its store Product.
        controller.ConfirmPendingPurchase(billingProduct.product);
    }
}
