// The start: does the game's part and no more. It loads the mod folder, constructs the mod as the
// game does, then draws frames of the gizmo grid and clicks where a player would, printing what
// the mod drew or did at each step.
using ALRIVIK.Spellbook;
using RimWorld;
using UnityEngine;
using Verse;

// Walks up from the build output folder, one parent at a time, to the first folder holding
// About/About.xml, and takes that folder as the mod's root.
string root = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(root, "About", "About.xml")))
{
    root = Path.GetDirectoryName(root);
}

// Set before the mod is constructed, so the settings path built from it points into a fresh empty
// folder and no earlier saved settings are read.
GenFilePaths.ConfigFolderPath = Directory.CreateTempSubdirectory("spellbook-example").FullName;
MagicBookMod mod = new MagicBookMod(new ModContentPack(root));

Console.WriteLine($"Mod settings category: {mod.SettingsCategory()}");
// A null event becomes a plain repaint, so this frame only draws the settings page into an 860 by
// 600 rect.
StandInScreen.Frame(null, () => mod.DoSettingsWindowContents(new Rect(0f, 0f, 860f, 600f)));
Console.WriteLine("Settings page:\n" + StandInScreen.Print());

Pawn alice = new Pawn { def = new ThingDef { defName = "Human", label = "human", race = new RaceProperties { Humanlike = true } }, LabelShort = "Alice" };
// Order -10 puts this ability first, because the grid sorts buttons by Order ascending and the
// other commands keep 0.
alice.gizmos.Add(new Command_Ability(new Ability { def = new AbilityDef { defName = "Skip" }, pawn = alice }, alice) { defaultLabel = "skip", Order = -10f });
alice.gizmos.Add(new Command_VerbTarget { defaultLabel = "shoot", ownerThing = alice, verb = new Verb { caster = alice, verbProps = new VerbProperties { label = "rifle" } } });
bool drafted = false;
// The toggle reads and flips this local through its two lambdas, so its state lasts across frames.
alice.gizmos.Add(new Command_Toggle { defaultLabel = "draft", isActive = () => drafted, toggleAction = () => drafted = !drafted });
alice.gizmos.Add(new Command_Action { defaultLabel = "fire at will", action = () => Console.WriteLine("  -> Alice fires at will") });
Pawn bob = new Pawn { def = new ThingDef { defName = "Husky", label = "husky", race = new RaceProperties { Animal = true } }, LabelShort = "Bob" };
bob.gizmos.Add(new Command_Action { defaultLabel = "release", action = () => Console.WriteLine("  -> Bob is released") });
object[] selection = { alice, bob };

// One step: a frame with the player's input, then a plain frame whose drawn lines are printed.
void Step(string what, Event ev)
{
    Console.WriteLine($"\n{what}:");
    StandInScreen.Frame(ev, () => GizmoGridDrawer.DrawGizmoGridFor(selection, out _));
    StandInScreen.Frame(null, () => GizmoGridDrawer.DrawGizmoGridFor(selection, out _));
    Console.WriteLine(StandInScreen.Print());
}

Step("Gizmo grid for Alice and Bob", null);
Step("Click on the spell book", StandInScreen.ClickOn("<Spell book>"));
Step("Open the Add tab", StandInScreen.ClickOn("Add"));
Step("Click the search box", StandInScreen.ClickOn("search:"));
// Each character goes in its own KeyDown frame. The search box takes keys only because the earlier
// click gave it focus.
foreach (char c in "fire")
{
    StandInScreen.Frame(StandInScreen.Key(c), () => GizmoGridDrawer.DrawGizmoGridFor(selection, out _));
}

Step("Type \"fire\" in the search", null);
Step("Turn edit mode on", StandInScreen.ClickOn("Edit"));
Step("Click the tile of \"fire at will\" to store it", StandInScreen.ClickOn("<Fire at will>"));
// Read after the edit-mode click, so it shows what that click stored in the shared settings.
Console.WriteLine($"Saved include rules: {string.Join(", ", MagicBookMod.Settings.includedSignatures)}");
Step("Click the spell book to close it", StandInScreen.ClickOn("<Spell book>"));
Step("Click the spell book again", StandInScreen.ClickOn("<Spell book>"));
Step("Click \"fire at will\" in the book", StandInScreen.ClickOn("<Fire at will>"));
Console.WriteLine($"Book window open: {Find.WindowStack.Windows.OfType<MagicBookWindow>().Any()}");
Step("Open the book again", StandInScreen.ClickOn("<Spell book>"));
// The grid draws first. The window stack then sees the Escape, if it is still unused, and closes
// the topmost window whose closeOnCancel is set.
Step("Press Escape", StandInScreen.Key('\0', KeyCode.Escape));
Console.WriteLine($"Book window open: {Find.WindowStack.Windows.OfType<MagicBookWindow>().Any()}");
