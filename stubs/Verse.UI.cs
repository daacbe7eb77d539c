// Stand-in for the game: RimWorld's immediate-mode widgets, windows and sounds. Nothing is
// rendered: what is drawn is kept as text lines with screen rects for the frame, and buttons
// answer a mouse-down that the host puts in Event.current.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Verse.Sound;

namespace Verse
{
    /// <summary>The game's frame loop and what was drawn in the latest frame.</summary>
    public static class StandInScreen
    {
        public static readonly List<(string Text, Rect Rect)> Lines = new List<(string, Rect)>();

        public static void Record(Rect rect, string text)
        {
            Vector2 origin = GUI.GroupOrigin;
            Lines.Add((text, new Rect(rect.x + origin.x, rect.y + origin.y, rect.width, rect.height)));
        }

        /// <summary>One frame: the event, then the host's drawing, then the open windows.</summary>
        public static void Frame(Event ev, Action draw)
        {
            Time.frameCount++;
            Lines.Clear();
            Event.current = ev ?? new Event();
            draw?.Invoke();
            Find.WindowStack.WindowStackOnGUI();
        }

        /// <summary>A mouse-down at the middle of the topmost drawn line that is the text, else the topmost that holds it.</summary>
        public static Event ClickOn(string text, int button = 0)
        {
            Event ev = At(text);
            ev.type = EventType.MouseDown;
            ev.button = button;
            return ev;
        }

        /// <summary>A repaint with the mouse at the middle of the drawn line, as ClickOn finds it.</summary>
        public static Event At(string text)
        {
            Rect rect = (Lines.Any(l => l.Text == text) ? Lines.Last(l => l.Text == text) : Lines.Last(l => l.Text.Contains(text))).Rect;
            return new Event { mousePosition = rect.center };
        }

        public static Event Key(char character, KeyCode keyCode = KeyCode.None) => new Event { type = EventType.KeyDown, character = character, keyCode = keyCode };

        public static string Print() => string.Join("\n", Lines.Select(l => $"  {l.Rect} {l.Text}"));
    }

    public static class UI
    {
        public static int screenWidth = 1920;
        public static int screenHeight = 1080;
    }

    public enum GameFont { Tiny, Small, Medium }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor;
        public static bool WordWrap = true;

        public static float LineHeight => Font == GameFont.Tiny ? 18f : Font == GameFont.Small ? 22f : 29f;
    }

    public static class Mouse
    {
        /// <summary>Tests the mouse against a rect of the current group.</summary>
        public static bool IsOver(Rect rect)
        {
            Event ev = Event.current;
            Vector2 origin = GUI.GroupOrigin;
            return ev != null && new Rect(rect.x + origin.x, rect.y + origin.y, rect.width, rect.height).Contains(ev.mousePosition);
        }
    }

    public static class GenUI
    {
        public static readonly Color SubtleMouseoverColor = new Color(0.7f, 0.7f, 0.7f);

        public static Rect ContractedBy(this Rect rect, float margin) => rect.ContractedBy(margin, margin);

        public static Rect ContractedBy(this Rect rect, float marginX, float marginY) => new Rect(rect.x + marginX, rect.y + marginY, rect.width - marginX * 2f, rect.height - marginY * 2f);

        public static Rect ExpandedBy(this Rect rect, float margin) => rect.ContractedBy(-margin);

        public static Rect Rounded(this Rect rect) => new Rect((float)Math.Round(rect.x), (float)Math.Round(rect.y), (float)Math.Round(rect.width), (float)Math.Round(rect.height));
    }

    public static class Widgets
    {
        public static void Label(Rect rect, string label) => StandInScreen.Record(rect, label);

        public static void LabelEllipses(Rect rect, string label) => Label(rect, label);

        /// <summary>True on a left mouse-down inside the rect, which uses the event.</summary>
        public static bool ButtonInvisible(Rect butRect, bool doMouseoverSound = true)
        {
            Event ev = Event.current;
            if (ev != null && ev.type == EventType.MouseDown && ev.button == 0 && Mouse.IsOver(butRect))
            {
                ev.Use();
                return true;
            }

            return false;
        }

        public static bool ButtonText(Rect rect, string label)
        {
            StandInScreen.Record(rect, $"[{label}]");
            return ButtonInvisible(rect);
        }

        /// <summary>
        /// Both colours and the sound flag are ignored; the drawn line shows only the texture's
        /// name.
        /// </summary>
        public static bool ButtonImage(Rect butRect, Texture2D tex, Color baseColor, Color mouseoverColor, bool doMouseoverSound = true)
        {
            StandInScreen.Record(butRect, $"[{tex?.name}]");
            return ButtonInvisible(butRect);
        }

        /// <summary>
        /// The disabled flag is ignored, so a disabled box records the same line as an enabled one.
        /// </summary>
        public static void CheckboxDraw(float x, float y, bool active, bool disabled, float size = 24f)
        {
            StandInScreen.Record(new Rect(x, y, size, size), active ? "[x]" : "[ ]");
        }

        /// <summary>
        /// Draws nothing, where the game paints a highlight over the rect.
        /// </summary>
        public static void DrawHighlight(Rect rect)
        {
        }

        public static void DrawHighlightSelected(Rect rect)
        {
        }

        public static void ThingIcon(Rect rect, Thing thing)
        {
        }

        /// <summary>Shifts what follows by the scroll offset, until EndScrollView.</summary>
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true)
        {
            GUI.BeginGroup(new Rect(outRect.x + viewRect.x - scrollPosition.x, outRect.y + viewRect.y - scrollPosition.y, viewRect.width, viewRect.height));
        }

        public static void EndScrollView() => GUI.EndGroup();
    }

    /// <summary>Lays out rows top to bottom inside a rect.</summary>
    public class Listing_Standard
    {
        private Rect listingRect;
        private float curY;

        public void Begin(Rect rect)
        {
            listingRect = rect;
            curY = 0f;
        }

        public void End()
        {
        }

        private Rect NextRow(float height)
        {
            Rect row = new Rect(listingRect.x, listingRect.y + curY, listingRect.width, height);
            curY += height + 2f;
            return row;
        }

        /// <summary>
        /// Every label row is one line high, whatever the text's length. The game's listing
        /// measures the wrapped text for the row height.
        /// </summary>
        public void Label(string label) => Widgets.Label(NextRow(Text.LineHeight), label);

        public void Gap(float gapHeight = 12f) => curY += gapHeight;

        /// <summary>
        /// Leaves the gap but draws no line, unlike the game's listing.
        /// </summary>
        public void GapLine(float gapHeight = 12f) => Gap(gapHeight);

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
        {
            Rect row = NextRow(Text.LineHeight);
            StandInScreen.Record(row, (checkOn ? "[x] " : "[ ] ") + label);
            if (Widgets.ButtonInvisible(row))
            {
                checkOn = !checkOn;
            }
        }

        public bool ButtonText(string label) => Widgets.ButtonText(NextRow(30f), label);
    }

    public static class TooltipHandler
    {
        /// <summary>Kept as a line while the mouse is over the region.</summary>
        public static void TipRegion(Rect rect, string tip)
        {
            // Recorded in the very frame the mouse is over the rect, where the game shows a tip
            // only after a short hover delay.
            if (Mouse.IsOver(rect))
            {
                StandInScreen.Record(rect, "tip: " + tip);
            }
        }
    }

    public static class SolidColorMaterials
    {
        public static Texture2D NewSolidColorTexture(Color color)
        {
            Texture2D tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, color);
            tex.Apply();
            return tex;
        }
    }

    public static class BaseContent
    {
        public static readonly Texture2D BadTex = Named(new Texture2D(1, 1), "BadTex");
        public static readonly Texture2D WhiteTex = Named(SolidColorMaterials.NewSolidColorTexture(Color.white), "WhiteTex");

        internal static Texture2D Named(Texture2D tex, string name)
        {
            tex.name = name;
            return tex;
        }
    }

    public static class TexButton
    {
        public static readonly Texture2D CloseXSmall = BaseContent.Named(new Texture2D(1, 1), "CloseXSmall");
        public static readonly Texture2D Plus = BaseContent.Named(new Texture2D(1, 1), "Plus");
        public static readonly Texture2D Delete = BaseContent.Named(new Texture2D(1, 1), "Delete");
    }

    public class QuickSearchFilter
    {
        public string Text { get; internal set; } = "";

        public bool Active => !Text.NullOrEmpty();

        public bool Matches(string value) => !Active || (value ?? "").IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>A text field: a click gives it focus, then typed keys edit its filter.</summary>
    public class QuickSearchWidget
    {
        private static QuickSearchWidget focused;

        public QuickSearchFilter filter = new QuickSearchFilter();
        public Color inactiveTextColor;
        public int maxSearchTextLength = 30;
        public bool noResultsMatched;

        /// <summary>
        /// onClear is never called and there is no clear button, unlike the game's widget. Focus is
        /// a single static field, so only one search box at a time takes keys.
        /// </summary>
        public void OnGUI(Rect rect, Action onFilterChange = null, Action onClear = null)
        {
            StandInScreen.Record(rect, "search: " + filter.Text + (focused == this ? "|" : ""));
            Event ev = Event.current;
            if (ev.type == EventType.MouseDown && ev.button == 0 && Mouse.IsOver(rect))
            {
                focused = this;
                ev.Use();
            }
            else if (ev.type == EventType.KeyDown && focused == this)
            {
                string text = filter.Text;
                if (ev.keyCode == KeyCode.Backspace || ev.character == '\b')
                {
                    text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
                }
                else if (ev.character != '\0' && text.Length < maxSearchTextLength)
                {
                    text += ev.character;
                }

                ev.Use();
                if (text != filter.Text)
                {
                    filter.Text = text;
                    onFilterChange?.Invoke();
                }
            }
        }
    }

    public enum WindowLayer { GameUI, Dialog }

    public abstract class Window
    {
        public WindowLayer layer = WindowLayer.Dialog;
        public bool doWindowBackground = true;
        public bool closeOnClickedOutside;
        public bool closeOnAccept = true;
        public bool closeOnCancel = true;
        public bool forcePause;
        public bool preventCameraMotion = true;
        public bool absorbInputAroundWindow;
        public bool drawShadow = true;
        public bool draggable;
        public bool focusWhenOpened = true;
        public SoundDef soundAppear;
        public SoundDef soundClose;
        public Rect windowRect;

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        protected virtual float Margin => 18f;

        public bool IsOpen => Find.WindowStack.IsOpen(this);

        /// <summary>Centres the window on the screen.</summary>
        protected virtual void SetInitialSizeAndPosition()
        {
            Vector2 size = InitialSize;
            windowRect = new Rect((UI.screenWidth - size.x) / 2f, (UI.screenHeight - size.y) / 2f, size.x, size.y).Rounded();
        }

        public abstract void DoWindowContents(Rect inRect);

        public virtual void PostClose()
        {
        }

        public virtual void Close(bool doCloseSound = true) => Find.WindowStack.TryRemove(this, doCloseSound);

        internal void Open() => SetInitialSizeAndPosition();

        /// <summary>
        /// Draws only the contents inside a group, with no background, shadow, close button or
        /// dragging. Flags such as closeOnClickedOutside, absorbInputAroundWindow and draggable
        /// have no effect here.
        /// </summary>
        internal void OnGUI()
        {
            GUI.BeginGroup(windowRect);
            try
            {
                DoWindowContents(new Rect(0f, 0f, windowRect.width, windowRect.height).ContractedBy(Margin));
            }
            finally
            {
                GUI.EndGroup();
            }
        }
    }

    public class WindowStack
    {
        private readonly List<Window> windows = new List<Window>();

        public IReadOnlyList<Window> Windows => windows;

        public bool IsOpen(Window window) => windows.Contains(window);

        public void Add(Window window)
        {
            window.Open();
            windows.Add(window);
            window.soundAppear?.PlayOneShotOnCamera();
        }

        public bool TryRemove(Window window, bool doCloseSound = true)
        {
            if (!windows.Remove(window))
            {
                return false;
            }

            if (doCloseSound)
            {
                window.soundClose?.PlayOneShotOnCamera();
            }

            window.PostClose();
            return true;
        }

        /// <summary>Escape closes the top window that allows it; then each open window draws.</summary>
        public void WindowStackOnGUI()
        {
            Event ev = Event.current;
            if (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape)
            {
                Window top = windows.LastOrDefault(w => w.closeOnCancel);
                if (top != null)
                {
                    TryRemove(top);
                    ev.Use();
                }
            }

            foreach (Window window in windows.ToList())
            {
                window.OnGUI();
            }
        }
    }

    public static class Find
    {
        public static readonly WindowStack WindowStack = new WindowStack();
    }

    public class SoundDef : Def
    {
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        /// <summary>Plays nothing: there is no sound here.</summary>
        public static void PlayOneShotOnCamera(this SoundDef soundDef)
        {
        }
    }
}

namespace RimWorld
{
    using Verse;

    public static class SoundDefOf
    {
        public static SoundDef Tick_High = new SoundDef { defName = "Tick_High" };
        public static SoundDef Tick_Tiny = new SoundDef { defName = "Tick_Tiny" };
        public static SoundDef FloatMenu_Open = new SoundDef { defName = "FloatMenu_Open" };
        public static SoundDef FloatMenu_Cancel = new SoundDef { defName = "FloatMenu_Cancel" };
    }
}
