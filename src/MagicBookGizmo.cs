/*
 * Stands in for the stored commands as one button whose badge shows the stored entry count, or "+"
 * when none are stored. Each draw records the button's screen rect in MagicBookWindow, and a click
 * opens or refreshes the window anchored there with this button's context. Grouping is turned off
 * both by flag and by the overrides, so the book never merges with other buttons.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace ALRIVIK.Spellbook;

public class MagicBookGizmo : Command
{
    private readonly MagicBookContext context;

    public MagicBookGizmo(MagicBookContext context)
    {
        this.context = context;
        defaultLabel = "ALRIVIK_SpellBook_Label".Translate();
        defaultDesc = "ALRIVIK_SpellBook_Desc".Translate();
        icon = MagicBookTextures.BookIcon;
        activateSound = SoundDefOf.Tick_High;
        tutorTag = "ALRIVIK_SpellBook";
        groupable = false;
    }

    public override string TopRightLabel => context.StoredEntries.Count > 0 ? context.StoredEntries.Count.ToString() : "+";

    public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms)
    {
        // Height is fixed at 75, and this static rect is overwritten on every draw, so a click
        // uses the position from the latest draw.
        MagicBookWindow.LastAnchorRect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), Height);
        return base.GizmoOnGUI(topLeft, maxWidth, parms);
    }

    public override void ProcessInput(Event ev)
    {
        base.ProcessInput(ev);
        MagicBookWindow.OpenOrUpdate(context, MagicBookWindow.LastAnchorRect);
    }

    public override bool GroupsWith(Gizmo other)
    {
        return false;
    }

    public override void ProcessGroupInput(Event ev, List<Gizmo> group)
    {
    }
}
