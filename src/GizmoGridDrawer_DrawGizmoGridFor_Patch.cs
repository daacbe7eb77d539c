/*
 * Brackets each full gizmo grid draw: the prefix records the selection and marks the draw as
 * active, and the finalizer clears that mark even if drawing throws.
 */
using HarmonyLib;
using RimWorld;
using System.Collections.Generic;

namespace ALRIVIK.Spellbook;

[HarmonyPatch(typeof(GizmoGridDrawer), nameof(GizmoGridDrawer.DrawGizmoGridFor))]
public static class GizmoGridDrawer_DrawGizmoGridFor_Patch
{
    public static void Prefix(IEnumerable<object> selectedObjects)
    {
        MagicBookState.Begin(selectedObjects);
    }

    public static void Finalizer()
    {
        MagicBookState.End();
    }
}
