/*
 * Describes one command offered to the book: the button, its signature, the object it belongs to,
 * whether its kind is stored by default and whether it ends up stored after rules, plus display
 * text and an icon derived from these.
 */
using UnityEngine;
using Verse;

namespace ALRIVIK.Spellbook;

public class MagicBookEntry
{
    public readonly Gizmo Gizmo;
    public readonly string Signature;
    public readonly object Owner;
    public readonly bool DefaultStored;
    /// <summary>
    /// Stored is the final decision after include and exclude rules; DefaultStored reflects only
    /// the kind's auto-store setting.
    /// </summary>
    public readonly bool Stored;

    public MagicBookEntry(Gizmo gizmo, string signature, object owner, bool defaultStored, bool stored)
    {
        Gizmo = gizmo;
        Signature = signature;
        Owner = owner;
        DefaultStored = defaultStored;
        Stored = stored;
    }

    public string Label
    {
        get
        {
            if (Gizmo is Command command && !command.Label.NullOrEmpty())
            {
                return command.LabelCap;
            }

            return Gizmo.GetType().Name;
        }
    }

    public string OwnerLabel
    {
        get
        {
            if (Owner is Pawn pawn)
            {
                return pawn.LabelShortCap;
            }

            if (Owner is Thing thing)
            {
                return thing.LabelShortCap;
            }

            if (Owner is ISelectable selectable)
            {
                string inspect = selectable.GetInspectString();
                // Uses the first line of the inspect string, or the owner's type name when that
                // string is empty.
                return !inspect.NullOrEmpty() ? inspect.Split('\n')[0] : Owner.GetType().Name;
            }

            return "ALRIVIK_SpellBook_Unassigned".Translate();
        }
    }

    public Texture Icon
    {
        get
        {
            if (Gizmo is Command command && command.icon != null)
            {
                return command.icon;
            }

            if (Owner is Thing thing)
            {
                return thing.def.uiIcon;
            }

            return BaseContent.BadTex;
        }
    }

    /// <summary>
    /// Depends on DefaultStored alone, so an excluded command of an auto-stored kind still shows
    /// the default label.
    /// </summary>
    public string RuleLabel => DefaultStored ? "ALRIVIK_SpellBook_DefaultRule".Translate() : "ALRIVIK_SpellBook_CustomRule".Translate();
}
