/*
 * Checks the scout rover kit recipes on the crafting table: which recipes a fresh game registers,
 * that none appear with the option off or without Spaced Out, what metal a crafted kit is made of,
 * and which icon the kit and its recipes show. Each fact first calls TestGame.Start, which
 * rewrites or deletes config.json, clears the session flag and the DLC list, then starts a game.
 * Log checks read GameHost.log.Count as a mark before acting, then read only later lines through
 * LogSince.
 */
using System.Collections.Generic;
using System.Linq;
using SuperRover;
using UnityEngine;
using Xunit;

public class RecipeTests
{
    /// <summary>
    /// Kit recipes are found by this id prefix; each one's id is the prefix plus the metal name, as
    /// in the Gold and Iron lookups below.
    /// </summary>
    static List<ComplexRecipe> KitRecipes()
    {
        return ComplexRecipeManager.Get().recipes.Where(r => r.id.StartsWith("CraftingTable_ScoutRoverKit_")).ToList();
    }

    /// <summary>
    /// A standalone fabricator with no building config, which the facts drive only through its
    /// queue and completion calls.
    /// </summary>
    static ComplexFabricator Table()
    {
        GameObject table = new GameObject("CraftingTable");
        ComplexFabricator fabricator = table.AddComponent<ComplexFabricator>();
        table.SetActive(true);
        return fabricator;
    }

    [Fact]
    public void OneKitRecipePerRefinedMetalIsRegisteredOncePerSession()
    {
        // Taking the mark before the start limits the check to lines this game start wrote.
        int mark = GameHost.log.Count;
        TestGame.Start();
        Assert.Contains("[INFO] [SuperRover] Kit recipe: 10 refined metals (Iron, Copper, Gold, Lead, Aluminum, Cobalt, Steel, "
            + "Tungsten, Niobium, TempConductorSolid)", TestGame.LogSince(mark));
        Assert.Equal(10, KitRecipes().Count);
        ComplexRecipe gold = ComplexRecipeManager.Get().GetRecipe("CraftingTable_ScoutRoverKit_Gold");
        Assert.Equal((Tag)"Gold", gold.ingredients[0].material);
        // Gold example: 100 of Gold makes 1 ScoutRoverKit with a time of 45, and only the
        // CraftingTable may run it.
        Assert.Equal(100f, gold.ingredients[0].amount);
        Assert.Equal((Tag)"ScoutRoverKit", gold.results[0].material);
        Assert.Equal(1f, gold.results[0].amount);
        Assert.Equal(45f, gold.time);
        Assert.Equal(new List<Tag> { "CraftingTable" }, gold.fabricators);
        mark = GameHost.log.Count;
        // A second configure in the same session must add no recipes and log nothing, so the count
        // stays at 10.
        new CraftingTableConfig().ConfigureRecipes();
        Assert.Equal(10, KitRecipes().Count);
        Assert.Empty(TestGame.LogSince(mark));
    }

    [Fact]
    public void NoKitRecipeWithTheOptionOffOrWithoutSpacedOut()
    {
        TestGame.Start("{ \"EnableRoverRecipe\": false }");
        Assert.Empty(KitRecipes());
        // Null deletes config.json and false leaves the expansion out of activeDlcs, so even the
        // kit prefab must be absent.
        TestGame.Start(null, false);
        Assert.Empty(KitRecipes());
        Assert.Null(Assets.GetPrefab("ScoutRoverKit"));
    }

    [Fact]
    public void CraftedKitTakesTheIngredientMetal()
    {
        TestGame.Start();
        ComplexFabricator fabricator = Table();
        foreach (string metal in new[] { "Gold", "Copper" })
        {
            ComplexRecipe recipe = ComplexRecipeManager.Get().GetRecipe("CraftingTable_ScoutRoverKit_" + metal);
            // Queueing one order first lets the fact check that completing it brings the remaining
            // count back to 0.
            fabricator.SetRecipeQueueCount(recipe, 1);
            GameObject kit = fabricator.CompleteWorkingOrder(recipe)[0];
            Assert.Equal((Tag)"ScoutRoverKit", kit.GetComponent<KPrefabID>().PrefabTag);
            // The kit's element follows the ingredient, so the Gold and Copper kits differ only in
            // element, each weighing the 100 used.
            Assert.Equal(ElementLoader.GetElement(metal).id, kit.GetComponent<PrimaryElement>().ElementID);
            Assert.Equal(100f, kit.GetComponent<PrimaryElement>().Mass);
            Assert.Equal(0, fabricator.GetRemainingQueueCount(recipe));
        }
    }

    [Fact]
    public void UnknownQueueCountsAndTheOpenOrderAssertAreQuiet()
    {
        TestGame.Start();
        ComplexFabricator fabricator = Table();
        ComplexRecipe iron = ComplexRecipeManager.Get().GetRecipe("CraftingTable_ScoutRoverKit_Iron");
        // A recipe never queued reports 0 remaining instead of failing.
        Assert.Equal(0, fabricator.GetRemainingQueueCount(iron));
        int mark = GameHost.log.Count;
        fabricator.CompleteWorkingOrder(iron);
        Assert.DoesNotContain(TestGame.LogSince(mark), l => l.Contains("openOrderCount invalid"));
        // An unrelated assert must still be logged, which shows that only the openOrderCount
        // message is silenced.
        Debug.Assert(false, "another assert");
        Assert.Contains("[ASSERT] another assert", TestGame.LogSince(mark));
    }

    [Fact]
    public void TheKitAndItsRecipeShowTheCustomIcon()
    {
        TestGame.Start();
        Sprite icon = AssetLoader.LoadCustomSprite();
        Assert.NotNull(icon);
        Assert.Equal(16, icon.texture.width);
        GameObject kit = GameHost.Spawn("ScoutRoverKit", new Vector3(5f, 5f, 0f));
        // Every lookup route (by tag, by spawned object, with the ui name, by hashed name and
        // through the Sprites table) must give back the same instance.
        Assert.Same(icon, Def.GetUISprite((Tag)"ScoutRoverKit", "").Item1);
        Assert.Same(icon, Def.GetUISprite((object)kit, "").Item1);
        Assert.Same(icon, Def.GetUISprite((object)kit, "ui", false).Item1);
        Assert.Same(icon, Assets.GetSprite((Tag)"ScoutRoverKit"));
        Assert.Same(icon, Assets.GetSprite((HashedString)"ScoutRoverKit"));
        Assert.Same(icon, Assets.Sprites["ScoutRoverKit"]);
        Assert.Same(icon, ComplexRecipeManager.Get().GetRecipe("CraftingTable_ScoutRoverKit_Iron").GetUIIcon());
        // Gold keeps its own sprite, so the custom icon applies only to the kit tag.
        Sprite gold = Assets.GetSprite((Tag)"Gold");
        Assert.NotNull(gold);
        Assert.NotSame(icon, gold);
        Assert.Same(gold, Def.GetUISprite((Tag)"Gold", "").Item1);
    }
}
