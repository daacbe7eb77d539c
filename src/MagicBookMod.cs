/*
 * Mod entry point: on construction it publishes itself and its loaded settings through static
 * fields and applies every Harmony patch in the assembly. The settings page draws owner-category
 * and auto-store checkboxes plus three reset buttons inside a scroll view. It tracks whether
 * anything changed during the frame and saves once at the end if so.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace ALRIVIK.Spellbook;

public class MagicBookMod : Mod
{
    /// <summary>
    /// Set in the constructor; some code reads Settings with null checks for the time before
    /// construction.
    /// </summary>
    public static MagicBookMod Instance;
    public static MagicBookSettings Settings;

    private Vector2 settingsScrollPos;

    public MagicBookMod(ModContentPack content) : base(content)
    {
        Instance = this;
        Settings = GetSettings<MagicBookSettings>();
        // PatchAll applies every HarmonyPatch class in this assembly, including the two gizmo grid
        // patches.
        new Harmony("ALRIVIK.spellbook").PatchAll();
    }

    public override string SettingsCategory()
    {
        return "ALRIVIK_SpellBook_Label".Translate();
    }

    public override void DoSettingsWindowContents(Rect inRect)
    {
        bool changed = false;
        // The scroll content height is fixed at 640, and the width leaves 18 pixels for the
        // vertical scrollbar.
        var viewRect = new Rect(0f, 0f, inRect.width - 18f, 640f);

        Widgets.BeginScrollView(inRect, ref settingsScrollPos, viewRect);
        Listing_Standard listing = new Listing_Standard();
        listing.Begin(viewRect);

        listing.Label("ALRIVIK_SpellBook_SettingsDesc".Translate());
        listing.GapLine();

        DrawSection(listing, "ALRIVIK_SpellBook_SettingsObjects".Translate());
        // Each checkbox reports whether it flipped, and the results are ORed together so any
        // change leads to one save.
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_ObjectHumanlike".Translate(), ref Settings.affectHumanlike);
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_ObjectAnimals".Translate(), ref Settings.affectAnimals);
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_ObjectMechs".Translate(), ref Settings.affectMechs);
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_ObjectBuildings".Translate(), ref Settings.affectBuildings);
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_ObjectItems".Translate(), ref Settings.affectItems);
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_ObjectOther".Translate(), ref Settings.affectOtherObjects);
        listing.GapLine();

        DrawSection(listing, "ALRIVIK_SpellBook_SettingsAutoTypes".Translate());
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_AutoAbility".Translate(), ref Settings.autoAbilityGizmos);
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_AutoVerb".Translate(), ref Settings.autoVerbGizmos);
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_AutoTarget".Translate(), ref Settings.autoTargetGizmos);
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_AutoToggle".Translate(), ref Settings.autoToggleGizmos);
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_AutoAction".Translate(), ref Settings.autoActionGizmos);
        changed |= Checkbox(listing, "ALRIVIK_SpellBook_AutoOther".Translate(), ref Settings.autoOtherGizmos);
        listing.GapLine();

        DrawSection(listing, "ALRIVIK_SpellBook_SettingsActions".Translate());
        if (listing.ButtonText("ALRIVIK_SpellBook_ResetDefaults".Translate()))
        {
            // These settings methods don't write to disk themselves, so changed is set to save
            // them below.
            Settings.ResetToDefaults();
            changed = true;
        }

        if (listing.ButtonText("ALRIVIK_SpellBook_ClearBook".Translate()))
        {
            Settings.ClearBookGizmos();
            changed = true;
        }

        if (listing.ButtonText("ALRIVIK_SpellBook_ClearCustom".Translate()))
        {
            Settings.ClearCustomRules();
            changed = true;
        }

        listing.End();
        Widgets.EndScrollView();

        if (changed)
        {
            WriteSettings();
        }
    }

    private static void DrawSection(Listing_Standard listing, string label)
    {
        // The font goes back to Small so the following rows use normal text.
        Text.Font = GameFont.Medium;
        listing.Label(label);
        Text.Font = GameFont.Small;
        listing.Gap(2f);
    }

    private static bool Checkbox(Listing_Standard listing, string label, ref bool value)
    {
        // CheckboxLabeled edits the value by reference without reporting a change, so the old
        // value is compared with the new one.
        bool before = value;
        listing.CheckboxLabeled(label, ref value);
        return before != value;
    }
}
