/*
 * Shared static state for one gizmo grid draw: the selected objects, a flag marking the draw as in
 * progress, the latest book context and per-signature queues of owners. Begin snapshots the
 * selection and indexes which selected object produced each signature. FindOwner later dequeues
 * from those queues, and End only clears the flag, leaving the rest for the next Begin.
 */
using System;
using System.Collections.Generic;
using Verse;

namespace ALRIVIK.Spellbook;

public static class MagicBookState
{
    private static readonly List<object> selectedObjects = new List<object>();
    /// <summary>
    /// Each queue lists, in selection order, the selected objects that offer a gizmo with that
    /// signature, so repeated takes for one signature hand out successive owners.
    /// </summary>
    private static readonly Dictionary<string, Queue<object>> ownerQueues = new Dictionary<string, Queue<object>>();

    public static bool InDrawGizmoGridFor { get; private set; }

    /// <summary>
    /// Lets callers switch off the grid rewrite; nothing here sets it.
    /// </summary>
    public static bool SuppressPatch { get; set; }

    public static MagicBookContext CurrentContext { get; private set; }

    public static void Begin(IEnumerable<object> selected)
    {
        InDrawGizmoGridFor = true;
        selectedObjects.Clear();
        if (selected != null)
        {
            selectedObjects.AddRange(selected);
        }

        BuildOwnerQueues();
    }

    public static void End()
    {
        InDrawGizmoGridFor = false;
    }

    public static IReadOnlyList<object> SelectedObjects => selectedObjects;

    public static bool TryTakeOwner(string signature, out object owner)
    {
        owner = null;
        if (signature.NullOrEmpty() || !ownerQueues.TryGetValue(signature, out Queue<object> queue) || queue.Count == 0)
        {
            return false;
        }

        owner = queue.Dequeue();
        // A null queued owner is removed but reported as no owner.
        return owner != null;
    }

    public static void SetContext(MagicBookContext context)
    {
        CurrentContext = context;
        // Also hands the new context to an open book window so it shows the current entries.
        MagicBookWindow.UpdateOpenWindow(context);
    }

    private static void BuildOwnerQueues()
    {
        ownerQueues.Clear();
        for (int i = 0; i < selectedObjects.Count; i++)
        {
            object selected = selectedObjects[i];
            // An exception from one selected object is logged once, and the remaining objects are
            // still indexed.
            try
            {
                if (selected is ISelectable selectable)
                {
                    foreach (Gizmo gizmo in selectable.GetGizmos())
                    {
                        AddOwner(MagicBookSignature.For(gizmo), selected);
                    }
                }

                if (selected is Gizmo directGizmo)
                {
                    AddOwner(MagicBookSignature.For(directGizmo), selected);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorOnce("[ALRIVIK Spellbook] Failed to inspect gizmo owner: " + ex, 77192343);
            }
        }
    }

    private static void AddOwner(string signature, object owner)
    {
        if (signature.NullOrEmpty())
        {
            return;
        }

        if (!ownerQueues.TryGetValue(signature, out Queue<object> queue))
        {
            queue = new Queue<object>();
            ownerQueues[signature] = queue;
        }

        queue.Enqueue(owner);
    }
}
