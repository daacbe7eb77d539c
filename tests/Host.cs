using ALRIVIK.Spellbook;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALRIVIK.Spellbook.Tests;

/// <summary>Does the game's part: loads the mod folder once per process and draws frames.</summary>
public static class Host
{
    private static MagicBookMod mod;

    public static string RootDir
    {
        get
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "About", "About.xml")))
            {
                dir = Path.GetDirectoryName(dir);
            }

            return dir;
        }
    }

    /// <summary>The mod as the game constructs it, with defaults, no open window and no saved file.</summary>
    public static MagicBookMod Mod()
    {
        if (mod == null)
        {
            GenFilePaths.ConfigFolderPath = Directory.CreateTempSubdirectory("spellbook").FullName;
            mod = new MagicBookMod(new ModContentPack(RootDir));
        }

        foreach (Window window in Find.WindowStack.Windows.ToList())
        {
            window.Close(false);
        }

        File.Delete(mod.SettingsPath);
        MagicBookMod.Settings.ResetToDefaults();
        return mod;
    }

    public static Pawn Colonist(string name, params Gizmo[] gizmos) => Pawn(name, new RaceProperties { Humanlike = true }, gizmos);

    public static Pawn Pawn(string name, RaceProperties race, params Gizmo[] gizmos)
    {
        Pawn pawn = new Pawn { def = new ThingDef { defName = name, label = name, category = ThingCategory.Pawn, race = race }, LabelShort = name };
        pawn.gizmos.AddRange(gizmos);
        return pawn;
    }

    public static Command_Ability Ability(string defName, Pawn pawn, float order = 0f)
    {
        Command_Ability command = new Command_Ability(new Ability { def = new AbilityDef { defName = defName }, pawn = pawn }, pawn) { defaultLabel = defName, Order = order };
        pawn.gizmos.Add(command);
        return command;
    }

    /// <summary>One frame of the grid for the selection, giving the gizmo under the mouse; the event is a plain repaint when null.</summary>
    public static Gizmo Frame(Event ev, params object[] selected)
    {
        Gizmo mouseover = null;
        StandInScreen.Frame(ev, () => GizmoGridDrawer.DrawGizmoGridFor(selected, out mouseover));
        return mouseover;
    }

    /// <summary>A frame with a click on the topmost line that shows the text, then a plain frame to show the outcome.</summary>
    public static void Click(string text, object selected, int button = 0)
    {
        Frame(StandInScreen.ClickOn(text, button), selected);
        Frame(null, selected);
    }

    public static MagicBookWindow Window => Find.WindowStack.Windows.OfType<MagicBookWindow>().SingleOrDefault();

    /// <summary>Draws the grid, then types each character as a key press.</summary>
    public static void Type(string text, params object[] selected)
    {
        foreach (char c in text)
        {
            Frame(StandInScreen.Key(c), selected);
        }

        Frame(null, selected);
    }

    public static MagicBookSettings Saved()
    {
        MagicBookSettings saved = new MagicBookSettings();
        Scribe.Load(mod.SettingsPath, saved);
        return saved;
    }

    public static bool Drawn(string text) => StandInScreen.Lines.Any(l => l.Text.Contains(text));
}
