/*
 * Turns a command button into a text signature that identifies it across frames and selections,
 * sorts it into a MagicBookGizmoKind, and finds the object it acts for. The grid patch calls
 * IsConfigurable to filter, For to get the signature, FindOwner to pair the button with a selected
 * object, and IsDefaultStored to apply the per-kind auto-store settings. The settings' include and
 * exclude lists hold these signatures, so changing their format leaves saved rules unmatched.
 */
using System.Text;
using RimWorld;
using Verse;

namespace ALRIVIK.Spellbook;

public static class MagicBookSignature
{
    /// <summary>
    /// For returns a non-empty string for every non-null gizmo, so in practice only null, the book
    /// itself and designators are refused.
    /// </summary>
    public static bool IsConfigurable(Gizmo gizmo)
    {
        if (gizmo == null || gizmo is MagicBookGizmo)
        {
            return false;
        }

        if (gizmo is Designator)
        {
            return false;
        }

        return !For(gizmo).NullOrEmpty();
    }

    public static bool IsDefaultStored(Gizmo gizmo)
    {
        // Before settings exist, only ability commands count as stored by default, matching the
        // autoAbilityGizmos default.
        return MagicBookMod.Settings?.ShouldAutoStore(KindFor(gizmo)) ?? gizmo is Command_Ability;
    }

    /// <summary>
    /// The tests run in this order, so a gizmo that matches several checks takes the first kind
    /// listed.
    /// </summary>
    public static MagicBookGizmoKind KindFor(Gizmo gizmo)
    {
        if (gizmo is Command_Ability)
        {
            return MagicBookGizmoKind.Ability;
        }

        if (gizmo is Command_VerbTarget)
        {
            return MagicBookGizmoKind.Verb;
        }

        if (gizmo is Command_Target)
        {
            return MagicBookGizmoKind.Target;
        }

        if (gizmo is Command_Toggle)
        {
            return MagicBookGizmoKind.Toggle;
        }

        if (gizmo is Command_Action)
        {
            return MagicBookGizmoKind.Action;
        }

        return MagicBookGizmoKind.Other;
    }

    /// <summary>
    /// Starts with the runtime type's full name and adds fields per kind; for example an ability
    /// command whose def is named Skip gives the type name followed by "|ability:Skip". Missing
    /// parts become placeholder words, so two commands lacking the same data share one signature.
    /// The plain-gizmo fallback writes Order with at most three decimals, so 5.12345 becomes
    /// "5.123".
    /// </summary>
    public static string For(Gizmo gizmo)
    {
        if (gizmo == null)
        {
            return null;
        }

        StringBuilder builder = new StringBuilder();
        builder.Append(gizmo.GetType().FullName);

        if (gizmo is Command_Ability ability)
        {
            builder.Append("|ability:");
            builder.Append(ability.Ability?.def?.defName ?? "unknown");
            return builder.ToString();
        }

        if (gizmo is Command_VerbTarget verb)
        {
            builder.Append("|verb:");
            builder.Append(verb.ownerThing?.def?.defName ?? "noOwnerThing");
            builder.Append("|");
            builder.Append(verb.verb?.verbProps?.label ?? "noVerbLabel");
            builder.Append("|");
            builder.Append(verb.verb?.EquipmentSource?.def?.defName ?? "noEquipment");
            return builder.ToString();
        }

        if (gizmo is Command_Toggle toggle)
        {
            builder.Append("|toggle:");
            builder.Append(StableId(toggle));
            return builder.ToString();
        }

        if (gizmo is Command_Target target)
        {
            builder.Append("|target:");
            builder.Append(StableId(target));
            return builder.ToString();
        }

        if (gizmo is Command_Action action)
        {
            builder.Append("|action:");
            builder.Append(StableId(action));
            return builder.ToString();
        }

        if (gizmo is Command command)
        {
            builder.Append("|command:");
            builder.Append(StableId(command));
            builder.Append("|");
            builder.Append(command.groupKey);
            builder.Append("|");
            builder.Append(command.groupKeyIgnoreContent);
            return builder.ToString();
        }

        builder.Append("|gizmo:");
        builder.Append(gizmo.Order.ToString("0.###"));
        return builder.ToString();
    }

    /// <summary>
    /// Prefers tutorTag, then defaultLabel, then the class name, so commands of one class with
    /// neither tag nor label get the same id.
    /// </summary>
    private static string StableId(Command command)
    {
        if (!command.tutorTag.NullOrEmpty())
        {
            return command.tutorTag;
        }

        if (!command.defaultLabel.NullOrEmpty())
        {
            return command.defaultLabel;
        }

        return command.GetType().Name;
    }

    /// <summary>
    /// Ability and verb commands name their owner directly; otherwise the next object queued for
    /// this signature by MagicBookState is taken and removed from the queue. With no queued owner,
    /// a sole selected object is assumed, and with several selected the owner is null.
    /// </summary>
    public static object FindOwner(Gizmo gizmo, string signature)
    {
        if (gizmo is Command_Ability ability && ability.Pawn != null)
        {
            return ability.Pawn;
        }

        if (gizmo is Command_VerbTarget verb)
        {
            if (verb.verb?.CasterPawn != null)
            {
                return verb.verb.CasterPawn;
            }

            if (verb.ownerThing != null)
            {
                return verb.ownerThing;
            }

            if (verb.verb?.caster is Thing caster)
            {
                return caster;
            }
        }

        if (MagicBookState.TryTakeOwner(signature, out object owner))
        {
            return owner;
        }

        var selectedObjects = MagicBookState.SelectedObjects;
        return selectedObjects.Count == 1 ? selectedObjects[0] : null;
    }

}
