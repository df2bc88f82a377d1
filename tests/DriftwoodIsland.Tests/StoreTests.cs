/*
 * Covers buying through BillingManager and ShopManager on a booted game. It checks product lookup
 * by sku, store id, product or transaction, and that purchases grant items only when the store
 * approves them. It also checks that Kongregate receipts are held pending until redeemed, gem-pack
 * lookup with hidden items, and in-game purchases paid from resources. Calling FakeStore.Approve
 * on a sku before Purchase decides the store's answer, and Engine.Run advances time so the answers
 * arrive. Answers records each OnPurchase result as "success sku". A fresh game starts with 50
 * gems.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests
{
    static BillingManager Billing { get { return BillingManager.instance; } }
    static ShopManager Shop { get { return ShopManager.instance; } }
    static float Gems { get { return Collection.GetObject<Resource>("resource_gem").Amount.Current; } }

    static List<string> Answers()
    {
        var answers = new List<string>();
        Billing.OnPurchase.AddListener((success, product) => answers.Add(success + " " + product.sku));
        return answers;
    }

    [Fact]
    public void StoreHoldsTheProductsAndFindsThemEveryWay()
    {
        // PlayFab's value-pack offer applies in the start that receives it.
        Scene.Boot(beforeScene: () => PlayfabConnection.TitleData[GlobalSettings.VALUE_PACK_TEST] = "{\"packs\":[\"valuepack_first_discount\"]}");
        Assert.Null(ValuePackManager.instance.GetValuePackBySku("valuepack.first"));
        Assert.NotNull(ValuePackManager.instance.GetValuePackBySku("valuepack.first.discount"));
        var gems = Billing.GetProductWithSku("gems.first");
        Assert.Equal(200, gems.gems);
        Assert.Equal("gems.first", gems.product.definition.id);
        Assert.Same(gems, Billing.GetProductWithStoreId(gems.googleId));
        Assert.Same(gems, Billing.GetBillingProduct(gems.product));
        Assert.Null(Billing.GetProductWithSku("gems.none"));

        FakeStore.Approve("gems.first");
        Billing.Purchase("gems.first");
        Engine.Run(0.2f);
        // A completed purchase leaves a transaction id by which the product can be found again.
        Assert.Same(gems, Billing.GetProductWithTransactionId(gems.product.transactionID));

        Billing.OnInitializeFailed(InitializationFailureReason.AppNotKnown);
        Assert.Contains("Billing initialization failed: AppNotKnown", Crashlytics.Logs);
    }

    [Fact]
    public void OnlyAnApprovedPurchaseGrantsItsGems()
    {
        Scene.Boot();
        var answers = Answers();
        var playfab = SocialManager.GetConnection<PlayfabConnection>();
        playfab.CanSave = false;
        // Without the Kongregate connection the store's answer is final.
        SocialManager.Register(playfab);

        Billing.Purchase("gems.first");
        Billing.Purchase("gems.second");
        Billing.Purchase("gems.unknown");
        Engine.Run(0.5f);
        // Only gems.first answers, with a failure since it was not approved; the other two skus
        // record nothing, and gems stay at 50.
        Assert.Equal(new[] { "False gems.first" }, answers);
        Assert.Equal(50, Gems);

        FakeStore.Approve("gems.third");
        Billing.Purchase("gems.third");
        Engine.Run(0.5f);
        Assert.Equal("True gems.third", answers.Last());
        // Approved gems.third adds 1400 gems (50 to 1450) and reports the purchase to Facebook.
        Assert.Equal(1450, Gems);
        Assert.Contains(Facebook.Unity.FB.Purchases, p => p.Contains("gems.third"));
        Engine.Run(4f);
        // Saving stays off 4.5 seconds after the purchase and is back on by 5.5 seconds.
        Assert.False(playfab.CanSave);
        Engine.Run(1f);
        Assert.True(playfab.CanSave);

        FakeStore.Approve("valuepack.first");
        Billing.Purchase("valuepack.first");
        Engine.Run(0.5f);
        // The first value pack adds 500 gems and brings wood to 300.
        Assert.Equal(1950, Gems);
        Assert.Equal(300, Collection.GetObject<Resource>("resource_wood").Amount.Current);

        FakeStore.Approve("valuepack.ninth.weak");
        Billing.Purchase("valuepack.ninth.weak");
        FakeStore.Approve("daily.medium");
        Engine.Run(0.5f);
        Billing.Purchase("daily.medium");
        Engine.Run(0.5f);
        // The ninth weak pack and the daily medium offer together add 4000 gems (1950 to 5950),
        // along with 300 food and 150 stone.
        Assert.Equal(5950, Gems);
        Assert.Equal(300, Collection.GetObject<Resource>("resource_food").Amount.Current);
        Assert.Equal(150, Collection.GetObject<Resource>("resource_stone").Amount.Current);

        // Every product the store sells, approved and bought with empty stocks, gives the player items.
        var products = (Dictionary<string, BillingProduct>)typeof(BillingManager).GetField("products", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Billing);
        var items = Collection.GameData.Objects.Values.OfType<Item>().ToList();
        // The store holds 35 products. Every item is emptied before each purchase, so each
        // approved product must leave some item above zero.
        Assert.Equal(35, products.Count);
        foreach (var sku in products.Keys)
        {
            items.ForEach(i => i.Amount.Current = 0);
            FakeStore.Approve(sku);
            Billing.Purchase(sku);
            Engine.Run(0.5f);
            Assert.True(items.Sum(i => i.Amount.Current) > 0, sku);
        }
    }

    [Fact]
    public void KongregateReceiptsStayUnverifiedAndPendingUntilRedeemed()
    {
        Scene.Boot();
        var answers = Answers();
        FakeStore.Approve("gems.first");
        Billing.Purchase("gems.first");
        Engine.Run(0.5f);
        // With Kongregate in place, an approved purchase still answers false and grants nothing;
        // its receipt stays, and it waits in PendingPurchases under its transaction id.
        Assert.Equal(new[] { "False gems.first" }, answers);
        Assert.Equal(50, Gems);
        var product = Billing.GetProductWithSku("gems.first").product;
        Assert.True(product.hasReceipt);
        Assert.Same(product, Billing.PendingPurchases[product.transactionID]);

        Collection.Tutorial.Enabled = true;
        // While the tutorial runs, redeeming keeps the receipt and shows text 699 as a colored
        // toast. Once the tutorial ends, the pending receipt is redeemed within half a second.
        Billing.TryToRedeem();
        Engine.Run(1f);
        Assert.True(product.hasReceipt);
        Assert.Contains("<#E04349>" + Localization.Get(699) + "</color>", ToastView.Messages);

        Collection.Tutorial.Enabled = false;
        Engine.Run(0.5f);
        Assert.False(product.hasReceipt);
    }

    [Fact]
    public void ShopFindsItemsAndTheClosestGemPack()
    {
        Scene.Boot();
        Assert.Equal(Collection.GetShopItems().Count, Shop.ShopItems.Count);
        var wood = Shop.Get("shop_wood");
        Assert.Null(Shop.GetBySku(null));
        Assert.Equal("gem_shop_item_4", Shop.GetBySku("gems.fourth").Id);
        Assert.Same(wood, Shop.GetCostGainForObject(Collection.GetObject<Resource>("resource_wood")).ShopItem);
        Assert.Equal("resource_gem", Shop.Get(wood).costId);

        // Packs 1 and 2 and the discounts are hidden; 1400 is not strictly above 1400.
        Assert.Equal("gem_shop_item_3", Shop.GetClosestGemIAP(100).ShopItem.Id);
        Assert.Equal("gem_shop_item_4", Shop.GetClosestGemIAP(1400).ShopItem.Id);
        // No visible pack lies above 35000, so the answer is null; clearing the hide list through
        // ParsePlayfab makes pack 1 the answer for 100.
        Assert.Null(Shop.GetClosestGemIAP(35000));
        GlobalSettings.ParsePlayfab(new Dictionary<string, string> { { GlobalSettings.SHOP_ITEMS_HIDE, "" } });
        Assert.Equal("gem_shop_item_1", Shop.GetClosestGemIAP(100).ShopItem.Id);
    }

    [Fact]
    public void BuyingInGamePaysCostsAndGivesToTheFilteredPeople()
    {
        Scene.Boot();
        var bought = new List<string>();
        ShopManager.onBuy.AddListener(costGain => bought.Add(costGain.origin.Id));
        var castaway = Collection.GetObject<Person>("person_castaway");
        var witch = Collection.GetObject<Person>("person_damsel_witch");

        // Each call resolves the shop item, then its cost and gain, and pays; onBuy reports the
        // three origins in that order.
        Assert.True(Shop.TryToPay(Shop.Get(Shop.Get("shop_wood"))));
        Assert.True(Shop.TryToPay(Shop.Get(Shop.Get("shop_energy"))));
        Assert.True(Shop.TryToPay(Shop.Get(Shop.Get("shop_skill"))));
        Assert.Equal(new[] { "shop_wood", "shop_energy", "shop_skill" }, bought);
        // The three costs total 35, taking 50 gems down to 15. Energy goes only to the castaway,
        // so the witch keeps 0.
        Assert.Equal(15, Gems);
        Assert.Equal(200, Collection.GetObject<Resource>("resource_wood").Amount.Current);
        Assert.Equal(10, castaway.Energy.Current);
        Assert.Equal(0, witch.Energy.Current);
        Assert.Equal(3, castaway.FindSkill(SkillType.Exploration).Current);

        Engine.Run(0.1f);
        var skill = Shop.Get(Shop.Get("shop_skill"));
        // Right after the skill purchase it cannot be paid again, even though gems remain at 15
        // and CanBuy still answers true; the gate can be neither paid nor bought.
        Assert.False(Shop.TryToPay(skill));
        Assert.Equal(15, Gems);
        Assert.True(Shop.CanBuy(skill));
        var gate = Shop.Get(Shop.Get("shop_gate"));
        Assert.False(Shop.CanPay(gate) || Shop.CanBuy(gate));

        // An item sold for money goes to the store, which answers unpaid.
        var answers = Answers();
        // TryToPay returns true here, yet the unapproved store answer is false and gems stay at
        // 15.
        Assert.True(Shop.TryToPay(Shop.Get(Shop.Get("gem_shop_item_3"))));
        Engine.Run(0.5f);
        Assert.Equal(new[] { "False gems.third" }, answers);
        Assert.Equal(15, Gems);
    }

    [Fact]
    public void PriceTagsShowIconsAndValuesAndCostsCanBeRemoved()
    {
        Scene.Boot();
        var energy = Shop.Get(Shop.Get("shop_energy"));
        var tags = Shop.GetPriceTags(energy);
        // The tags list the gem cost as -5 and the energy gain as 10, each with its icon name.
        Assert.Equal(new[] { "icons/resource_gem -5", "icons/enT 10" }, tags.Select(t => t.icon.name + " " + t.text));
        Assert.Equal("icons/exT", Shop.GetPriceTags(Shop.Get(Shop.Get("shop_skill")))[1].icon.name);

        Collection.GetObject<Resource>("resource_gem").Amount.Current = 0;
        // With no gems left, removing the cost clears the tags and makes the item payable.
        Shop.RemoveCost(energy);
        Assert.False(energy.HasCost);
        Assert.Empty(Shop.GetPriceTags(energy));
        Assert.True(Shop.CanPay(energy));
    }
}
