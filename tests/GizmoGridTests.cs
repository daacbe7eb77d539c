/*
 * Tests of how the patched gizmo grid moves commands into the book gizmo. Commands join the book
 * by their kind, by their owner's category, and by explicit include, exclude and reset rules. The
 * tests also cover where the book sorts on the grid, what the grid leaves untouched, and the
 * fallback when preparing the grid fails. Each test resets with Host.Mod, builds owners and their
 * gizmos, draws frames through Host.Frame, and checks the drawn lines,
 * MagicBookState.CurrentContext and the saved settings.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace ALRIVIK.Spellbook.Tests;

public class GizmoGridTests
{
    /// <summary>
    /// A Command of no specific subclass, standing for the "other" kind of command.
    /// </summary>
    private class PlainCommand : Command
    {
    }

    /// <summary>
    /// A designator, used to show that designators are never made into book entries.
    /// </summary>
    private class TestDesignator : Designator
    {
    }

    [Fact]
    public void GridReplacesStoredCommandsByTheBook()
    {
        Host.Mod();
        Pawn alice = Host.Colonist("Alice", new Command_Action { defaultLabel = "Fire", Order = 5f });
        Host.Ability("Skip", alice, order: 3f);

        Host.Frame(null, alice);
        Assert.False(Host.Drawn("<Skip>"));
        Assert.True(Host.Drawn("<Fire>"));
        Assert.True(Host.Drawn("<Spell book> 1"));
        // Host.Frame returns the hovered gizmo, here the book. Its order sits just below the
        // lowest stored command: Skip's 3 gives 2.99.
        Assert.Equal(2.99f, Host.Frame(StandInScreen.At("<Spell book>"), alice).Order, 3);

        // With abilities not auto-stored the book is empty and shows "+". It then sorts at 4.99,
        // just below Fire's 5.
        MagicBookMod.Settings.autoAbilityGizmos = false;
        Host.Frame(null, alice);
        Assert.True(Host.Drawn("<Skip>") && Host.Drawn("<Spell book> +"));
        Assert.Equal(4.99f, Host.Frame(StandInScreen.At("<Spell book>"), alice).Order, 3);
    }

    [Theory]
    [InlineData("humanlike")]
    [InlineData("animal")]
    [InlineData("mech")]
    [InlineData("building")]
    [InlineData("item")]
    [InlineData("other")]
    public void OwnerCategoryDecidesWhetherItsCommandsJoinTheBook(string category)
    {
        Host.Mod();
        MagicBookSettings settings = MagicBookMod.Settings;
        // Humanlike owners are turned off so that every category starts out unaffected; the other
        // categories are shown off by default by the first frame.
        settings.affectHumanlike = false;
        settings.autoActionGizmos = true;
        Thing owner = category switch
        {
            "humanlike" => Host.Colonist("Alice"),
            "animal" => Host.Pawn("Bob", new RaceProperties { Animal = true }),
            "mech" => Host.Pawn("Lancer", new RaceProperties { IsMechanoid = true }),
            "building" => new Building { def = new ThingDef { label = "turret", category = ThingCategory.Building } },
            "item" => new Thing { def = new ThingDef { label = "stone", category = ThingCategory.Item } },
            _ => new Thing { def = new ThingDef { label = "tree", category = ThingCategory.Plant } }
        };
        owner.gizmos.Add(new Command_Action { defaultLabel = "Fire" });

        // While the owner's category is unaffected, Fire stays on the grid and no book is drawn.
        Host.Frame(null, owner);
        Assert.True(Host.Drawn("<Fire>"));
        Assert.False(Host.Drawn("<Spell book>"));

        // Only the flag for this owner's category is turned on.
        switch (category)
        {
            case "humanlike": settings.affectHumanlike = true; break;
            case "animal": settings.affectAnimals = true; break;
            case "mech": settings.affectMechs = true; break;
            case "building": settings.affectBuildings = true; break;
            case "item": settings.affectItems = true; break;
            default: settings.affectOtherObjects = true; break;
        }

        // Fire now moves into the book, and the book gizmo shows a count of 1.
        Host.Frame(null, owner);
        Assert.False(Host.Drawn("<Fire>"));
        Assert.True(Host.Drawn("<Spell book> 1"));
    }

    [Fact]
    public void EachAutoStoreSettingStoresItsKindAlone()
    {
        Host.Mod();
        MagicBookSettings settings = MagicBookMod.Settings;
        Pawn alice = Host.Colonist("Alice", new Command_VerbTarget { defaultLabel = "Shoot" }, new Command_Target { defaultLabel = "Aim" },
            new Command_Toggle { defaultLabel = "Draft" }, new Command_Action { defaultLabel = "Fire" }, new PlainCommand { defaultLabel = "Wait" });
        Host.Ability("Skip", alice);
        // Each command label is paired with the one auto-store setting for its kind.
        var kinds = new (string Label, Action Enable)[]
        {
            ("Skip", () => settings.autoAbilityGizmos = true), ("Shoot", () => settings.autoVerbGizmos = true),
            ("Aim", () => settings.autoTargetGizmos = true), ("Draft", () => settings.autoToggleGizmos = true),
            ("Fire", () => settings.autoActionGizmos = true), ("Wait", () => settings.autoOtherGizmos = true)
        };

        foreach (var kind in kinds)
        {
            // ClearBookGizmos turns every auto-store flag off, so each pass stores exactly one
            // kind.
            settings.ClearBookGizmos();
            kind.Enable();
            Host.Frame(null, alice);
            Assert.Equal(kind.Label, MagicBookState.CurrentContext.StoredEntries.Single().Label);
            // All six commands stay entries in the context whether they are stored or not.
            Assert.Equal(6, MagicBookState.CurrentContext.Entries.Count);
        }
    }

    [Fact]
    public void IncludeExcludeAndResetRulesOverrideTheKind()
    {
        Host.Mod();
        MagicBookSettings settings = MagicBookMod.Settings;
        Command_Action fire = new Command_Action { defaultLabel = "Fire" };
        Pawn alice = Host.Colonist("Alice", fire);
        Command_Ability skip = Host.Ability("Skip", alice);

        // An include rule stores an action that its kind would leave out, and an exclude rule
        // keeps out an ability that its kind would store.
        settings.Include(MagicBookSignature.For(fire));
        settings.Exclude(MagicBookSignature.For(skip));
        Host.Frame(null, alice);
        Assert.True(Host.Drawn("<Skip>"));
        Assert.False(Host.Drawn("<Fire>"));
        // Rules are written to the settings file as soon as they are set.
        Assert.Contains(MagicBookSignature.For(fire), Host.Saved().includedSignatures);

        // Resetting a rule removes it, so each command falls back to its kind's default.
        settings.ResetRule(MagicBookSignature.For(fire));
        settings.ResetRule(MagicBookSignature.For(skip));
        Host.Frame(null, alice);
        Assert.False(Host.Drawn("<Skip>"));
        Assert.True(Host.Drawn("<Fire>"));
        Assert.Empty(Host.Saved().excludedSignatures);
    }

    [Fact]
    public void DesignatorsExistingBooksAndLoneGridDrawsAreLeft()
    {
        Host.Mod();
        Pawn alice = Host.Colonist("Alice", new TestDesignator { defaultLabel = "Mine" });
        Command_Ability skip = Host.Ability("Skip", alice);

        Host.Frame(null, alice);
        Assert.True(Host.Drawn("<Mine>"));
        // The designator stays on the grid and never becomes an entry.
        Assert.DoesNotContain(MagicBookState.CurrentContext.Entries, e => e.Gizmo is Designator);

        // A bare DrawGizmoGrid call, outside DrawGizmoGridFor, leaves the list as it is: Skip is
        // shown and no book is added.
        StandInScreen.Frame(null, () => GizmoGridDrawer.DrawGizmoGrid(alice.gizmos, 0f, out _));
        Assert.True(Host.Drawn("<Skip>"));
        Assert.False(Host.Drawn("<Spell book>"));

        // When the list already contains a book gizmo, the grid neither adds a second book nor
        // stores Skip.
        alice.gizmos.Add(new MagicBookGizmo(MagicBookState.CurrentContext));
        Host.Frame(null, alice);
        Assert.True(Host.Drawn("<Skip>"));
        Assert.Single(StandInScreen.Lines, l => l.Text.StartsWith("<Spell book>"));
    }

    [Fact]
    public void FailureLeavesTheOriginalListAndLogsOnce()
    {
        Host.Mod();
        MagicBookMod.Settings.autoActionGizmos = true;
        // A Thing with no def makes the preparation fail.
        Thing broken = new Thing();
        broken.gizmos.Add(new Command_Action { defaultLabel = "Fire" });
        // Standard error is swapped for a StringWriter so the log can be read, and it is restored
        // in finally.
        TextWriter stderr = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try
        {
            Host.Frame(null, broken);
            Host.Frame(null, broken);
        }
        finally
        {
            Console.SetError(stderr);
        }

        // After the failure the original gizmo list is drawn unchanged.
        Assert.True(Host.Drawn("<Fire>"));
        // Two failing frames produce only one logged error.
        Assert.Single(log.ToString().Split('\n'), l => l.Contains("Failed to prepare gizmos"));
    }
}
