/*
 * Tests of the mod's settings page and of its translation keys. The page is drawn through
 * StandInScreen in an 860 by 600 rectangle and clicked by its visible text. Every change must
 * update MagicBookSettings and reach the saved file at once. A second test scans the mod's source
 * files for key literals and checks that each one has a translation.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Verse;
using Xunit;

namespace ALRIVIK.Spellbook.Tests;

public class SettingsPageTests
{
    [Fact]
    public void SettingsPageShowsSectionsAndSavesEachChange()
    {
        MagicBookMod mod = Host.Mod();
        MagicBookSettings settings = MagicBookMod.Settings;
        Action page = () => mod.DoSettingsWindowContents(new Rect(0f, 0f, 860f, 600f));
        Assert.Equal("Spell book", mod.SettingsCategory());

        StandInScreen.Frame(null, page);
        Assert.True(Host.Drawn("Choose whose commands"));
        Assert.True(Host.Drawn("Owners") && Host.Drawn("Stored automatically"));
        // There are twelve checkboxes across the owner and auto-store sections, drawn with "[x] "
        // or "[ ] " prefixes.
        Assert.Equal(12, StandInScreen.Lines.Count(l => l.Text.StartsWith("[x] ") || l.Text.StartsWith("[ ] ")));
        // Three whole-bracketed lines are the page's buttons.
        Assert.Equal(3, StandInScreen.Lines.Count(l => l.Text.StartsWith("[") && l.Text.EndsWith("]")));

        StandInScreen.Frame(StandInScreen.ClickOn("Animals"), page);
        Assert.True(settings.affectAnimals);
        Assert.True(Host.Saved().affectAnimals);

        StandInScreen.Frame(StandInScreen.ClickOn("[Reset defaults]"), page);
        Assert.False(Host.Saved().affectAnimals);

        // Clear custom rules empties the rule lists and leaves the auto-store flags at their
        // defaults.
        settings.Include("some command");
        StandInScreen.Frame(StandInScreen.ClickOn("[Clear custom rules]"), page);
        Assert.Empty(Host.Saved().includedSignatures);
        Assert.True(Host.Saved().autoAbilityGizmos);

        settings.affectAnimals = true;
        // Clear book turns the auto-store flags off and leaves the owner flags alone.
        StandInScreen.Frame(StandInScreen.ClickOn("[Clear book]"), page);
        Assert.False(Host.Saved().autoAbilityGizmos);
        Assert.True(Host.Saved().affectAnimals);
    }

    [Fact]
    public void EveryTranslatedKeyHasAText()
    {
        Host.Mod();
        string source = string.Concat(Directory.GetFiles(Path.Combine(Host.RootDir, "src"), "*.cs").Select(File.ReadAllText));
        // A key is taken up to its closing quote, so only complete key literals are checked, each
        // one once.
        foreach (string key in Regex.Matches(source, "ALRIVIK_SpellBook_[A-Za-z_]+\"").Select(m => m.Value.TrimEnd('"')).Distinct())
        {
            Assert.NotEqual(key, key.Translate().ToString());
        }

        // An unknown key translates to itself, which is why the loop above compares each
        // translation with its key.
        Assert.Equal("ALRIVIK_SpellBook_Missing", "ALRIVIK_SpellBook_Missing".Translate().ToString());
        // The arguments fill the subtitle's placeholders in order: stored, available, selected.
        Assert.Equal("2 stored, 5 available, 1 selected", "ALRIVIK_SpellBook_WindowSubtitle".Translate("2", "5", "1").ToString());
    }
}
