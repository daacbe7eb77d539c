/*
 * Holds the saved add-on options: which owner categories the book applies to, which command kinds
 * are stored automatically, and per-signature include and exclude lists. The lists are what gets
 * saved; hash sets built lazily from them answer lookups and are dropped whenever the lists change
 * or are reloaded. Include, Exclude and ResetRule write settings to disk themselves, while the
 * reset and clear methods leave writing to the caller.
 */
using System.Collections.Generic;
using Verse;

namespace ALRIVIK.Spellbook;

public class MagicBookSettings : ModSettings
{
    public List<string> includedSignatures = new List<string>();
    public List<string> excludedSignatures = new List<string>();

    public bool affectHumanlike = true;
    public bool affectAnimals;
    public bool affectMechs;
    public bool affectBuildings;
    public bool affectItems;
    public bool affectOtherObjects;

    public bool autoAbilityGizmos = true;
    public bool autoVerbGizmos;
    public bool autoTargetGizmos;
    public bool autoToggleGizmos;
    public bool autoActionGizmos;
    public bool autoOtherGizmos;

    /// <summary>
    /// Lookup caches mirroring the two lists; null means they are rebuilt on next access.
    /// </summary>
    private HashSet<string> includedSet;
    private HashSet<string> excludedSet;

    private HashSet<string> IncludedSet => includedSet ?? (includedSet = new HashSet<string>(includedSignatures));

    private HashSet<string> ExcludedSet => excludedSet ?? (excludedSet = new HashSet<string>(excludedSignatures));

    public override void ExposeData()
    {
        Scribe_Collections.Look(ref includedSignatures, "includedSignatures", LookMode.Value);
        Scribe_Collections.Look(ref excludedSignatures, "excludedSignatures", LookMode.Value);
        Scribe_Values.Look(ref affectHumanlike, "affectHumanlike", true);
        Scribe_Values.Look(ref affectAnimals, "affectAnimals");
        Scribe_Values.Look(ref affectMechs, "affectMechs");
        Scribe_Values.Look(ref affectBuildings, "affectBuildings");
        Scribe_Values.Look(ref affectItems, "affectItems");
        Scribe_Values.Look(ref affectOtherObjects, "affectOtherObjects");
        Scribe_Values.Look(ref autoAbilityGizmos, "autoAbilityGizmos", true);
        Scribe_Values.Look(ref autoVerbGizmos, "autoVerbGizmos");
        Scribe_Values.Look(ref autoTargetGizmos, "autoTargetGizmos");
        Scribe_Values.Look(ref autoToggleGizmos, "autoToggleGizmos");
        Scribe_Values.Look(ref autoActionGizmos, "autoActionGizmos");
        Scribe_Values.Look(ref autoOtherGizmos, "autoOtherGizmos");

        // Loading leaves a list null when nothing was saved under its key, and the caches are
        // dropped so they are rebuilt from the loaded lists.
        includedSignatures ??= new List<string>();
        excludedSignatures ??= new List<string>();
        Invalidate();
    }

    public bool IsIncluded(string signature)
    {
        return !signature.NullOrEmpty() && IncludedSet.Contains(signature);
    }

    public bool IsExcluded(string signature)
    {
        return !signature.NullOrEmpty() && ExcludedSet.Contains(signature);
    }

    /// <summary>
    /// A known owner is judged by its own category. With no owner, an empty selection falls back to
    /// affectOtherObjects; otherwise the command is allowed if any selected object's category is
    /// enabled, so a colonist plus an item with only affectHumanlike on is allowed.
    /// </summary>
    public bool IsOwnerAllowed(object owner, IReadOnlyList<object> selectedObjects)
    {
        if (owner != null)
        {
            return IsSingleObjectAllowed(owner);
        }

        if (selectedObjects == null || selectedObjects.Count == 0)
        {
            return affectOtherObjects;
        }

        foreach (object selectedObject in selectedObjects)
        {
            if (IsSingleObjectAllowed(selectedObject))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Any kind without its own arm, Other included, uses autoOtherGizmos.
    /// </summary>
    public bool ShouldAutoStore(MagicBookGizmoKind kind)
    {
        return kind switch
        {
            MagicBookGizmoKind.Ability => autoAbilityGizmos,
            MagicBookGizmoKind.Verb => autoVerbGizmos,
            MagicBookGizmoKind.Target => autoTargetGizmos,
            MagicBookGizmoKind.Toggle => autoToggleGizmos,
            MagicBookGizmoKind.Action => autoActionGizmos,
            _ => autoOtherGizmos
        };
    }

    /// <summary>
    /// Removing from the excluded set first keeps a signature in at most one list; the lists are
    /// then rebuilt from the sets, the caches dropped and the settings written.
    /// </summary>
    public void Include(string signature)
    {
        if (signature.NullOrEmpty())
        {
            return;
        }

        ExcludedSet.Remove(signature);
        IncludedSet.Add(signature);
        SyncLists();
        Commit();
    }

    public void Exclude(string signature)
    {
        if (signature.NullOrEmpty())
        {
            return;
        }

        IncludedSet.Remove(signature);
        ExcludedSet.Add(signature);
        SyncLists();
        Commit();
    }

    /// <summary>
    /// With both rules gone, the command falls back to its kind's auto-store setting.
    /// </summary>
    public void ResetRule(string signature)
    {
        if (signature.NullOrEmpty())
        {
            return;
        }

        IncludedSet.Remove(signature);
        ExcludedSet.Remove(signature);
        SyncLists();
        Commit();
    }

    /// <summary>
    /// Restores the same defaults as the field declarations and ExposeData; nothing is written
    /// here, since the settings window calls WriteSettings afterwards.
    /// </summary>
    public void ResetToDefaults()
    {
        includedSignatures.Clear();
        excludedSignatures.Clear();
        affectHumanlike = true;
        affectAnimals = false;
        affectMechs = false;
        affectBuildings = false;
        affectItems = false;
        affectOtherObjects = false;
        autoAbilityGizmos = true;
        autoVerbGizmos = false;
        autoTargetGizmos = false;
        autoToggleGizmos = false;
        autoActionGizmos = false;
        autoOtherGizmos = false;
        Invalidate();
    }

    /// <summary>
    /// Empties the book, with no custom rules and no auto-stored kinds, while the owner category
    /// switches keep their values.
    /// </summary>
    public void ClearBookGizmos()
    {
        includedSignatures.Clear();
        excludedSignatures.Clear();
        autoAbilityGizmos = false;
        autoVerbGizmos = false;
        autoTargetGizmos = false;
        autoToggleGizmos = false;
        autoActionGizmos = false;
        autoOtherGizmos = false;
        Invalidate();
    }

    public void ClearCustomRules()
    {
        includedSignatures.Clear();
        excludedSignatures.Clear();
        Invalidate();
    }

    /// <summary>
    /// Pawns are sorted by race in the order humanlike, animal, mechanoid, and any other pawn
    /// counts as other. Remaining things go by def category: buildings use affectBuildings, items
    /// use affectItems, and the rest use affectOtherObjects.
    /// </summary>
    private bool IsSingleObjectAllowed(object obj)
    {
        if (obj is Pawn pawn)
        {
            if (pawn.RaceProps?.Humanlike == true)
            {
                return affectHumanlike;
            }

            if (pawn.RaceProps?.Animal == true)
            {
                return affectAnimals;
            }

            if (pawn.RaceProps?.IsMechanoid == true)
            {
                return affectMechs;
            }

            return affectOtherObjects;
        }

        if (obj is Building)
        {
            return affectBuildings;
        }

        if (obj is Thing thing)
        {
            return thing.def.category switch
            {
                ThingCategory.Building => affectBuildings,
                ThingCategory.Item => affectItems,
                ThingCategory.Pawn => affectOtherObjects,
                _ => affectOtherObjects
            };
        }

        return affectOtherObjects;
    }

    /// <summary>
    /// Assigns new list objects built from the sets, so code holding the old list references won't
    /// see the change.
    /// </summary>
    private void SyncLists()
    {
        includedSignatures = new List<string>(IncludedSet);
        excludedSignatures = new List<string>(ExcludedSet);
    }

    private void Invalidate()
    {
        includedSet = null;
        excludedSet = null;
    }

    /// <summary>
    /// Drops the caches even though they were just synced, then saves through the mod instance when
    /// one exists.
    /// </summary>
    private void Commit()
    {
        Invalidate();
        MagicBookMod.Instance?.WriteSettings();
    }
}
