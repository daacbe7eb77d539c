/*
 * Rewrites the gizmo list just before the grid is drawn, replacing stored commands with a single
 * book button. Each configurable command becomes an entry, stored entries are removed from the
 * list, and the book, carrying a fresh context, is appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace ALRIVIK.Spellbook;

[HarmonyPatch(typeof(GizmoGridDrawer), nameof(GizmoGridDrawer.DrawGizmoGrid))]
public static class GizmoGridDrawer_DrawGizmoGrid_Patch
{
    public static void Prefix(ref IEnumerable<Gizmo> gizmos)
    {
        // Acts only inside DrawGizmoGridFor, whose patch fills MagicBookState with the selection
        // this step relies on.
        if (!MagicBookState.InDrawGizmoGridFor || MagicBookState.SuppressPatch || gizmos == null)
        {
            return;
        }

        try
        {
            List<Gizmo> raw = gizmos.ToList();
            // A list that already holds a book is left unchanged, so the replacement never happens
            // twice.
            if (raw.Any(g => g is MagicBookGizmo))
            {
                return;
            }

            List<MagicBookEntry> entries = BuildEntries(raw);
            if (entries.Count == 0)
            {
                return;
            }

            List<MagicBookEntry> stored = entries.Where(e => e.Stored).ToList();
            HashSet<Gizmo> storedGizmos = new HashSet<Gizmo>(stored.Select(e => e.Gizmo));
            List<Gizmo> rest = raw.Where(g => !storedGizmos.Contains(g)).ToList();
            MagicBookContext context = new MagicBookContext(entries, MagicBookState.SelectedObjects.ToList());
            MagicBookState.SetContext(context);

            // The book sits just ahead of the lowest stored order: stored orders -100 and 5 give
            // -100.01, and with nothing stored it gets 4.99.
            MagicBookGizmo bookGizmo = new MagicBookGizmo(context)
            {
                Order = stored.Count > 0 ? stored.Min(e => e.Gizmo.Order) - 0.01f : 4.99f
            };
            rest.Add(bookGizmo);
            gizmos = rest;
        }
        catch (Exception ex)
        {
            // gizmos is reassigned only at the end of the try, so after a failure the original
            // list is drawn.
            Log.ErrorOnce("[ALRIVIK Spellbook] Failed to prepare gizmos: " + ex, 77192341);
        }
    }

    private static List<MagicBookEntry> BuildEntries(List<Gizmo> raw)
    {
        List<MagicBookEntry> entries = new List<MagicBookEntry>();
        // Holds signature and owner pairs already added; the same command for two different owners
        // yields two entries.
        HashSet<(string, object)> added = new HashSet<(string, object)>();
        MagicBookSettings settings = MagicBookMod.Settings;

        for (int i = 0; i < raw.Count; i++)
        {
            Gizmo gizmo = raw[i];
            if (!MagicBookSignature.IsConfigurable(gizmo))
            {
                continue;
            }

            string signature = MagicBookSignature.For(gizmo);
            object owner = MagicBookSignature.FindOwner(gizmo, signature);
            if (!settings.IsOwnerAllowed(owner, MagicBookState.SelectedObjects))
            {
                continue;
            }

            if (!added.Add((signature, owner)))
            {
                continue;
            }

            bool defaultStored = MagicBookSignature.IsDefaultStored(gizmo);
            // An include rule always stores, while an exclude rule only cancels default storage.
            // An excluded ability with abilities on auto is not stored, and an included toggle is
            // stored whatever the toggle setting.
            bool stored = settings.IsIncluded(signature) || (defaultStored && !settings.IsExcluded(signature));
            entries.Add(new MagicBookEntry(gizmo, signature, owner, defaultStored, stored));
        }

        return entries;
    }
}
