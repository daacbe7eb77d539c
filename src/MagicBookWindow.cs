/*
 * Shows a draggable, non-pausing popup that lists the action buttons held by a MagicBookContext,
 * either its stored entries or its available ones, grouped by owner and narrowed by a search box.
 * One static instance is tracked: OpenOrUpdate opens it or closes the open one, UpdateOpenWindow
 * swaps in a new context, and PostClose drops the reference. Each frame DoWindowContents stacks
 * header, toolbar and content, and DrawContent draws the per-frame filtered list inside a scroll
 * view sized by CalculateViewHeight, which uses the same wrapping rule as the draw loop. A click
 * on a tile either flips the entry's stored rule in the mod settings (edit mode) or goes through
 * HandleGizmoResult, which runs the action and closes the window, opens the right-click menu, or
 * swallows the click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace ALRIVIK.Spellbook;

public class MagicBookWindow : Window
{
    private const float WindowWidth = 700f;
    private const float WindowHeight = 520f;
    private const float GizmoHeight = Gizmo.Height;
    private const float Gap = 10f;
    private const float EntryFramePadding = 5f;
    private const float OuterPadding = 8f;
    private const float HeaderHeight = 72f;
    private const float ToolbarHeight = 36f;
    private const float GroupHeaderHeight = 28f;
    private const float GroupHeaderGap = 6f;
    private static readonly Color AccentColor = new Color(0.78f, 0.63f, 0.34f, 1f);
    private static readonly Color AccentDimColor = new Color(0.58f, 0.47f, 0.27f, 0.9f);
    private static readonly Color AccentSoftColor = new Color(0.98f, 0.79f, 0.38f, 0.16f);
    private static readonly Color TextDimColor = new Color(0.7f, 0.7f, 0.68f, 0.92f);
    private static readonly Color TextMutedColor = new Color(0.48f, 0.48f, 0.46f, 0.86f);
    private static readonly Color TextWarmColor = new Color(0.94f, 0.9f, 0.78f, 1f);
    private static readonly Color TextBrightColor = Color.white;
    private static readonly Color ActionAddColor = new Color(0.46f, 0.62f, 0.35f, 0.96f);
    private static readonly Color ActionRemoveColor = new Color(0.68f, 0.3f, 0.25f, 0.96f);
    private static readonly Color BorderColor = new Color(0.3f, 0.29f, 0.26f, 0.7f);
    private static readonly Color BorderStrongColor = new Color(0.49f, 0.42f, 0.27f, 0.78f);
    private static readonly Color BorderDimColor = new Color(0.12f, 0.12f, 0.11f, 0.82f);
    private static readonly Color GripDotColor = new Color(1f, 1f, 1f, 0.22f);
    /// <summary>
    /// The one window that OpenOrUpdate and UpdateOpenWindow act on. It is null when no window is
    /// open.
    /// </summary>
    private static MagicBookWindow openWindow;

    /// <summary>
    /// Read only by SetInitialSizeAndPosition. After opening, the window can be dragged anywhere.
    /// </summary>
    private readonly Rect anchor;
    private readonly QuickSearchWidget searchWidget = new();
    private Vector2 scrollPos;
    /// <summary>
    /// False shows stored entries and true shows available ones. The value selects the source list
    /// in FilteredEntries and changes how HandleGizmoResult treats clicks.
    /// </summary>
    private bool addMode;
    /// <summary>
    /// While set, clicking a tile flips the entry's stored rule instead of running its action.
    /// </summary>
    private bool editMode;
    private MagicBookContext context;
    public static Rect LastAnchorRect;

    // Per-frame entry list cache: avoids rebuilding the filtered list
    // more than once per frame while the spellbook is open.
    private List<MagicBookEntry> cachedFilteredEntries;
    private int cachedFilterFrame;
    private bool cachedAddMode;
    private string cachedSearchText;
    private MagicBookContext cachedContext;

    public override Vector2 InitialSize => new Vector2(WindowWidth, WindowHeight);
    /// <summary>
    /// With a zero margin, inRect covers the whole 700x520 window, so the body texture fills it
    /// edge to edge.
    /// </summary>
    protected override float Margin => 0f;

    public MagicBookWindow(MagicBookContext context, Rect anchor)
    {
        this.context = context;
        this.anchor = anchor;
        this.searchWidget.inactiveTextColor = TextMutedColor;
        this.searchWidget.maxSearchTextLength = 40;
        this.layer = WindowLayer.GameUI;
        this.doWindowBackground = false;
        this.closeOnClickedOutside = true;
        this.closeOnAccept = false;
        // Escape closes the popup, but Enter does not, because closeOnAccept is false.
        this.closeOnCancel = true;
        this.forcePause = false;
        this.preventCameraMotion = false;
        this.absorbInputAroundWindow = false;
        this.drawShadow = true;
        this.draggable = true;
        // Opening the window does not take keyboard focus, so the search field stays inactive
        // until the player clicks it.
        this.focusWhenOpened = false;
        this.soundAppear = SoundDefOf.FloatMenu_Open;
        this.soundClose = SoundDefOf.FloatMenu_Cancel;
    }

    /// <summary>
    /// This works as a toggle. A call while the window is open closes it and returns without
    /// opening another, and only a call with no open window builds a new one at the anchor.
    /// </summary>
    public static void OpenOrUpdate(MagicBookContext context, Rect anchor)
    {
        if (openWindow != null && openWindow.IsOpen)
        {
            openWindow.context = context;
            openWindow.Close(true);
            openWindow = null;
            return;
        }

        openWindow = new MagicBookWindow(context, anchor);
        Find.WindowStack.Add(openWindow);
    }

    /// <summary>
    /// This swaps the context of an open window in place and does nothing when none is open.
    /// FilteredEntries compares the context by reference, so the new one is filtered on the next
    /// draw.
    /// </summary>
    public static void UpdateOpenWindow(MagicBookContext context)
    {
        if (openWindow != null && openWindow.IsOpen)
        {
            openWindow.context = context;
        }
    }

    /// <summary>
    /// The window is placed above the anchor and clamped 12 px inside the screen sides. If less
    /// than 40 px would stay above it, it is placed below the anchor instead. For example, an
    /// anchor at y=300 gives 300-520-12=-232, so y becomes the anchor's yMax+12, clamped to [40,
    /// screenHeight-560].
    /// </summary>
    protected override void SetInitialSizeAndPosition()
    {
        var size = InitialSize;
        var x = Mathf.Clamp(anchor.x, 12f, UI.screenWidth - size.x - 12f);
        var y = anchor.y - size.y - 12f;
        if (y < 40f)
        {
            y = Mathf.Clamp(anchor.yMax + 12f, 40f, UI.screenHeight - size.y - 40f);
        }

        windowRect = new Rect(x, y, size.x, size.y).Rounded();
    }

    public override void PostClose()
    {
        // The reference is cleared only when it still points at this instance, so closing an older
        // window cannot forget a newer one.
        if (openWindow == this)
        {
            openWindow = null;
        }
    }

    /// <summary>
    /// For a 700x520 window, the panel is 684x504 at (8,8). The 72 px header ends at y=80, and the
    /// toolbar sits at y=90 with a width of 664 and a height of 36. The content starts at y=136
    /// with a height of 512-126-20=366, which leaves a 10 px gap above the panel's bottom edge.
    /// </summary>
    public override void DoWindowContents(Rect inRect)
    {
        GUI.DrawTexture(inRect, MagicBookTextures.BodyTex);
        DrawSoftBox(inRect, 1, BorderDimColor);

        var panelRect = inRect.ContractedBy(OuterPadding);
        GUI.DrawTexture(panelRect, MagicBookTextures.PanelTex);
        DrawSoftBox(panelRect, 1, BorderColor);
        DrawAccentLine(new Rect(panelRect.x + 1f, panelRect.y + 1f, panelRect.width - 2f, 1f), AccentSoftColor);

        DrawHeader(new Rect(panelRect.x, panelRect.y, panelRect.width, HeaderHeight));

        var toolbarRect = new Rect(panelRect.x + Gap, panelRect.y + HeaderHeight + Gap, panelRect.width - 20f, ToolbarHeight);
        DrawToolbar(toolbarRect);

        var contentRect = new Rect(toolbarRect.x, toolbarRect.yMax + Gap, toolbarRect.width, panelRect.yMax - toolbarRect.yMax - 20f);
        DrawContent(contentRect);
    }

    private void DrawHeader(Rect rect)
    {
        GUI.DrawTexture(rect, MagicBookTextures.HeaderTex);
        DrawSoftBox(rect, 1, BorderColor);
        DrawAccentLine(new Rect(rect.x + 1f, rect.yMax - 2f, rect.width - 2f, 1f), AccentDimColor);

        var iconFrameRect = new Rect(rect.x + 12f, rect.y + Gap, 52f, 52f);
        GUI.DrawTexture(iconFrameRect, MagicBookTextures.IconFrameTex);
        DrawSoftBox(iconFrameRect, 1, BorderStrongColor);
        GUI.DrawTexture(iconFrameRect.ContractedBy(5f), MagicBookTextures.BookIcon);

        // Font, anchor, colour and word wrap are global IMGUI state. Each one changed here is put
        // back at the end of the method so later drawing is not affected.
        Text.Font = GameFont.Medium;
        Text.Anchor = TextAnchor.MiddleLeft;
        GUI.color = TextWarmColor;
        Text.WordWrap = false;
        Widgets.LabelEllipses(new Rect(rect.x + 78f, rect.y + 7f, rect.width - 300f, 28f), "ALRIVIK_SpellBook_WindowTitle".Translate());
        Text.Font = GameFont.Tiny;
        GUI.color = TextDimColor;
        // The subtitle is filled with three counts, in this order: stored entries, available
        // entries and selected objects.
        var subtitle = "ALRIVIK_SpellBook_WindowSubtitle".Translate(context.StoredEntries.Count.ToString(), context.AvailableEntries.Count.ToString(), context.SelectedObjects.Count.ToString());
        Widgets.LabelEllipses(new Rect(rect.x + 80f, rect.y + 39f, rect.width - 312f, 20f), subtitle);
        GUI.color = Color.white;
        Text.WordWrap = true;
        Text.Anchor = TextAnchor.UpperLeft;

        var chipY = rect.y + 38f;
        DrawStatChip(new Rect(rect.xMax - 218f, chipY, 86f, 22f), "ALRIVIK_SpellBook_StoredCount".Translate(context.StoredEntries.Count.ToString()), AccentColor);
        DrawStatChip(new Rect(rect.xMax - 126f, chipY, 86f, 22f), "ALRIVIK_SpellBook_AvailableCount".Translate(context.AvailableEntries.Count.ToString()), TextDimColor);

        var closeRect = new Rect(rect.xMax - 28f, rect.y + 8f, 18f, 18f);
        if (Widgets.ButtonImage(closeRect, TexButton.CloseXSmall, Color.white, GenUI.SubtleMouseoverColor))
        {
            Close();
        }
        TooltipHandler.TipRegion(closeRect, "Close".Translate());

        // The grip is only drawn here. It is not given any input handling of its own.
        DrawHeaderGrip(new Rect(rect.xMax - 92f, rect.y + 11f, 44f, 18f));
    }

    /// <summary>
    /// The widths are worked out from the right edge. With the 664 px toolbar starting at x=18, the
    /// search box starts at 478 and the edit toggle at 366. Each tab gets
    /// floor((366-18-14-6)/2)=164 px, kept within 128–164, so the tabs span 18–182 and 188–352.
    /// </summary>
    private void DrawToolbar(Rect rect)
    {
        var storedCount = context.StoredEntries.Count;
        var availableCount = context.AvailableEntries.Count;
        const float searchWidth = 204f;
        const float editWidth = 104f;
        const float tabGap = 8f;
        const float tabInnerGap = 6f;
        var searchRect = new Rect(rect.xMax - searchWidth, rect.y + 4f, searchWidth, rect.height - 8f);
        var editRect = new Rect(searchRect.x - editWidth - tabGap, rect.y + 4f, editWidth, rect.height - 8f);
        var tabWidth = Mathf.Floor((editRect.x - rect.x - 14f - tabInnerGap) / 2f);
        tabWidth = Mathf.Clamp(tabWidth, 128f, 164f);
        var storedRect = new Rect(rect.x, rect.y, tabWidth, rect.height);
        if (DrawModeTab(storedRect, "ALRIVIK_SpellBook_StoredTab".Translate(), storedCount, MagicBookTextures.BookIcon, !addMode))
        {
            SetAddMode(false);
        }

        var addRect = new Rect(storedRect.xMax + tabInnerGap, rect.y, tabWidth, rect.height);
        if (DrawModeTab(addRect, "ALRIVIK_SpellBook_AddTab".Translate(), availableCount, TexButton.Plus, addMode))
        {
            SetAddMode(true);
        }

        DrawEditToggle(editRect);
        DrawSearch(searchRect);
    }

    /// <summary>
    /// This returns true when the tab is clicked. When disabled, the tab is drawn dimmed with an
    /// overlay and returns false without reading the click. The count in the pip is capped at
    /// "99+".
    /// </summary>
    private bool DrawModeTab(Rect rect, string label, int count, Texture2D icon, bool active, bool enabled = true)
    {
        var hovered = enabled && Mouse.IsOver(rect);
        GUI.DrawTexture(rect, active ? MagicBookTextures.TabActiveTex : MagicBookTextures.TabInactiveTex);
        DrawSoftBox(rect, active ? 2 : 1, active ? BorderStrongColor : BorderColor);
        if (active)
        {
            Widgets.DrawHighlightSelected(rect.ContractedBy(1f));
            DrawAccentLine(new Rect(rect.x + 2f, rect.y + 4f, 3f, rect.height - 8f), AccentColor);
        }
        else if (hovered)
        {
            Widgets.DrawHighlight(rect);
        }

        var iconRect = new Rect(rect.x + 12f, rect.y + 8f, 20f, 20f);
        GUI.color = enabled ? Color.white : TextMutedColor;
        GUI.DrawTexture(iconRect, icon);
        Text.Font = GameFont.Small;
        Text.Anchor = TextAnchor.MiddleLeft;
        GUI.color = enabled
            ? (active ? TextWarmColor : TextDimColor)
            : TextMutedColor;
        Text.WordWrap = false;
        Widgets.LabelEllipses(new Rect(rect.x + 40f, rect.y, rect.width - 82f, rect.height), label);
        Text.WordWrap = true;
        DrawCountPip(new Rect(rect.xMax - 35f, rect.y + 8f, 27f, 20f), count, active);
        GUI.color = Color.white;
        Text.Anchor = TextAnchor.UpperLeft;
        if (!enabled)
        {
            GUI.DrawTexture(rect, MagicBookTextures.DisabledTex);
            return false;
        }

        return Widgets.ButtonInvisible(rect);
    }

    private void DrawEditToggle(Rect rect)
    {
        var hovered = Mouse.IsOver(rect);
        GUI.DrawTexture(rect, editMode ? MagicBookTextures.ToggleOnTex : MagicBookTextures.ToggleOffTex);
        DrawSoftBox(rect, 1, editMode ? BorderStrongColor : BorderColor);
        if (editMode)
        {
            DrawAccentLine(new Rect(rect.x + 1f, rect.y + 1f, 2f, rect.height - 2f), AccentColor);
            Widgets.DrawHighlightSelected(rect.ContractedBy(1f));
        }
        else if (hovered)
        {
            Widgets.DrawHighlight(rect);
        }

        var checkRect = new Rect(rect.x + 7f, rect.y + 5f, 18f, 18f);
        // The checkbox is only drawn here. The invisible button over the whole rect below is what
        // flips edit mode.
        Widgets.CheckboxDraw(checkRect.x, checkRect.y, editMode, false, 18f);
        Text.Font = GameFont.Tiny;
        Text.Anchor = TextAnchor.MiddleLeft;
        GUI.color = editMode ? TextWarmColor : TextDimColor;
        Text.WordWrap = false;
        Widgets.LabelEllipses(new Rect(rect.x + 31f, rect.y, rect.width - 34f, rect.height), "ALRIVIK_SpellBook_EditMode".Translate());
        Text.WordWrap = true;
        GUI.color = Color.white;
        Text.Anchor = TextAnchor.UpperLeft;

        if (Widgets.ButtonInvisible(rect))
        {
            editMode = !editMode;
            SoundDefOf.Tick_Tiny.PlayOneShotOnCamera();
        }

        TooltipHandler.TipRegion(rect, "ALRIVIK_SpellBook_EditModeDesc".Translate());
    }

    private void DrawSearch(Rect rect)
    {
        GUI.DrawTexture(rect, MagicBookTextures.SearchFrameTex);
        DrawSoftBox(rect, 1, BorderColor);
        var innerRect = rect.ContractedBy(3f, 2f);
        GUI.DrawTexture(innerRect, MagicBookTextures.SearchInsetTex);
        // Both callbacks passed to the widget jump the list back to the top, so a new filter
        // result is not shown scrolled past its end.
        searchWidget.OnGUI(innerRect, () => { scrollPos = Vector2.zero; }, () => { scrollPos = Vector2.zero; });
    }

    private void DrawContent(Rect rect)
    {
        var entries = FilteredEntries();
        // The widget is told when an active filter matched nothing, so it can show its no-match
        // styling.
        searchWidget.noResultsMatched = searchWidget.filter.Active && entries.Count == 0;
        GUI.DrawTexture(rect, MagicBookTextures.BodyTex);
        DrawSoftBox(rect, 1, BorderColor);
        DrawAccentLine(new Rect(rect.x + 1f, rect.y + 1f, rect.width - 2f, 1f), AccentSoftColor);
        if (entries.Count == 0)
        {
            // A search that found nothing takes priority over the empty-tab messages. Otherwise
            // the message depends on which tab is shown.
            var message = searchWidget.filter.Active
                ? "ALRIVIK_SpellBook_EmptySearch".Translate()
                : addMode
                    ? "ALRIVIK_SpellBook_EmptyAvailable".Translate()
                    : "ALRIVIK_SpellBook_EmptyStored".Translate();
            DrawEmptyState(rect, message);
            return;
        }

        // LINQ GroupBy keeps groups in the order their first entry appears, so owners are listed
        // in source order.
        var groupedEntries = entries.GroupBy(OwnerGroupKey).ToList();
        var viewHeight = CalculateViewHeight(rect.width, groupedEntries);
        var scrollRect = rect.ContractedBy(6f);
        // 16 px is kept for the scroll bar. The view width then equals rect.width-28, which is the
        // same width CalculateViewHeight wraps against, so the computed height matches what is
        // drawn.
        var viewRect = new Rect(0f, 0f, scrollRect.width - 16f, viewHeight);
        Widgets.BeginScrollView(scrollRect, ref scrollPos, viewRect);
        var y = 0f;
        foreach (var group in groupedEntries)
        {
            var sample = group.First();
            DrawGroupHeader(new Rect(0f, y, viewRect.width, GroupHeaderHeight), sample, group.Count());
            y += GroupHeaderHeight + GroupHeaderGap;
            var x = 0f;
            foreach (var entry in group)
            {
                var tileWidth = GetEntryWidth(entry, viewRect.width);
                // A tile moves to a new row only if it is not first in its row and would overflow.
                // At 636 px wide with 75 px tiles and 10 px gaps, the seventh tile ends at 585 and
                // the eighth would end at 670, so seven tiles fit on each row.
                if (x > 0f && x + tileWidth > viewRect.width)
                {
                    x = 0f;
                    y += RowHeight;
                }

                var entryRect = new Rect(x, y, tileWidth, GizmoHeight);
                DrawGizmoTile(entryRect, entry, tileWidth);
                x += tileWidth + Gap;
            }

            // This closes the group's last row, which the wrap check never advanced past, and adds
            // 4 px before the next header.
            y += RowHeight + 4f;
        }
        Widgets.EndScrollView();
    }

    /// <summary>
    /// IMGUI calls DoWindowContents several times per frame, once for each event, so the list is
    /// rebuilt at most once per frame. It is also rebuilt when the tab, the search text or the
    /// context reference changes.
    /// </summary>
    private List<MagicBookEntry> FilteredEntries()
    {
        var frame = Time.frameCount;
        // When the filter is inactive, null is stored as the cache key, so clearing the search
        // counts as a change from any typed text.
        var searchText = searchWidget.filter.Active ? searchWidget.filter.Text : null;
        if (cachedFilteredEntries != null
            && cachedFilterFrame == frame
            && cachedAddMode == addMode
            && cachedSearchText == searchText
            && ReferenceEquals(cachedContext, context))
        {
            return cachedFilteredEntries;
        }

        var source = addMode ? context.AvailableEntries : context.StoredEntries;
        List<MagicBookEntry> result;
        if (!searchWidget.filter.Active)
        {
            result = source.ToList();
        }
        else
        {
            // An entry matches if the filter matches its label, its owner's label, or the type
            // name of its gizmo.
            result = source
                .Where(e => searchWidget.filter.Matches(e.Label)
                            || searchWidget.filter.Matches(e.OwnerLabel)
                            || searchWidget.filter.Matches(e.Gizmo.GetType().Name))
                .ToList();
        }

        cachedFilteredEntries = result;
        cachedFilterFrame = frame;
        cachedAddMode = addMode;
        cachedSearchText = searchText;
        cachedContext = context;
        return result;
    }

    /// <summary>
    /// This mirrors the wrapping in DrawContent, using width-28 for the view width. Each group adds
    /// its header and gap, then rows times 89 plus 4. For example, one group of eight 75 px tiles
    /// at 636 px makes two rows: 34+178+4=216, and with 8 px of slack the height is 224. The height
    /// is never less than 1.
    /// </summary>
    private float CalculateViewHeight(float width, List<IGrouping<object, MagicBookEntry>> groups)
    {
        var contentWidth = width - 28f;
        float height = 0f;
        foreach (var group in groups)
        {
            height += GroupHeaderHeight + GroupHeaderGap;
            var x = 0f;
            var rows = 1;
            foreach (var entry in group)
            {
                var tileWidth = GetEntryWidth(entry, contentWidth);
                if (x > 0f && x + tileWidth > contentWidth)
                {
                    rows++;
                    x = 0f;
                }

                x += tileWidth + Gap;
            }

            height += rows * RowHeight + 4f;
        }

        return Mathf.Max(height + 8f, 1f);
    }

    /// <summary>
    /// This is the 75 px gizmo height plus 14 px, which leaves room for the 5 px frame that
    /// DrawGizmoTile adds above and below each tile.
    /// </summary>
    private float RowHeight => GizmoHeight + 14f;

    /// <summary>
    /// The gizmo's own width is used, kept between 75 and maxWidth. A NaN or non-positive width
    /// becomes 75. If GetWidth throws, the result is min(75, maxWidth), so one broken gizmo cannot
    /// break the layout pass.
    /// </summary>
    private float GetEntryWidth(MagicBookEntry entry, float maxWidth)
    {
        try
        {
            var width = entry.Gizmo.GetWidth(maxWidth);
            if (float.IsNaN(width) || width <= 0f)
            {
                width = GizmoHeight;
            }

            return Mathf.Clamp(width, GizmoHeight, maxWidth);
        }
        catch
        {
            return Mathf.Min(GizmoHeight, maxWidth);
        }
    }

    /// <summary>
    /// Entries are grouped by owner object when there is one. Entries without an owner are grouped
    /// by their owner label string.
    /// </summary>
    private static object OwnerGroupKey(MagicBookEntry entry) => entry.Owner ?? entry.OwnerLabel;

    private void DrawGroupHeader(Rect rect, MagicBookEntry sample, int count)
    {
        GUI.DrawTexture(rect, MagicBookTextures.GroupHeaderTex);
        DrawSoftBox(rect, 1, BorderColor);
        DrawAccentLine(new Rect(rect.x + 2f, rect.y + 4f, 2f, rect.height - 8f), AccentDimColor);
        var iconRect = new Rect(rect.x + 9f, rect.y + 5f, 18f, 18f);
        if (sample.Owner is Thing thing)
        {
            Widgets.ThingIcon(iconRect, thing);
        }
        else
        {
            GUI.color = TextDimColor;
            GUI.DrawTexture(iconRect, MagicBookTextures.BookIcon);
            GUI.color = Color.white;
        }

        Text.Font = GameFont.Small;
        Text.Anchor = TextAnchor.MiddleLeft;
        GUI.color = TextBrightColor;
        Widgets.LabelEllipses(new Rect(rect.x + 34f, rect.y, rect.width - 112f, rect.height), sample.OwnerLabel);
        Text.Font = GameFont.Tiny;
        Text.Anchor = TextAnchor.MiddleRight;
        GUI.color = TextDimColor;
        Text.WordWrap = false;
        Widgets.LabelEllipses(new Rect(rect.xMax - 84f, rect.y, 76f, rect.height), "ALRIVIK_SpellBook_GroupCount".Translate(ShortCount(count)));
        GUI.color = Color.white;
        Text.WordWrap = true;
        Text.Anchor = TextAnchor.UpperLeft;
    }

    private void DrawGizmoTile(Rect rect, MagicBookEntry entry, float maxWidth)
    {
        // The frame extends 5 px around the gizmo on each side. With the 10 px gap between tiles,
        // the frames of neighbouring tiles meet exactly.
        var tileRect = rect.ExpandedBy(EntryFramePadding);
        var hovered = Mouse.IsOver(tileRect);
        GUI.DrawTexture(tileRect, hovered ? MagicBookTextures.RowHoverTex : MagicBookTextures.RowTex);
        DrawSoftBox(tileRect, hovered ? 2 : 1, hovered ? BorderStrongColor : BorderColor);
        if (hovered)
        {
            Widgets.DrawHighlight(tileRect);
            DrawAccentLine(new Rect(tileRect.x + 2f, tileRect.y + 2f, tileRect.width - 4f, 1f), AccentDimColor);
        }

        // In edit mode, a left mouse-down on the tile is handled and consumed before the gizmo
        // draws, so the gizmo never sees that click. The flag also keeps HandleGizmoResult from
        // acting on the same click.
        var editHandled = editMode && hovered && Event.current.type == EventType.MouseDown && Event.current.button == 0;
        if (editHandled)
        {
            ToggleEntryStorage(entry);
            Event.current.Use();
        }

        // The flag is raised only while the child gizmo draws. The finally block lowers it even if
        // the draw throws.
        MagicBookState.SuppressPatch = true;
        try
        {
            var parms = new GizmoRenderParms
            {
                multipleSelected = context.SelectedObjects.Count > 1
            };
            var result = entry.Gizmo.GizmoOnGUI(rect.position, maxWidth, parms);
            if (!editHandled)
            {
                HandleGizmoResult(entry, result);
            }
        }
        catch (Exception ex)
        {
            // ErrorOnce uses a single fixed key, so only the first draw failure among all entries
            // is logged.
            Log.ErrorOnce($"[ALRIVIK Spellbook] Failed to draw child gizmo {entry.Signature}: {ex}", 77192342);
        }
        finally
        {
            MagicBookState.SuppressPatch = false;
            // The gizmo may leave colour, anchor or font changed, so they are reset here before
            // the overlay and later tiles are drawn.
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
        }

        if (editMode && hovered)
        {
            // The overlay shows what a click would do: a green tint and plus icon for an entry
            // that would be stored, or a red tint and delete icon for one that would be removed.
            var willStore = !entry.Stored;
            GUI.color = willStore
                ? new Color(ActionAddColor.r, ActionAddColor.g, ActionAddColor.b, 0.18f)
                : new Color(ActionRemoveColor.r, ActionRemoveColor.g, ActionRemoveColor.b, 0.18f);
            GUI.DrawTexture(tileRect, BaseContent.WhiteTex);
            GUI.color = Color.white;
            var actionIconRect = new Rect(tileRect.xMax - 22f, tileRect.y + 4f, 18f, 18f);
            GUI.color = willStore ? ActionAddColor : ActionRemoveColor;
            GUI.DrawTexture(actionIconRect, willStore ? TexButton.Plus : TexButton.Delete);
            GUI.color = Color.white;
            var tip = willStore
                ? "ALRIVIK_SpellBook_EditAddHint".Translate()
                : "ALRIVIK_SpellBook_EditRemoveHint".Translate();
            TooltipHandler.TipRegion(tileRect, tip);
        }

        if (hovered)
        {
            entry.Gizmo.GizmoUpdateOnMouseover();
        }
    }

    /// <summary>
    /// The checks run in order, and the first match ends the method. In edit mode, an interaction
    /// flips storage. In edit or add mode, a right-click with no menu options is swallowed. In add
    /// mode outside edit mode, a click is swallowed. Otherwise, a click, or a right-click with no
    /// options, runs the action and closes the popup. A right-click that has options opens them in
    /// a FloatMenu and leaves the popup open.
    /// </summary>
    private void HandleGizmoResult(MagicBookEntry entry, GizmoResult result)
    {
        if (editMode && result.State == GizmoState.Interacted)
        {
            ToggleEntryStorage(entry);
            Event.current.Use();
            return;
        }

        if (editMode || addMode)
        {
            if (result.State == GizmoState.OpenedFloatMenu && entry.Gizmo.RightClickFloatMenuOptions.FirstOrDefault() is null)
            {
                Event.current.Use();
                return;
            }
        }

        if (addMode && !editMode && result.State == GizmoState.Interacted)
        {
            Event.current.Use();
            return;
        }

        var canActDirectly = result.State == GizmoState.Interacted || (result.State == GizmoState.OpenedFloatMenu && entry.Gizmo.RightClickFloatMenuOptions.FirstOrDefault() is null);
        if (canActDirectly)
        {
            // The gizmo's own interaction event is preferred. The current event is used only when
            // the result has none.
            var interactEvent = result.InteractEvent ?? Event.current;
            entry.Gizmo.ProcessInput(interactEvent);
            Event.current.Use();
            Close(false);
            return;
        }

        if (result.State == GizmoState.OpenedFloatMenu)
        {
            var options = entry.Gizmo.RightClickFloatMenuOptions.ToList();
            Event.current.Use();
            if (options.Count > 0)
            {
                Find.WindowStack.Add(new FloatMenu(options));
            }
        }
    }

    private void DrawEmptyState(Rect rect, TaggedString message)
    {
        var iconRect = new Rect(rect.center.x - 38f, rect.center.y - 54f, 76f, 76f);
        GUI.color = new Color(1f, 1f, 1f, 0.28f);
        GUI.DrawTexture(iconRect, MagicBookTextures.BookIcon);
        GUI.color = Color.white;
        Text.Anchor = TextAnchor.MiddleCenter;
        Text.Font = GameFont.Small;
        GUI.color = TextMutedColor;
        Widgets.Label(new Rect(rect.x + 30f, iconRect.yMax + 8f, rect.width - 60f, 40f), message);
        GUI.color = Color.white;
        Text.Anchor = TextAnchor.UpperLeft;
    }

    /// <summary>
    /// Scrolling resets only on a real change, so clicking the tab that is already active keeps the
    /// scroll position.
    /// </summary>
    private void SetAddMode(bool value)
    {
        if (addMode != value)
        {
            addMode = value;
            scrollPos = Vector2.zero;
        }
    }

    /// <summary>
    /// This has three cases. An entry that is not stored is included. An entry stored by default is
    /// excluded. An entry stored without being stored by default has its rule reset instead of
    /// getting an exclude.
    /// </summary>
    private static void ToggleEntryStorage(MagicBookEntry entry)
    {
        if (!entry.Stored)
        {
            MagicBookMod.Settings.Include(entry.Signature);
        }
        else if (entry.DefaultStored)
        {
            MagicBookMod.Settings.Exclude(entry.Signature);
        }
        else
        {
            MagicBookMod.Settings.ResetRule(entry.Signature);
        }

        SoundDefOf.Tick_Tiny.PlayOneShotOnCamera();
    }

    private static void DrawStatChip(Rect rect, string label, Color accent)
    {
        GUI.DrawTexture(rect, MagicBookTextures.ChipTex);
        DrawSoftBox(rect, 1, BorderColor);
        DrawAccentLine(new Rect(rect.x + 2f, rect.y + 3f, 2f, rect.height - 6f), accent);
        Text.Font = GameFont.Tiny;
        Text.Anchor = TextAnchor.MiddleCenter;
        GUI.color = TextDimColor;
        Text.WordWrap = false;
        Widgets.LabelEllipses(rect.ContractedBy(6f, 0f), label);
        GUI.color = Color.white;
        Text.WordWrap = true;
        Text.Anchor = TextAnchor.UpperLeft;
    }

    private static void DrawCountPip(Rect rect, int count, bool active)
    {
        GUI.DrawTexture(rect, MagicBookTextures.CountPipTex);
        DrawSoftBox(rect, 1, BorderColor);
        Text.Font = GameFont.Tiny;
        Text.Anchor = TextAnchor.MiddleCenter;
        GUI.color = active ? TextWarmColor : TextMutedColor;
        Text.WordWrap = false;
        Widgets.Label(rect, ShortCount(count));
        GUI.color = Color.white;
        Text.WordWrap = true;
        Text.Anchor = TextAnchor.UpperLeft;
    }

    /// <summary>
    /// Counts above 99 are shortened, so 100 is shown as "99+", which keeps the label inside the
    /// small pips and group headers.
    /// </summary>
    private static string ShortCount(int count) => count <= 99 ? count.ToString() : "99+";

    /// <summary>
    /// This draws `thickness` nested 1 px outlines, each one contracted by one more pixel. A
    /// thickness of 2 gives a 2 px border that grows inward.
    /// </summary>
    private static void DrawSoftBox(Rect rect, int thickness, Color color)
    {
        for (var i = 0; i < thickness; i++)
        {
            var r = rect.ContractedBy(i);
            DrawAccentLine(new Rect(r.x, r.y, r.width, 1f), color);
            DrawAccentLine(new Rect(r.x, r.yMax - 1f, r.width, 1f), color);
            DrawAccentLine(new Rect(r.x, r.y, 1f, r.height), color);
            DrawAccentLine(new Rect(r.xMax - 1f, r.y, 1f, r.height), color);
        }
    }

    /// <summary>
    /// The previous GUI.color is restored afterward, so a caller's current tint survives a line
    /// drawn in the middle of its drawing.
    /// </summary>
    private static void DrawAccentLine(Rect rect, Color color)
    {
        var prev = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, BaseContent.WhiteTex);
        GUI.color = prev;
    }

    /// <summary>
    /// This draws a 3x3 grid of 6x2 dashes spaced 11 px across and 7 px down. The grid covers 28x16
    /// px, inside the 44x18 rect it is given.
    /// </summary>
    private static void DrawHeaderGrip(Rect rect)
    {
        var prev = GUI.color;
        GUI.color = GripDotColor;
        const float dot = 6f;
        const float thickness = 2f;
        const float gap = 5f;
        for (var r = 0; r < 3; r++)
        {
            for (var c = 0; c < 3; c++)
            {
                var x = rect.x + c * (dot + gap);
                var y = rect.y + r * (thickness + gap);
                GUI.DrawTexture(new Rect(x, y, dot, thickness), BaseContent.WhiteTex);
            }
        }

        GUI.color = prev;
    }
}
