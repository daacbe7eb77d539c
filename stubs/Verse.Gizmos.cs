// Stand-in for the game: RimWorld's command buttons and the gizmo grid that lays them out along the
// bottom of the screen, answering clicks as the game does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace Verse
{
    public enum GizmoState { Clear, Mouseover, Interacted, OpenedFloatMenu }

    public struct GizmoResult
    {
        public GizmoResult(GizmoState state, Event interactEvent = null)
        {
            State = state;
            InteractEvent = interactEvent;
        }

        public GizmoState State { get; }
        public Event InteractEvent { get; }
    }

    public struct GizmoRenderParms
    {
        public bool multipleSelected;
    }

    public abstract class Gizmo
    {
        public const float Height = 75f;

        public bool disabled;

        public float Order { get; set; }

        public abstract GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms);

        public virtual float GetWidth(float maxWidth) => Height;

        public virtual void ProcessInput(Event ev)
        {
        }

        public virtual bool GroupsWith(Gizmo other) => false;

        public virtual void ProcessGroupInput(Event ev, List<Gizmo> group)
        {
        }

        public virtual IEnumerable<FloatMenuOption> RightClickFloatMenuOptions => Enumerable.Empty<FloatMenuOption>();

        public virtual void GizmoUpdateOnMouseover()
        {
        }
    }

    public abstract class Command : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public Texture icon;
        public SoundDef activateSound;
        public string tutorTag;
        public bool groupable = true;
        public int groupKey;
        public int groupKeyIgnoreContent = -1;
        /// <summary>The host's menu options for a right click.</summary>
        public List<FloatMenuOption> floatMenuOptions = new List<FloatMenuOption>();

        public virtual string Label => defaultLabel;

        public string LabelCap => Label.CapitalizeFirst();

        public virtual string TopRightLabel => null;

        public override IEnumerable<FloatMenuOption> RightClickFloatMenuOptions => floatMenuOptions;

        /// <summary>Keeps the button as a drawn line and answers a mouse-down inside it.</summary>
        public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms)
        {
            Rect rect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), Height);
            StandInScreen.Record(rect, $"<{LabelCap}>" + (TopRightLabel.NullOrEmpty() ? "" : " " + TopRightLabel));
            Event ev = Event.current;
            if (ev != null && ev.type == EventType.MouseDown && Mouse.IsOver(rect) && !disabled)
            {
                if (ev.button == 0)
                {
                    return new GizmoResult(GizmoState.Interacted, ev);
                }

                if (ev.button == 1)
                {
                    return new GizmoResult(GizmoState.OpenedFloatMenu, ev);
                }
            }

            return new GizmoResult(Mouse.IsOver(rect) ? GizmoState.Mouseover : GizmoState.Clear);
        }

        public override void ProcessInput(Event ev)
        {
            activateSound?.PlayOneShotOnCamera();
        }
    }

    public class Command_Action : Command
    {
        public Action action;

        public override void ProcessInput(Event ev)
        {
            base.ProcessInput(ev);
            action?.Invoke();
        }
    }

    public class Command_Toggle : Command
    {
        public Func<bool> isActive;
        public Action toggleAction;

        public override void ProcessInput(Event ev)
        {
            base.ProcessInput(ev);
            toggleAction?.Invoke();
        }
    }

    public class Command_Target : Command
    {
    }

    /// <summary>
    /// A click only plays the base command's sound, where the game's command starts targeting with
    /// the verb.
    /// </summary>
    public class Command_VerbTarget : Command
    {
        public Verb verb;
        public Thing ownerThing;
    }

    public abstract class Designator : Command
    {
    }

    public class FloatMenuOption
    {
        public FloatMenuOption(string label, Action action)
        {
            Label = label;
            this.action = action;
        }

        public string Label { get; }
        public Action action;
    }

    /// <summary>A window listing the options; a click on one runs it and closes the menu.</summary>
    public class FloatMenu : Window
    {
        public readonly List<FloatMenuOption> options;

        public FloatMenu(List<FloatMenuOption> options)
        {
            this.options = options;
        }

        /// <summary>
        /// The base window placement centres this menu on the screen, unlike the game's float menu,
        /// which opens at the mouse.
        /// </summary>
        public override Vector2 InitialSize => new Vector2(200f, 30f * options.Count);

        public override void DoWindowContents(Rect inRect)
        {
            for (int i = 0; i < options.Count; i++)
            {
                if (Widgets.ButtonText(new Rect(inRect.x, inRect.y + 30f * i, inRect.width, 30f), options[i].Label))
                {
                    options[i].action?.Invoke();
                    Close();
                }
            }
        }
    }
}

namespace RimWorld
{
    /// <summary>
    /// Keeps only the ability and the pawn. A click runs just the base sound, where the game's
    /// command starts targeting and casting the ability.
    /// </summary>
    public class Command_Ability : Command
    {
        private readonly Ability ability;
        private readonly Pawn pawn;

        public Command_Ability(Ability ability, Pawn pawn)
        {
            this.ability = ability;
            this.pawn = pawn;
        }

        public Ability Ability => ability;
        public Pawn Pawn => pawn;
    }

    public static class GizmoGridDrawer
    {
        /// <summary>Draws the commands of the selected objects.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawGizmoGridFor(IEnumerable<object> selectedObjects, out Gizmo mouseoverGizmo)
        {
            List<Gizmo> gizmos = new List<Gizmo>();
            foreach (object selected in selectedObjects)
            {
                if (selected is ISelectable selectable)
                {
                    // Every selected object's commands are drawn, duplicates included. Unlike the
                    // game's grid, nothing is merged through GroupsWith, and ProcessGroupInput is
                    // never called.
                    gizmos.AddRange(selectable.GetGizmos());
                }
            }

            DrawGizmoGrid(gizmos, 20f, out mouseoverGizmo);
        }

        /// <summary>Lays the buttons out by Order from startX along the bottom of the screen.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DrawGizmoGrid(IEnumerable<Gizmo> gizmos, float startX, out Gizmo mouseoverGizmo)
        {
            mouseoverGizmo = null;
            float x = startX;
            float y = UI.screenHeight - 35f - Gizmo.Height;
            // All buttons go in one row sorted by Order, with no wrapping onto further rows as in
            // the game. The x position grows by width plus 5, so 75-wide buttons sit 80 apart.
            foreach (Gizmo gizmo in gizmos.OrderBy(g => g.Order).ToList())
            {
                float width = gizmo.GetWidth(200f);
                GizmoResult result = gizmo.GizmoOnGUI(new Vector2(x, y), width, new GizmoRenderParms());
                if (result.State == GizmoState.Interacted)
                {
                    gizmo.ProcessInput(result.InteractEvent);
                    Event.current.Use();
                }
                else if (result.State == GizmoState.OpenedFloatMenu)
                {
                    List<FloatMenuOption> options = gizmo.RightClickFloatMenuOptions.ToList();
                    if (options.Count > 0)
                    {
                        Find.WindowStack.Add(new FloatMenu(options));
                    }

                    Event.current.Use();
                }

                if (result.State != GizmoState.Clear)
                {
                    mouseoverGizmo = gizmo;
                }

                x += width + 5f;
            }
        }
    }
}
