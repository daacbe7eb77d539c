/*
 * Tests of the spell book popup, driven the way a player would use it. Each test resets the shared
 * mod state with Host.Mod and builds a colonist. It then clicks, types and presses keys on the
 * text lines that StandInScreen records, and checks the drawn text, the open MagicBookWindow and
 * the settings file on disk. With default settings Alice's ability is stored in the book and her
 * action command stays on the grid. Settings, the window stack and the screen size are static and
 * shared between tests, so each test starts from Host.Mod and restores any screen size it changes.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace ALRIVIK.Spellbook.Tests;

public class BookWindowTests
{
    /// <summary>
    /// The call counter is returned through a one-element array because the lambda must capture a
    /// local; C# does not allow a lambda to capture an out parameter.
    /// </summary>
    private static Pawn Alice(out int[] fired)
    {
        int[] count = { 0 };
        fired = count;
        Pawn alice = Host.Colonist("Alice", new Command_Action { defaultLabel = "Fire", action = () => count[0]++ });
        Host.Ability("Skip", alice);
        // One frame is drawn first so the grid builds the book context and the book gizmo before
        // any test clicks on it.
        Host.Frame(null, alice);
        return alice;
    }

    [Fact]
    public void BookOpensAPopupWithTheStoredEntriesByOwner()
    {
        Host.Mod();
        Pawn alice = Alice(out _);
        // The book gizmo's rectangle is taken before opening so the popup's placement can be
        // checked against it.
        Rect book = StandInScreen.Lines.Single(l => l.Text.StartsWith("<Spell book>")).Rect;

        Host.Click("<Spell book>", alice);
        Rect window = Host.Window.windowRect;
        // With room above, the popup sits wholly above the book and keeps at least 12 pixels from
        // both screen edges.
        Assert.True(window.yMax <= book.y && window.x >= 12f && window.xMax <= UI.screenWidth - 12f);
        // Skip is stored, Fire is the one command still available, and Alice is the one selected
        // owner.
        Assert.True(Host.Drawn("1 stored, 1 available, 1 selected"));
        Assert.True(Host.Drawn("Stored 1") && Host.Drawn("Free 1"));
        // Skip appears exactly once, inside the window, which shows that it has been taken off the
        // grid.
        Assert.True(Host.Drawn("Alice") && Host.Drawn("1 cmds") && StandInScreen.Lines.Count(l => l.Text == "<Skip>") == 1);

        // An ability added while the window is open shows up in its counts on the next frame, with
        // no need to reopen it.
        Host.Ability("Jump", alice);
        Host.Frame(null, alice);
        Assert.True(Host.Drawn("2 stored, 1 available, 1 selected") && Host.Drawn("2 cmds"));

        // Clicking the book gizmo again toggles the window closed.
        Host.Click("<Spell book>", alice);
        Assert.Null(Host.Window);

        // Once actions are stored automatically, every command is already in the book, so the Add
        // view shows its all-stored message.
        MagicBookMod.Settings.autoActionGizmos = true;
        Host.Click("<Spell book>", alice);
        Host.Click("Add", alice);
        Assert.True(Host.Drawn("Every command is already in the book."));
        Host.Frame(StandInScreen.Key('\0', KeyCode.Escape), alice);
        Assert.Null(Host.Window);
    }

    [Fact]
    public void SearchNarrowsByCommandOwnerOrTypeName()
    {
        Host.Mod();
        Pawn alice = Alice(out _);
        Host.Ability("Jump", alice);
        Host.Frame(null, alice);
        Host.Click("<Spell book>", alice);
        Host.Click("search:", alice);

        // "sk" matches Skip's label, so Jump drops out of the list.
        Host.Type("sk", alice);
        Assert.True(Host.Drawn("1 cmds") && !StandInScreen.Lines.Any(l => l.Text == "<Jump>"));
        // Two backspaces clear "sk", and "ALI" matches the owner name Alice regardless of case, so
        // both abilities show.
        Host.Type("\b\b" + "ALI", alice);
        Assert.True(Host.Drawn("2 cmds"));
        Host.Click("Add", alice);
        // In the Add view the search text is kept; "command_action" matches Fire by its type name
        // regardless of case.
        Host.Type("\b\b\b" + "command_action", alice);
        Assert.True(Host.Drawn("1 cmds"));
        // "command_actionzz" matches nothing, so the empty-search message is drawn.
        Host.Type("zz", alice);
        Assert.True(Host.Drawn("No command matches the search."));
    }

    [Fact]
    public void EditModeIncludesExcludesAndResetsWithSavedRules()
    {
        Host.Mod();
        Pawn alice = Alice(out int[] fired);
        Host.Click("<Spell book>", alice);
        Host.Click("Edit", alice);
        // Edit mode is on, and the Edit toggle shows [x].
        Assert.True(Host.Drawn("[x]"));
        // The signatures are read from the live context so the saved rule lists can be checked
        // against them.
        string skip = MagicBookState.CurrentContext.Entries.Single(e => e.Label == "Skip").Signature;
        string fire = MagicBookState.CurrentContext.Entries.Single(e => e.Label == "Fire").Signature;

        Host.Frame(StandInScreen.At("<Skip>"), alice);
        Assert.True(Host.Drawn("tip: Click to take this command out of the book."));
        // In edit mode, clicking a stored command excludes it and saves at once; the book is then
        // empty, so the grid gizmo shows "+".
        Host.Click("<Skip>", alice);
        Assert.Contains(skip, Host.Saved().excludedSignatures);
        Assert.True(Host.Drawn("<Spell book> +") && Host.Drawn("The book is empty."));

        // The Add view lists Fire. Clicking it in edit mode stores it through an include rule and
        // does not run it.
        Host.Click("Add", alice);
        Host.Frame(StandInScreen.At("<Fire>"), alice);
        Assert.True(Host.Drawn("tip: Click to store this command in the book."));
        Host.Click("<Fire>", alice);
        Assert.Contains(fire, Host.Saved().includedSignatures);
        Assert.Equal(0, fired[0]);

        Host.Click("Book", alice);
        // In the Book view, clicking Fire in edit mode drops its include rule instead of adding an
        // exclude, while Skip's exclusion stays.
        Host.Click("<Fire>", alice);
        Assert.Empty(Host.Saved().includedSignatures);
        Assert.Contains(skip, Host.Saved().excludedSignatures);
        // The book is empty again, so Fire and Skip each appear once on the grid.
        Assert.Equal(2, StandInScreen.Lines.Count(l => l.Text == "<Fire>" || l.Text == "<Skip>"));
        Assert.Equal(0, fired[0]);

        Host.Click("Edit", alice);
        Assert.True(Host.Drawn("[ ]"));
    }

    [Fact]
    public void UsingACommandFromTheBook()
    {
        Host.Mod();
        MagicBookMod.Settings.autoActionGizmos = true;
        Pawn alice = Alice(out int[] fired);
        // Alice's last gizmo is the Skip ability that the Alice helper added.
        Command_Ability skip = (Command_Ability)alice.gizmos.Last();
        // The extra option gives a right-click something to show.
        skip.floatMenuOptions.Add(new FloatMenuOption("Skip far", null));
        Host.Click("<Spell book>", alice);

        // A right-click on a command with options opens its float menu and leaves the book window
        // open.
        Host.Click("<Skip>", alice, button: 1);
        Assert.NotNull(Host.Window);
        Assert.Single(Find.WindowStack.Windows.OfType<FloatMenu>());
        Host.Frame(StandInScreen.Key('\0', KeyCode.Escape), alice);

        // A left click on a stored command runs it once and closes the window.
        Host.Click("<Fire>", alice);
        Assert.Equal(1, fired[0]);
        Assert.Null(Host.Window);

        // With actions no longer auto-stored, Fire is listed in the Add view; clicking it there
        // neither runs it nor closes the window.
        MagicBookMod.Settings.autoActionGizmos = false;
        Host.Click("<Spell book>", alice);
        Host.Click("Add", alice);
        Host.Click("<Fire>", alice);
        Assert.Equal(1, fired[0]);
        Assert.NotNull(Host.Window);
    }

    [Fact]
    public void RightClickWithoutOptionsActsOutsideEditModeAndIsSwallowedInIt()
    {
        Host.Mod();
        MagicBookMod.Settings.autoActionGizmos = true;
        Pawn alice = Alice(out int[] fired);
        Host.Click("<Spell book>", alice);
        Host.Click("Edit", alice);

        // In edit mode, a right-click on a command with no options does nothing and opens no menu.
        Host.Click("<Fire>", alice, button: 1);
        Assert.Equal(0, fired[0]);
        Assert.Empty(Find.WindowStack.Windows.OfType<FloatMenu>());
        Host.Click("Edit", alice);
        // Outside edit mode, the same right-click runs the command as a left click would and
        // closes the window.
        Host.Click("<Fire>", alice, button: 1);
        Assert.Equal(1, fired[0]);
        Assert.Null(Host.Window);
    }

    [Fact]
    public void WindowGoesBelowTheBookWhenThereIsNoRoomAbove()
    {
        Host.Mod();
        Pawn alice = Alice(out _);
        // A 600-pixel screen leaves too little room above the book, so the popup opens below it at
        // y 40.
        UI.screenHeight = 600;
        try
        {
            // This redraw places the book gizmo for the new screen height before the click.
            Host.Frame(null, alice);
            Host.Click("<Spell book>", alice);
            Assert.Equal(40f, Host.Window.windowRect.y);
        }
        finally
        {
            // The screen height is static and shared with the other tests, so it is restored even
            // when an assertion fails.
            UI.screenHeight = 1080;
        }
    }
}
