/*
 * Checks ShopManager's gem pricing on a freshly booted scene per test, with Scene.Settings
 * overriding named settings given as key and value pairs. Resource amounts convert to gems along
 * piecewise linear ranges, are divided by the resource's weight and rounded up; rush prices weigh
 * each tier of remaining time by its factor; instant buys merge the gems for missing items and for
 * time into one cost. Costs are modifiers with a negative Current, gains a positive one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using Xunit;

public class EconomyTests
{
    static ShopManager Shop { get { return ShopManager.instance; } }
    static Item Get(string id) { return Collection.GetObject<Item>(id); }
    /// <summary>
    /// A negative current is an amount to spend and a positive one an amount to receive, as the
    /// assertions below use them.
    /// </summary>
    static ItemModifier Mod(string id, float current) { return new ItemModifier { Item = Get(id), Current = current }; }

    [Fact]
    public void GemPricesFollowTheRangesWeightAndTag()
    {
        Scene.Boot();
        Scene.Settings("resource_conversion.resource_range_1", 100, "resource_conversion.resource_range_2", 1000,
            "resource_conversion.gem_range_1", 5, "resource_conversion.gem_range_2", 50, "resource_factors.factor_wood", 50);
        // 550 wood lies halfway between 100 and 1000, so the gem line from 5 to 50 gives 27.5; the
        // asserted 55 is 27.5 divided by 0.5, in line with the wood factor of 50.
        var cost = Shop.CalculateCost(Mod("resource_wood", -550));
        Assert.Equal("resource_gem", cost.Item.Id);
        Assert.Equal(-55, cost.Current);
        Assert.Equal(-55, Shop.CalculateCost(550f, (Resource)Get("resource_wood")).Current);
        // CalculateGain runs the conversion backwards: 55 gems buy 550 wood.
        Assert.Equal(550, Shop.CalculateGain(55, (Resource)Get("resource_wood")).Current);
        var plank = Mod("part_plank", -2);
        // A part is not converted: the same modifier object comes back.
        Assert.Same(plank, Shop.CalculateCost(plank));

        Collection.CookBook.Tag = "H";
        // Under tag H the modifier form gives 27.5 rounded up to 28, with the wood factor left
        // out, while the amount-and-resource form still gives 55.
        Assert.Equal(-28, Shop.CalculateCost(Mod("resource_wood", -550)).Current);
        Assert.Equal(-55, Shop.CalculateCost(550f, (Resource)Get("resource_wood")).Current);
    }

    [Fact]
    public void RangeBoundsAndExtrapolationWithDefaults()
    {
        Scene.Boot();
        // Wood weighs 0.9: 25 gems at 100 (the top of the first range), 100 at 400, and past the top
        // range the last range's line goes on.
        Assert.Equal(-28, Shop.CalculateCost(Mod("resource_wood", -100)).Current);
        Assert.Equal(-112, Shop.CalculateCost(Mod("resource_wood", -400)).Current);
        Assert.Equal(-3667, Shop.CalculateCost(Mod("resource_wood", -240000)).Current);
    }

    [Fact]
    public void BuyQueueBuysGemsFirstThenWhatIsMissing()
    {
        Scene.Boot();
        Get("resource_wood").Amount.Current = 10;
        // Two planks need 40 wood through the shop; the 30 wood missing cost ceil(30 / 4 / 0.9) = 9
        // gems, merged with the 5 gems asked for.
        var queue = Shop.PurchaseQueue(new List<ItemModifier> { Mod("part_plank", -2), Mod("resource_gem", -5) });
        var order = queue.Select(m => m.Item.Id + ":" + m.Current).ToList();
        // Gems to spend come first, merged into one entry; the bought items follow as gains, in no
        // order the test relies on.
        Assert.Equal("resource_gem:-14", order[0]);
        Assert.Equal(new[] { "part_plank:2", "resource_wood:30" }, order.Skip(1).OrderBy(o => o));
        Assert.True(Shop.CanPay(queue));
        Assert.True(Shop.TryToPay(queue));
        // 36 gems left after paying 14 means 50 before; wood is the 10 in stock plus the 30
        // bought.
        Assert.Equal(36, Get("resource_gem").Amount.Current);
        Assert.Equal(40, Get("resource_wood").Amount.Current);
        Assert.Equal(2, Get("part_plank").Amount.Current);

        // 1000 gems cannot be paid: nothing is bought, wood stays at 40, and one of the two
        // entries is still queued after the failed attempt.
        var unpayable = new Queue<ItemModifier>(new[] { Mod("resource_gem", -1000), Mod("resource_wood", 50) });
        Assert.False(Shop.CanPay(unpayable));
        Assert.False(Shop.TryToPay(unpayable));
        Assert.Single(unpayable);
        Assert.Equal(40, Get("resource_wood").Amount.Current);
    }

    [Fact]
    public void RushTiersAndHalfCost()
    {
        Scene.Boot();
        Scene.Settings("rush.range_1", 60, "rush.range_2", 600, "rush.range_3", 3600, "rush.factor_1", 3, "rush.factor_2", 2, "rush.factor_3", 1);
        // 4000 s weighs 540 s at factor 3, 3000 s at factor 2 and 400 s at factor 1, 8020 in all;
        // × 2 / 6000 = 2.67, rounded up to 3. The first 60 s are free, so 60 s costs nothing and
        // 61 s costs 1.
        Assert.Equal(-3, Shop.CalculateRushCost(4000).Current);
        Assert.Equal(new float[] { 0, -1, -1, -3 }, new[] { 60, 61, 600, 3600 }.Select(d => Shop.CalculateRushCost(d).Current));

        var hut = Collection.GetObject<Build>("build_hut_1");
        // The hut's price stays at 3 after 3100 s of its build have passed, and drops to 1 gem
        // once a person is assigned.
        Assert.Equal(-3, Shop.CalculateRushCost(hut).Current);
        hut.Duration.Start = Hourglass.ProjectedNow.AddSeconds(-3100);
        Assert.Equal(-3, Shop.CalculateRushCost(hut).Current);
        hut.Assignment = new Assignment { People = { new Person() } };
        Assert.Equal(-1, Shop.CalculateRushCost(hut).Current);

        // Half cost is 9 gems for 61 s and for the hut and nothing for 60 s, until the version
        // override sets its own 4.
        Assert.Equal(-9, Shop.CalculateHalfCost(61).Current);
        Assert.Equal(0, Shop.CalculateHalfCost(60).Current);
        Assert.Equal(-9, Shop.CalculateHalfCost(hut).Current);
        Collection.CookBook.VersionOverride.UseHalfRushCost = true;
        Collection.CookBook.VersionOverride.HalfRushCost = 4;
        Assert.Equal(-4, Shop.CalculateHalfCost(61).Current);
    }

    [Fact]
    public void InstantBuyPricesTimeAlongTheCurveWithinClamps()
    {
        Scene.Boot();
        Scene.Settings("rush.range_1", 60, "rush.range_2", 600, "rush.range_3", 3600, "rush.factor_1", 3, "rush.factor_2", 2, "rush.factor_3", 1);
        GlobalSettings.ParsePlayfab(new Dictionary<string, string> { { "instantBuy", "{\"factor\": 2, \"min\": 1, \"max\": 41}" } });
        // The top tier reads the curve at 1: 14400 s × 300 left / 41 = 105366 s of rush, priced
        // 101766 + 2 × 3000 + 3 × 540 = 109386, × 2 / 6000 = 37 gems, doubled.
        Assert.Equal(-74, Shop.GetCostOfTimeAndHp(Collection.GetObject<Build>("build_hut_3")).Current);
        // A build with a single tier reads the curve at 0.3, not 1: a work cost of 14, not 41, so
        // 6429 s of rush: 4 gems (2 at 1), doubled.
        var raft = Collection.GetObject<Build>("build_raft");
        Assert.Equal(-8, Shop.GetCostOfTimeAndHp(raft).Current);
        // A build already at its maximum amount still costs 1 gem, the instant buy minimum.
        raft.Amount.Current = raft.Amount.Max;
        Assert.Equal(-1, Shop.GetCostOfTimeAndHp(raft).Current);
        raft.Amount.Current = 0;
        raft.Duration.Value = TimeSpan.FromDays(1000);
        Assert.Equal(-35000, Shop.GetCostOfTimeAndHp(raft).Current);

        // The hut lacks its two planks (40 wood through the shop); its wood is in stock.
        var hut = Collection.GetObject<Build>("build_hut_1");
        var time = Shop.GetCostOfTimeAndHp(hut).Current;
        var wood = (Resource)Get("resource_wood");
        var missing = Shop.GetInstantBuyMissing(hut).cost;
        Assert.Equal("resource_gem", missing.Single().Item.Id);
        Assert.Equal(Shop.CalculateCost(40f, wood).Current + time, missing[0].Current);
        // The full price adds the hut's 50 wood in stock to the 40 missing; both prices come as a
        // single gem entry that includes the time.
        Assert.Equal(Shop.CalculateCost(40f, wood).Current + Shop.CalculateCost(50f, wood).Current + time, Shop.GetInstantBuyFull(hut).cost.Single().Current);
    }

    [Fact]
    public void BuyInstantlyFinishesTheBuildThenClosesToMain()
    {
        Scene.Boot();
        var hut = Collection.GetObject<Build>("build_hut_1");
        hut.Assignment = new Assignment();
        List<Person> workers = null;
        // Records the people the hut's work starts with, keeping the previous value for other
        // builds.
        BuildManager.OnBeforeWork.AddListener((build, people) => workers = build == hut ? people : workers);
        // Cleared so the later assertions can tell when the explore view is shown again.
        Game.ExploreView.Shown = null;

        Shop.BuyInstantly(hut);
        Assert.Same(hut, Game.BuildView.HandleView.Model);
        Assert.True(Game.BuildView.HandleView.Burning);
        Assert.True(hut.IsPayed());
        Assert.Equal(100, Get("resource_wood").Amount.Current);
        Assert.True(hut.Amount.IsFull());
        Assert.Null(hut.Assignment);
        // The work started with an empty people list and the assignment was removed.
        Assert.Empty(workers);

        // The return to the main view comes after more than 1.5 s of engine time and by 2.5 s.
        Engine.Run(1.5f);
        Assert.Null(Game.ExploreView.Shown);
        Engine.Run(1f);
        Assert.NotNull(Game.ExploreView.Shown);
    }

    [Fact]
    public void RefillIsCappedByFreeCapacityAndGemsAreGenerated()
    {
        Scene.Boot();
        // With nothing asked, wood refills by 400; the shop's wood pack at 0.5 gives 250.
        Assert.Equal(400, Shop.CalculateRefill(Mod("resource_wood", 0)).Current);
        var woodPack = Shop.Get(Shop.Get("shop_wood"));
        Assert.Equal(250, Shop.CalculateRefill(woodPack, 0.5f).Current);

        var rolls = Enumerable.Range(0, 200).Select(i => Shop.GenerateGems().Current).ToList();
        // 200 default rolls all fall between 1 and 3 gems; the calls with arguments below give
        // exact amounts.
        Assert.All(rolls, gems => Assert.InRange(gems, 1, 3));
        Assert.Equal(5, Shop.GenerateGems(5, 2).Current);
        Assert.Equal(10, Shop.GenerateGems(0, 10, 0).Current);
    }
}
