// Stand-in for the game: RimWorld's things, pawns, defs, abilities and verbs as plain data that the
// host fills in.
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace Verse
{
    public interface ISelectable
    {
        IEnumerable<Gizmo> GetGizmos();

        string GetInspectString();
    }

    public enum ThingCategory { None, Pawn, Item, Building, Plant }

    public class Def
    {
        public string defName;
        public string label;
    }

    public class ThingDef : Def
    {
        public ThingCategory category;
        public Texture2D uiIcon;
        public RaceProperties race;
    }

    public class RaceProperties
    {
        public bool Humanlike { get; set; }
        public bool Animal { get; set; }
        public bool IsMechanoid { get; set; }
    }

    public class Thing : ISelectable
    {
        public ThingDef def;
        /// <summary>The commands this thing offers when selected.</summary>
        public List<Gizmo> gizmos = new List<Gizmo>();
        private string labelShort;

        public string LabelShort
        {
            get => labelShort ?? def?.label;
            set => labelShort = value;
        }

        public string LabelShortCap => LabelShort.CapitalizeFirst();

        /// <summary>
        /// Returns the list the host filled in, where the game builds a thing's commands from its
        /// state.
        /// </summary>
        public virtual IEnumerable<Gizmo> GetGizmos() => gizmos;

        public virtual string GetInspectString() => "";
    }

    public class Building : Thing
    {
    }

    public class Pawn : Thing
    {
        public RaceProperties RaceProps => def?.race;
    }

    public class VerbProperties
    {
        public string label;
    }

    public class Verb
    {
        public VerbProperties verbProps;
        public Thing caster;

        public Thing EquipmentSource { get; set; }

        public Pawn CasterPawn => caster as Pawn;
    }
}

namespace RimWorld
{
    public class AbilityDef : Def
    {
    }

    public class Ability
    {
        public AbilityDef def;
        public Pawn pawn;
    }
}
