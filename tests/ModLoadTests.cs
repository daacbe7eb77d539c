/*
 * Checks that constructing the mod publishes it as the single instance with settings that save to
 * disk, and that it patches both grid-drawing methods under its Harmony id.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;

namespace ALRIVIK.Spellbook.Tests;

public class ModLoadTests
{
    [Fact]
    public void ModLoadPublishesItselfAndPatchesTheGrid()
    {
        MagicBookMod mod = Host.Mod();

        Assert.Same(mod, MagicBookMod.Instance);
        Assert.NotNull(MagicBookMod.Settings);
        MagicBookMod.Settings.affectAnimals = true;
        mod.WriteSettings();
        // WriteSettings persists the in-memory change to the file that Host.Saved reads.
        Assert.True(Host.Saved().affectAnimals);
        foreach (MethodInfo method in new[] { AccessTools.Method(typeof(GizmoGridDrawer), nameof(GizmoGridDrawer.DrawGizmoGrid)), AccessTools.Method(typeof(GizmoGridDrawer), nameof(GizmoGridDrawer.DrawGizmoGridFor)) })
        {
            // Harmony lists the mod's id among the owners of patches on each of the two methods.
            Assert.Contains("ALRIVIK.spellbook", Harmony.GetPatchInfo(method).Owners);
        }
    }
}
