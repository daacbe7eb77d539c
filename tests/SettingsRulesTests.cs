/*
 * Checks that a settings file written without rule lists loads with empty, usable lists and keeps
 * defaults for any missing values. It also checks how command signatures are built: the same
 * command on two owners shares one signature, while different command kinds get different
 * signatures.
 */
using System.Xml.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace ALRIVIK.Spellbook.Tests;

public class SettingsRulesTests
{
    [Fact]
    public void SavedFileWithoutListsLoadsEmptyListsAndDefaults()
    {
        MagicBookMod mod = Host.Mod();
        // The hand-written file sets only affectItems.
        new XDocument(new XElement("SettingsBlock", new XElement("ModSettings", new XElement("affectItems", "True")))).Save(mod.SettingsPath);

        MagicBookSettings loaded = Host.Saved();
        Assert.Empty(loaded.includedSignatures);
        Assert.Empty(loaded.excludedSignatures);
        // affectItems comes from the file, and the values missing from the file keep their
        // defaults.
        Assert.True(loaded.affectItems && loaded.affectHumanlike && loaded.autoAbilityGizmos);
        // The loaded lists are usable, so Include works on them right away.
        loaded.Include("a");
        Assert.True(loaded.IsIncluded("a"));
        Assert.False(loaded.IsExcluded("a"));
    }

    [Fact]
    public void SignaturesTellKindsAndSameCommandsOfTwoOwnersStaySeparate()
    {
        Host.Mod();
        MagicBookMod.Settings.autoActionGizmos = true;
        Pawn alice = Host.Colonist("Alice", new Command_Action { defaultLabel = "Fire" });
        Pawn carl = Host.Colonist("Carl", new Command_Action { defaultLabel = "Fire" });

        Host.Frame(null, alice, carl);
        // With two colonists selected, each gets its own entry, in selection order.
        Assert.Equal(new object[] { alice, carl }, MagicBookState.CurrentContext.Entries.Select(e => e.Owner));
        Assert.Equal(MagicBookState.CurrentContext.Entries[0].Signature, MagicBookState.CurrentContext.Entries[1].Signature);
        // A signature is the command's full type name, a kind tag and the label, and it does not
        // depend on the owner.
        Assert.Equal("Verse.Command_Action|action:Fire", MagicBookState.CurrentContext.Entries[0].Signature);
        // The kind tag keeps a toggle and an action with the same label apart.
        Assert.NotEqual(MagicBookSignature.For(new Command_Toggle { defaultLabel = "Fire" }), MagicBookSignature.For(new Command_Action { defaultLabel = "Fire" }));
    }
}
