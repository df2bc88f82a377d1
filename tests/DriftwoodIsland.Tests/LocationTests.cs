/*
 * Exercises the location models loaded from the booted game data. It covers an explore site moving
 * from its discover part to its search part, work states tied to an Assignment, and all-or-nothing
 * payment of resources and parts. It also covers stories, locks, labor production under the bottle
 * effect, and the lock, seal and age rules on Base. Worker builds a person with a digging skill
 * and a work window, and Wood builds a wood modifier whose Current is usually negative. Each test
 * boots a fresh scene, so amounts such as 100 wood start from the game data.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using Xunit;

public class LocationTests
{
    static Person Worker(float digging, DateTime start, DateTime end)
    {
        var person = new Person { Id = "worker", WorkStart = start, WorkEnd = end };
        person.Skills.Add(new Skill { Type = SkillType.Digging, Current = digging });
        return person;
    }

    static ItemModifier Wood(float current)
    {
        return new ItemModifier { Item = Collection.GetObject<Resource>("resource_wood"), Current = current };
    }

    [Fact]
    public void ExploreSwitchesFromDiscoverToSearch()
    {
        Scene.Boot();
        var explore = Collection.GetObject<Explore>("explore_waterfall");
        Assert.True(explore.HasDiscover() && explore.IsDiscover() && explore.HasSearch());
        Assert.False(explore.IsSearch());
        Assert.True(explore.HasAvailableParts() && explore.Search.HasAvailableParts());

        explore.Search.Unlock();
        // Negative dynamic costs become positive maxima: -7 turns into a discover cost with Max 7,
        // while the search cost stays empty until the switch below.
        explore.Discover.DynamicCost = new List<ItemModifier> { Wood(-7) };
        explore.Search.DynamicCost = new List<ItemModifier> { Wood(-15) };
        Assert.True(explore.IsSearch() && explore.IsDiscover());
        explore.CreateDynamicCost();
        Assert.Equal(7, explore.Discover.Cost[0].Max);
        Assert.Empty(explore.Search.Cost);

        // The switch locks discover and opens search. The explore then takes search's cost list
        // itself (Max 15, nothing paid yet), a 600-second duration and an unlimited amount.
        explore.ChangeFromDiscoverToSearch();
        Assert.True(explore.Discover.IsLocked());
        Assert.False(explore.Search.IsLocked());
        Assert.Equal(TimeSpan.FromSeconds(600), explore.Duration.Value);
        Assert.True(explore.Amount.Unlimited);
        Assert.Same(explore.Search.Cost, explore.Cost);
        Assert.Equal(15, explore.Cost[0].Max);
        Assert.Equal(0, explore.Cost[0].Current);
    }

    [Fact]
    public void WorkStatesAndPayingAllOrNothing()
    {
        Scene.Boot();
        var hut = Collection.GetObject<Build>("build_hut_1");
        // With no Assignment every work state is false; after that, each assignment state answers
        // exactly one of the queries.
        Assert.False(hut.IsOccupied() || hut.IsBusyWorking() || hut.IsReadyForWork() || hut.IsDoneWorking());
        hut.Assignment = new Assignment { State = AssignmentState.Busy };
        Assert.True(hut.IsOccupied() && hut.IsBusyWorking());
        hut.Assignment.State = AssignmentState.Ready;
        Assert.True(hut.IsReadyForWork() && !hut.IsBusyWorking());
        hut.Assignment.State = AssignmentState.Done;
        Assert.True(hut.IsDoneWorking());
        Assert.False(hut.ContainsGemCost());
        Assert.True(Collection.GetObject<Build>("build_hut_2").ContainsGemCost());
        Assert.Equal(1, hut.NumberOfParts());

        var wood = Collection.GetObject<Resource>("resource_wood");
        var planks = Collection.GetObject<Part>("part_plank");
        // Without the two planks nothing is taken, not even the wood the player has. Once the
        // planks exist, both the 50 wood and the planks are paid, and the resource view shows the
        // new 50.
        Assert.False(hut.Pay());
        Assert.Equal(100, wood.Amount.Current);
        Assert.False(hut.IsPayed());

        planks.Amount.Current = 2;
        Assert.True(hut.Pay());
        Assert.True(hut.IsPayed());
        Assert.Equal(50, wood.Amount.Current);
        Assert.Equal(0, planks.Amount.Current);
        Assert.Equal(50, Game.ResourcesView.Shown["resource_wood"]);

        var waterfall = Collection.GetObject<Explore>("explore_waterfall");
        waterfall.Search.Unlock();
        // The search part's part count decides whether it can be paid, unless World.UseParts is
        // off.
        Assert.True(waterfall.CanPay());
        waterfall.Search.Parts[0].Current = 0;
        Assert.False(waterfall.CanPay());
        Collection.World.UseParts = false;
        Assert.True(waterfall.CanPay());

        var beach = Collection.GetObject<Forage>("forage_beach");
        Assert.True(beach.HasConsumables());
        Assert.Equal(2, beach.NumOfConsumables());
        // Changing the forage's item drops its consumable count from 2 to 0.
        beach.ItemAmount.Item = wood;
        Assert.Equal(0, beach.NumOfConsumables());
    }

    [Fact]
    public void StoriesAndLocksOnLocations()
    {
        Scene.Boot();
        var valley = Collection.GetObject<Explore>("explore_valley");
        var story = new Story { Id = "story_fight", Enemy = new Enemy { Id = "enemy_crab" }, Garden = new Garden { Id = "garden" } };
        Assert.Null(valley.GetEnemy());
        // Adding the same story twice keeps one. Removing the last one by id leaves Stories null
        // rather than empty, and removing by object clears it as well.
        valley.AddStory(story);
        valley.AddStory(story);
        Assert.Single(valley.Stories);
        Assert.Same(story.Enemy, valley.GetEnemy());
        Assert.Same(story.Garden, valley.GetGarden());
        valley.RemoveStory("story_fight");
        Assert.Null(valley.Stories);
        Assert.False(valley.HasStories());
        valley.AddStory(story);
        valley.RemoveStory(story);
        Assert.False(valley.HasStories());

        var now = Hourglass.ProjectedNow;
        var worker = Worker(1, now.AddHours(-1), now.AddHours(1));
        valley.Amount.Unlimited = true;
        valley.Assignment = new Assignment { People = { worker } };
        // Locking a location drops its Assignment and frees the worker whose work window is still
        // open.
        valley.Lock();
        Assert.True(valley.IsLocked());
        Assert.Null(valley.Assignment);
        Assert.False(worker.IsBusy());

        var raft = Collection.GetObject<Build>("build_raft");
        raft.DynamicCost = new List<ItemModifier> { Wood(-30) };
        // Lock then Unlock rebuilds the cost from the dynamic cost: wood -30 becomes a wood cost
        // with Max 30.
        LocationExtension.Lock(raft);
        LocationExtension.Unlock(raft);
        Assert.False(raft.IsLocked());
        Assert.Equal("resource_wood", raft.Cost[0].Item.Id);
        Assert.Equal(30, raft.Cost[0].Max);
    }

    [Fact]
    public void LaborProducesPerPersonAndSplitsAtBottleBounds()
    {
        Scene.Boot();
        var quarry = Collection.GetObject<Labor>("labor_quarry");
        var bottle = Collection.World.BottleEffect;
        var now = Hourglass.ProjectedNow;
        Assert.True(quarry.HasProduction());

        quarry.Assignment = new Assignment { People = { Worker(3, now.AddHours(-1), now.AddHours(1)), Worker(5, now.AddHours(-1), now.AddHours(1)) } };
        // Two diggers give 6 an hour. While the bottle window covers now, the rate doubles to 12,
        // and two hours on, past both work ends, it is 0.
        Assert.Equal(6, quarry.Calculate(now).Current);
        bottle.EffectStart = now.AddMinutes(-1);
        bottle.EffectEnd = now.AddMinutes(1);
        Assert.Equal(12, quarry.Calculate(now).Current);
        Assert.Equal(0, quarry.Calculate(now.AddHours(2)).Current);

        // 5 an hour for two hours, doubled in the first: 10 + 5.
        var start = now.AddHours(-2);
        quarry.Assignment = new Assignment { People = { Worker(6, now.AddHours(-3), now.AddHours(1)) } };
        bottle.EffectStart = start;
        bottle.EffectEnd = start.AddHours(1);
        Assert.Equal(15, quarry.Production(start, now).Current, 3);
        bottle.EffectStart = start.AddMinutes(30);
        bottle.EffectEnd = start.AddMinutes(60);
        // With the bottle active from minute 30 to 60, the first half hour gives 2.5, the second 5
        // and the last hour 5, which makes 12.5.
        Assert.Equal(12.5f, quarry.Production(start, now).Current, 3);

        // A reward person, unlocked, digs like anyone: 3 + 2 + 2.
        var witch = Collection.GetObject<Person>("person_damsel_witch");
        witch.Unlock();
        witch.WorkStart = now.AddHours(-1);
        witch.WorkEnd = now.AddHours(1);
        quarry.Assignment.People.Add(witch);
        Assert.Equal(7, quarry.Calculate(now).Current);
        Collection.World.BottleEffect = null;
        // The bottle windows set above are already past at now, so removing the bottle effect
        // altogether also leaves 7.
        Assert.Equal(7, quarry.Calculate(now).Current);
    }

    [Fact]
    public void LocksSealsAndAge()
    {
        Scene.Boot();
        // The game data's open parts count as unlocked once, its locked ones as never.
        Assert.False(Collection.GetObject<Explore>("explore_valley").Discover.IsSealed());
        Assert.True(Collection.GetObject<Explore>("explore_waterfall").Search.IsSealed());
        // A Base built locked is both locked and sealed; its first Unlock stamps CreationTime with
        // now and unseals it.
        var model = new Base { Lock = { State = true } };
        Assert.True(model.IsLocked() && model.IsSealed());
        model.Unlock();
        var created = model.CreationTime;
        Assert.True((Hourglass.ProjectedNow - created).TotalSeconds < 1);
        Assert.False(model.IsSealed() || model.IsLocked());
        model.Lock();
        model.CreationTime = created.AddHours(-1);
        // A later unlock keeps the earlier CreationTime, and Lock.Count is 2 after the unlock,
        // lock, unlock sequence.
        model.Unlock();
        Assert.Equal(created.AddHours(-1), model.CreationTime);
        Assert.Equal(2, model.Lock.Count);

        // Created an hour ago, the model is older than 59 minutes but not older than 61.
        Assert.True(model.IsOldEnough(TimeSpan.FromMinutes(59)));
        Assert.False(model.IsOldEnough(TimeSpan.FromMinutes(61)));

        model.Blacklist(true);
        Assert.True(model.IsBlacklisted());
        Base none = null;
        // These queries are called on a null Base without throwing, so they are extension methods,
        // and each answers false.
        Assert.False(none.IsLocked() || none.IsSealed() || none.IsBlacklisted() || none.IsOldEnough(TimeSpan.Zero));
    }

    [Fact]
    public void DiagnosticTexts()
    {
        // CheckInfo prints canTrigger and progress but not random; RangeCheck prints all its
        // fields, with check and equal left at their defaults.
        Assert.Equal("[CheckInfo]\ncanTrigger: True\nprogress: 0.5\n", new CheckInfo { canTrigger = true, progress = 0.5f, random = 9 }.ToString());
        Assert.Equal("[RangeCheck]\ncheck: False\ntarget: 2\nless: 1\nmore: 3\nequal: 0\n", new RangeCheck { target = 2, less = 1, more = 3 }.ToString());
    }
}
