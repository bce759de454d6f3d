/*
 * Builds a screen-space lobby browser window in code with Unity UI and TextMeshPro, and fills it
 * with rows for Steam lobbies. BuildUI must run first. It creates the canvas, panel, column
 * header, scroll list, status line and buttons, and hands the window and the list's content
 * transform to CustomLobbyPlugin. CreateLobbyRow, ShowStatusText and RemoveStatusText then add
 * children to that content transform, or remove them, and its vertical layout stacks them. Every
 * text cell gets its font from GetGameFont, which caches one TMP font asset across calls;
 * ResetRowCount clears that cache. PulseTextBlinker fades the status line while the line is
 * active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public static class LobbyUI
{
    /// <summary>
    /// Fixed widths of the Players and Join columns. The header cells and the row cells both use
    /// these values with the same padding and zero spacing, so the columns line up.
    /// </summary>
    private const float ColPlayersMin = 110f;
    private const float ColJoinMin    = 110f;

    // Status text shown above the Refresh/Close buttons.
    public static TextMeshProUGUI PulseStatusText = null;

    // Order:   [0] Refresh  [1] Close
    public static void BuildUI()
    {
        // Root canvas
        GameObject canvasGo   = new GameObject("CustomLobbyUI");
        Canvas     canvasComp = canvasGo.AddComponent<Canvas>();
        canvasComp.renderMode   = RenderMode.ScreenSpaceOverlay;
        // Overlay canvases with a lower sorting order are drawn beneath this one.
        canvasComp.sortingOrder = 10000;
        // The scaler keeps its default settings, so sizes below are in canvas units, not fractions
        // of the screen.
        canvasGo.AddComponent<CanvasScaler>();
        canvasGo.AddComponent<GraphicRaycaster>();
        // Other code reaches the window through this field; the Close button and the Join handler
        // hide it with SetActive(false) and do not destroy it.
        CustomLobbyPlugin.UIWindow = canvasGo;

        // Panel
        GameObject panelGo  = new GameObject("MainPanel");
        panelGo.transform.SetParent(canvasGo.transform, false);
        Image      panelImg = panelGo.AddComponent<Image>();
        panelImg.color      = new Color(0.05f, 0.05f, 0.05f, 0.97f);
        RectTransform panelRect = panelGo.GetComponent<RectTransform>();
        // Both anchors sit at the centre with a zero anchored position, so the 680 by 680 panel
        // stays centred at any resolution.
        panelRect.anchorMin        = new Vector2(0.5f, 0.5f);
        panelRect.anchorMax        = new Vector2(0.5f, 0.5f);
        panelRect.sizeDelta        = new Vector2(680f, 680f);
        panelRect.anchoredPosition = Vector2.zero;

        // Title bar
        GameObject titleGo  = new GameObject("Title");
        titleGo.transform.SetParent(panelGo.transform, false);
        TextMeshProUGUI title = titleGo.AddComponent<TextMeshProUGUI>();
        title.text      = "AVAILABLE LOBBIES";
        title.font      = GetGameFont();
        title.fontSize  = 22f;
        title.fontStyle = FontStyles.Bold;
        title.alignment = TextAlignmentOptions.Center;
        title.color     = Color.white;
        RectTransform titleRect = titleGo.GetComponent<RectTransform>();
        titleRect.anchorMin = new Vector2(0f, 1f);
        titleRect.anchorMax = new Vector2(1f, 1f);
        titleRect.pivot     = new Vector2(0.5f, 1f);
        // Anchored to the top edge across the full width, so the title is a 50 unit strip at the
        // top of the panel.
        titleRect.offsetMin = new Vector2(0f, -50f);
        titleRect.offsetMax = new Vector2(0f,  0f);

        // Column header
        GameObject headerGo  = new GameObject("Header");
        headerGo.transform.SetParent(panelGo.transform, false);
        Image      headerImg = headerGo.AddComponent<Image>();
        headerImg.color      = new Color(0.08f, 0.08f, 0.08f, 1f);
        RectTransform headerRect = headerGo.GetComponent<RectTransform>();
        headerRect.anchorMin = new Vector2(0f, 1f);
        headerRect.anchorMax = new Vector2(1f, 1f);
        headerRect.pivot     = new Vector2(0.5f, 1f);
        // Header left edge starts 10px from panel left (just outside row left edge)
        // Header right edge ends 10px from scrollbar (just outside row right edge)
        headerRect.offsetMin = new Vector2(10f,  -98f);
        headerRect.offsetMax = new Vector2(-24f, -52f);
        HorizontalLayoutGroup headerLayout = headerGo.AddComponent<HorizontalLayoutGroup>();
        headerLayout.spacing             = 0f;
        headerLayout.padding             = new RectOffset(8, 8, 0, 0);
        headerLayout.childControlWidth   = true;
        headerLayout.childControlHeight  = true;
        // With force-expand off, only a cell with flexibleWidth above zero takes spare width. Here
        // that is the name column, so it gets what is left after 16 of padding and 220 for the two
        // fixed columns.
        headerLayout.childForceExpandWidth  = false;
        headerLayout.childForceExpandHeight = true;

        CreateHeaderCell(headerGo.transform,
            "LOBBY NAME", 0f, 1f, TextAlignmentOptions.Left);
        CreateHeaderCell(headerGo.transform,
            "PLAYERS",      ColPlayersMin, 0f, TextAlignmentOptions.Center);
        CreateHeaderCell(headerGo.transform,
            "JOIN",         ColJoinMin,    0f, TextAlignmentOptions.Center);

        // Scrollbar track
        GameObject scrollbarGo  = new GameObject("Scrollbar");
        scrollbarGo.transform.SetParent(panelGo.transform, false);
        Image      scrollbarImg = scrollbarGo.AddComponent<Image>();
        scrollbarImg.color      = new Color(0.12f, 0.12f, 0.12f, 1f);
        Scrollbar scrollbarComp = scrollbarGo.AddComponent<Scrollbar>();
        // BottomToTop matches the ScrollRect's vertical position, where 1 is the top of the list.
        scrollbarComp.direction = Scrollbar.Direction.BottomToTop;

        GameObject handleAreaGo  = new GameObject("HandleArea");
        handleAreaGo.transform.SetParent(scrollbarGo.transform, false);
        RectTransform handleAreaRect  = handleAreaGo.AddComponent<RectTransform>();
        handleAreaRect.anchorMin      = Vector2.zero;
        handleAreaRect.anchorMax      = Vector2.one;
        // A 2 unit inset on every side leaves a border of track around the handle.
        handleAreaRect.offsetMin      = new Vector2(2f, 2f);
        handleAreaRect.offsetMax      = new Vector2(-2f, -2f);

        GameObject handleGo  = new GameObject("Handle");
        handleGo.transform.SetParent(handleAreaGo.transform, false);
        Image      handleImg = handleGo.AddComponent<Image>();
        handleImg.color      = new Color(0.5f, 0.5f, 0.5f, 1f);
        RectTransform handleRect    = handleGo.GetComponent<RectTransform>();
        handleRect.anchorMin        = Vector2.zero;
        handleRect.anchorMax        = Vector2.one;
        handleRect.offsetMin        = Vector2.zero;
        handleRect.offsetMax        = Vector2.zero;
        // The Scrollbar moves and sizes this handle rect from the scroll position and the visible
        // fraction of the content.
        scrollbarComp.handleRect    = handleRect;
        scrollbarComp.targetGraphic = handleImg;
        ColorBlock scbColors = scrollbarComp.colors;
        scbColors.normalColor      = new Color(0.5f, 0.5f, 0.5f, 1f);
        scbColors.highlightedColor = new Color(0.7f, 0.7f, 0.7f, 1f);
        scbColors.pressedColor     = new Color(0.3f, 0.3f, 0.3f, 1f);
        scrollbarComp.colors       = scbColors;

        RectTransform scbRect = scrollbarGo.GetComponent<RectTransform>();
        scbRect.anchorMin        = new Vector2(1f, 0f);
        scbRect.anchorMax        = new Vector2(1f, 1f);
        scbRect.pivot            = new Vector2(1f, 0.5f);
        scbRect.offsetMin        = new Vector2(-10f, 60f);
        scbRect.offsetMax        = new Vector2(  0f, -90f);
        // This runs after the offsets and keeps the rect's pivot. With the x anchors both at 1 and
        // pivot x = 1, the bar ends up 14 wide, from -14 to 0. Its height stays the one the
        // offsets set, so the bar spans the list area, 60 from the bottom to 90 from the top.
        scbRect.sizeDelta        = new Vector2(14f, scbRect.sizeDelta.y);

        // Scroll rect
        GameObject scrollGo  = new GameObject("ScrollRect");
        scrollGo.transform.SetParent(panelGo.transform, false);
        RectTransform scrollRect = scrollGo.AddComponent<RectTransform>();
        scrollRect.anchorMin = new Vector2(0f, 0f);
        scrollRect.anchorMax = new Vector2(1f, 1f);
        scrollRect.offsetMin = new Vector2(10f,  60f);  // left + bottom
        // The bottom inset of 60 leaves room for the Refresh and Close buttons.
        scrollRect.offsetMax = new Vector2(-24f, -90f);  // right (clear scrollbar) + top (clear header)
        ScrollRect scroll = scrollGo.AddComponent<ScrollRect>();
        scroll.horizontal             = false;
        scroll.vertical               = true;
        scroll.scrollSensitivity      = 20f;
        scroll.verticalScrollbar        = scrollbarComp;
        // When the content fits, the scrollbar is hidden.
        scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;

        GameObject viewportGo  = new GameObject("Viewport");
        viewportGo.transform.SetParent(scrollGo.transform, false);
        RectTransform viewportRect = viewportGo.AddComponent<RectTransform>();
        viewportRect.anchorMin = Vector2.zero;
        viewportRect.anchorMax = Vector2.one;
        viewportRect.offsetMin = Vector2.zero;
        viewportRect.offsetMax = Vector2.zero;
        // RectMask2D clips rows to the viewport rectangle, so rows scrolled out of view are not
        // drawn over the header or the buttons.
        viewportGo.AddComponent<RectMask2D>();
        scroll.viewport = viewportRect;

        GameObject contentGo   = new GameObject("Content");
        contentGo.transform.SetParent(viewportGo.transform, false);
        RectTransform contentRect = contentGo.AddComponent<RectTransform>();
        contentRect.anchorMin = new Vector2(0f, 1f);
        contentRect.anchorMax = new Vector2(1f, 1f);
        // The top anchor and pivot keep the first row at the top of the viewport, and the content
        // grows downward as rows are added.
        contentRect.pivot     = new Vector2(0.5f, 1f);
        contentRect.offsetMin = Vector2.zero;
        contentRect.offsetMax = Vector2.zero;
        VerticalLayoutGroup contentLayout = contentGo.AddComponent<VerticalLayoutGroup>();
        contentLayout.spacing                = 8f;
        contentLayout.padding                = new RectOffset(0, 0, 4, 4);
        contentLayout.childControlHeight     = true;
        contentLayout.childControlWidth      = true;
        contentLayout.childForceExpandWidth  = true;
        contentLayout.childForceExpandHeight = false;
        ContentSizeFitter fitter = contentGo.AddComponent<ContentSizeFitter>();
        // The fitter sets the content height to the layout's preferred height: the rows, 8 between
        // each pair and 4 above and below. With three rows of height h that is 3h + 16 + 8. The
        // ScrollRect uses this height to decide how far the list can scroll.
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        scroll.content     = contentRect;

        // Status Text
        GameObject pulseTextGo = new GameObject("PulseStatus");
        pulseTextGo.transform.SetParent(panelGo.transform, false);

        RectTransform pulseRect = pulseTextGo.AddComponent<RectTransform>();
        pulseRect.anchorMin        = new Vector2(0f, 0f);
        pulseRect.anchorMax        = new Vector2(1f, 0f);
        // Bottom anchors and pivot place a full-width 30 unit strip whose bottom edge is 108 above
        // the panel's bottom.
        pulseRect.pivot            = new Vector2(0.5f, 0f);
        pulseRect.sizeDelta        = new Vector2(0f, 30f);
        // Sits just above the Refresh/Close buttons (which are at anchoredY 30)
        pulseRect.anchoredPosition = new Vector2(0f, 108f);

        TextMeshProUGUI pulseText = pulseTextGo.AddComponent<TextMeshProUGUI>();
        pulseText.text      = "Refreshing lobby list in the background...";
        pulseText.font      = GetGameFont();
        pulseText.fontSize  = 15f;
        pulseText.alignment = TextAlignmentOptions.Center;
        pulseText.color     = new Color(0.45f, 0.45f, 0.45f, 1f);
        // Hidden at first. Other code shows it through PulseStatusText, and the blinker's Update
        // runs only while the object is active.
        pulseText.gameObject.SetActive(false);

        PulseStatusText = pulseText;

        // Fades the status text in and out while it is shown.
        PulseTextBlinker blinker = pulseTextGo.AddComponent<PulseTextBlinker>();
        blinker.Target = pulseText;

        // This is the parent for every row and status entry created later, so those methods need
        // BuildUI to have run.
        CustomLobbyPlugin.ContentParent = contentGo.transform;

        // Buttons  [0] Refresh  [1] Close
        CreateMenuButton(panelGo.transform, "Refresh",
            new Vector2(-100f, 30f),
            () => CustomLobbyPlugin.HardRefresh());

        CreateMenuButton(panelGo.transform, "Close",
            new Vector2(100f, 30f), () =>
            {
                // Polling stops before the window is hidden. UIWindow is not checked for null
                // here; BuildUI sets it before this button can be clicked.
                CustomLobbyPlugin.StopPolling();
                CustomLobbyPlugin.UIWindow.SetActive(false);
            });
    }

    // Lobby row creation
    public static GameObject CreateLobbyRow(Steamworks.Data.Lobby lobby)
    {
        // The row's label comes from this lobby data key.
        string lobbyName = lobby.GetData("gnomeGameLobbyName");
        // The lobby id in the object name tells rows apart in the hierarchy, for example
        // LobbyRow_42.
        GameObject rowGo = new GameObject("LobbyRow_" + lobby.Id.Value.ToString());
        // The false argument keeps local values, so the content's layout group places and sizes
        // the row.
        rowGo.transform.SetParent(CustomLobbyPlugin.ContentParent, false);

        RectTransform rowRect = rowGo.AddComponent<RectTransform>();
        rowRect.sizeDelta     = new Vector2(0f, 110f);
        Image rowImg  = rowGo.AddComponent<Image>();
        rowImg.color  = new Color(0.15f, 0.15f, 0.15f, 0.85f);

        HorizontalLayoutGroup rowLayout = rowGo.AddComponent<HorizontalLayoutGroup>();
        rowLayout.spacing                = 0f;
        // Padding, spacing and child-control settings match the header layout, so the cells sit
        // under their headings.
        rowLayout.padding                = new RectOffset(8, 8, 0, 0);
        rowLayout.childControlWidth      = true;
        rowLayout.childControlHeight     = true;
        rowLayout.childForceExpandWidth  = false;
        rowLayout.childForceExpandHeight = true;

        // Name cell
        GameObject nameGo = new GameObject("LobbyName");
        nameGo.transform.SetParent(rowGo.transform, false);

        // Pure ASCII names use TMP; anything else uses uGUI Text with Arial.
        bool isAscii = true;
        // Checks each UTF-16 char. One char above 127, such as a Cyrillic letter or half of a
        // surrogate pair, sends the name to the uGUI Text path. An empty name keeps isAscii true
        // and uses TMP.
        foreach (char c in lobbyName)
            if (c > 127) { isAscii = false; break; }

        if (isAscii)
        {
            // TMP — prevent horizontal expansion
            TextMeshProUGUI nameText = nameGo.AddComponent<TextMeshProUGUI>();
            nameText.font             = GetGameFont();
            nameText.fontSize         = 23f;
            nameText.color            = Color.white;
            nameText.alignment        = TextAlignmentOptions.MidlineLeft;
            nameText.text             = lobbyName;
            nameText.enableWordWrapping = false;
            // With wrapping off, a long name stays on one line and is cut at the cell edge rather
            // than widening the cell.
            nameText.overflowMode       = TextOverflowModes.Truncate;
        }
        else
        {
            // uGUI Text for non-ASCII (russian, japanese etc.)
            UnityEngine.UI.Text nameTextUgui = nameGo.AddComponent<UnityEngine.UI.Text>();
            // The built-in Arial font is used here because the uGUI Text component takes a Font,
            // not a TMP font asset.
            nameTextUgui.font             = Resources.GetBuiltinResource<Font>("Arial.ttf");
            nameTextUgui.fontSize         = 23;
            nameTextUgui.color            = Color.white;
            nameTextUgui.alignment        = TextAnchor.MiddleLeft;
            nameTextUgui.text             = lobbyName;
            // The text wraps inside its cell, whose width is set by the LayoutElement below
            // (flexibleWidth 1), not by the text length, so a long name stays out of the other
            // columns.
            nameTextUgui.horizontalOverflow = HorizontalWrapMode.Wrap;
            nameTextUgui.verticalOverflow   = VerticalWrapMode.Truncate;   // clip, never expand
        }

        LayoutElement nameLayout = nameGo.AddComponent<LayoutElement>();
        nameLayout.minWidth       = 0f;
        // Min width 0 with flexible width 1 lets this cell shrink to any width and take all spare
        // row width, like the name header cell.
        nameLayout.flexibleWidth  = 1f;

        // Player count cell
        GameObject memberGo = new GameObject("Players");
        memberGo.transform.SetParent(rowGo.transform, false);

        TextMeshProUGUI memberText = memberGo.AddComponent<TextMeshProUGUI>();
        memberText.font          = GetGameFont();
        memberText.fontSize      = 23f;
        memberText.color         = new Color(0.8f, 0.8f, 0.8f, 1f);
        memberText.alignment     = TextAlignmentOptions.Center;
        // Shows current and maximum members, for example 3/8.
        memberText.text          = lobby.MemberCount.ToString() + "/" + lobby.MaxMembers.ToString();
        memberText.enableWordWrapping = false; // prevents expansion

        LayoutElement memberLayout = memberGo.AddComponent<LayoutElement>();
        memberLayout.minWidth       = ColPlayersMin;
        // Min and preferred width both equal the column width, and flexible width is 0, so the
        // cell is exactly ColPlayersMin wide, like its header.
        memberLayout.preferredWidth = ColPlayersMin;
        memberLayout.flexibleWidth  = 0f;

        // Join button
        GameObject joinGo  = new GameObject("JoinBtn");
        joinGo.transform.SetParent(rowGo.transform, false);
        Image      joinImg = joinGo.AddComponent<Image>();
        joinImg.color      = new Color(0.1f, 0.55f, 0.1f, 1f);
        Button joinBtn     = joinGo.AddComponent<Button>();
        ColorBlock joinColors = joinBtn.colors;
        joinColors.highlightedColor = new Color(0.2f, 0.75f, 0.2f, 1f);
        joinColors.pressedColor     = new Color(0.05f, 0.35f, 0.05f, 1f);
        // ColorBlock is a struct, so the copy is edited and assigned back; editing joinBtn.colors
        // in place would not compile.
        joinBtn.colors              = joinColors;

        LayoutElement joinLayout = joinGo.AddComponent<LayoutElement>();
        joinLayout.minWidth       = ColJoinMin;
        joinLayout.preferredWidth = ColJoinMin;
        joinLayout.flexibleWidth  = 0f;

        GameObject joinTextGo  = new GameObject("Text");
        joinTextGo.transform.SetParent(joinGo.transform, false);
        TextMeshProUGUI joinText = joinTextGo.AddComponent<TextMeshProUGUI>();
        joinText.text      = "Join";
        joinText.font      = GetGameFont();
        joinText.fontSize  = 23f;
        joinText.fontStyle = FontStyles.Bold;
        joinText.alignment = TextAlignmentOptions.Center;
        joinText.color     = Color.white;
        RectTransform joinTextRect = joinTextGo.GetComponent<RectTransform>();
        joinTextRect.anchorMin = Vector2.zero;
        joinTextRect.anchorMax = Vector2.one;
        joinTextRect.offsetMin = Vector2.zero;
        // Zero offsets with full anchors make the label fill the button, so the centred text sits
        // in the middle of the green area.
        joinTextRect.offsetMax = Vector2.zero;

        // Join handler
        joinBtn.onClick.AddListener(() =>
        {
            Debug.Log("Lobby List: Joining " + lobby.Id.Value);
            // The window is hidden and polling stopped before the join starts, whether or not a
            // LobbyManager is found.
            if (CustomLobbyPlugin.UIWindow != null) CustomLobbyPlugin.UIWindow.SetActive(false);
            CustomLobbyPlugin.StopPolling();
            // The manager is looked up at click time, not when the row is built, so a manager
            // created after the list still gets the join.
            LobbyManager manager = Object.FindAnyObjectByType<LobbyManager>();
            if (manager != null)
                manager.JoinLobby(lobby);
            else
                Debug.LogError("Lobby List: LobbyManager not found!");
        });

        return rowGo;
    }

    // Status helpers
    public static void ShowStatusText(string message)
    {
        // Does nothing until BuildUI has set the content parent.
        if (CustomLobbyPlugin.ContentParent == null) return;
        // Only one status entry exists at a time; the old one is found by its name and removed
        // before the new one is added.
        RemoveStatusText(); // remove any existing one first
        GameObject statusGo = new GameObject("__StatusText");
        statusGo.transform.SetParent(CustomLobbyPlugin.ContentParent, false);
        RectTransform statusRect = statusGo.AddComponent<RectTransform>();
        statusRect.sizeDelta     = new Vector2(0f, 50f);
        TextMeshProUGUI statusTmp = statusGo.AddComponent<TextMeshProUGUI>();
        statusTmp.text      = message;
        statusTmp.font      = GetGameFont();
        statusTmp.fontSize  = 20f;
        statusTmp.alignment = TextAlignmentOptions.Center;
        statusTmp.color     = new Color(0.6f, 0.6f, 0.6f, 1f);
    }

    public static void RemoveStatusText()
    {
        // Removes the entry made by ShowStatusText, looked up by its fixed name among the
        // content's direct children.
        if (CustomLobbyPlugin.ContentParent == null) return;
        Transform existing = CustomLobbyPlugin.ContentParent.Find("__StatusText");
        // DestroyImmediate removes the object at once. With Destroy it would stay until the end of
        // the frame, and a Show call in the same frame would find the old entry again and leave
        // two.
        if (existing != null) Object.DestroyImmediate(existing.gameObject);
    }

    // Helpers
    private static void CreateHeaderCell(Transform parent, string label,
        float minWidth, float flexWidth, TextAlignmentOptions alignment)
    {
        GameObject cellGo  = new GameObject("Header_" + label);
        cellGo.transform.SetParent(parent, false);
        TextMeshProUGUI cellTmp = cellGo.AddComponent<TextMeshProUGUI>();
        cellTmp.text      = label;
        cellTmp.font      = GetGameFont();
        cellTmp.fontSize  = 20f;
        cellTmp.fontStyle = FontStyles.Bold;
        cellTmp.alignment = alignment;
        cellTmp.color     = new Color(1f, 0.75f, 0.2f, 1f);
        LayoutElement cellLayout = cellGo.AddComponent<LayoutElement>();
        cellLayout.minWidth       = minWidth;
        cellLayout.preferredWidth = minWidth;
        cellLayout.flexibleWidth  = flexWidth;
    }

    /// <summary>
    /// pos is relative to the bottom centre of the parent, and the button's pivot is its bottom
    /// edge. With x of -100 and +100 and a width of 130, the two buttons span from -165 to -35 and
    /// from 35 to 165, 30 to 72 above the bottom.
    /// </summary>
    private static void CreateMenuButton(Transform parent, string label,
        Vector2 pos, System.Action onClick)
    {
        GameObject btnObj  = new GameObject(label + "Btn");
        btnObj.transform.SetParent(parent, false);
        Image      btnImg  = btnObj.AddComponent<Image>();
        btnImg.color       = new Color(0.25f, 0.25f, 0.25f, 1f);
        Button     btn     = btnObj.AddComponent<Button>();
        ColorBlock btnColors = btn.colors;
        btnColors.highlightedColor = new Color(0.4f, 0.4f, 0.4f, 1f);
        btnColors.pressedColor     = new Color(0.15f, 0.15f, 0.15f, 1f);
        btn.colors                 = btnColors;
        GameObject textGo  = new GameObject("Text");
        textGo.transform.SetParent(btnObj.transform, false);
        TextMeshProUGUI tmp = textGo.AddComponent<TextMeshProUGUI>();
        tmp.text      = label;
        tmp.font      = GetGameFont();
        tmp.fontSize  = 18f;
        tmp.alignment = TextAlignmentOptions.Center;
        tmp.color     = Color.white;
        RectTransform textRect = textGo.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;
        RectTransform btnRect = btnObj.GetComponent<RectTransform>();
        btnRect.anchorMin        = new Vector2(0.5f, 0f);
        btnRect.anchorMax        = new Vector2(0.5f, 0f);
        btnRect.pivot            = new Vector2(0.5f, 0f);
        btnRect.sizeDelta        = new Vector2(130f, 42f);
        btnRect.anchoredPosition = pos;
        // The Action is wrapped because onClick takes a UnityAction.
        btn.onClick.AddListener(() => onClick());
    }

    private static TMP_FontAsset _cachedFont = null;
    private static TMP_FontAsset _fallbackFont = null;

    public static TMP_FontAsset GetGameFont()
    {
        // Once a font is cached, later calls skip the scene search and the fallback setup.
        // ResetRowCount clears this cache; the Arial fallback asset is kept and reused.
        if (_cachedFont != null) return _cachedFont;

        // Any active TextMeshProUGUI in the scene can be picked, and its font becomes the cached
        // one.
        TextMeshProUGUI existing = Object.FindAnyObjectByType<TextMeshProUGUI>();
        if (existing != null) _cachedFont = existing.font;

        if (_cachedFont == null)
        {
            // If no text object was found, the first TMP font asset in memory is used. The order
            // of this array is not defined.
            TMP_FontAsset[] fonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            if (fonts != null && fonts.Length > 0) _cachedFont = fonts[0];
        }

        if (_cachedFont == null)
        {
            // When no font is found, the default asset is returned without caching, so the next
            // call searches again.
            return TMP_Settings.defaultFontAsset;
        }

        // Add Arial as a fallback so Cyrillic/Japanese/Chinese tags can resolve later
        if (_fallbackFont == null)
        {
            Font arialFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
            // Built once and kept across cache resets, so repeated resets do not create more Arial
            // assets.
            _fallbackFont = TMP_FontAsset.CreateFontAsset(arialFont);
        }
        // The fallback table belongs to the font asset, so every text using that asset can fall
        // back to Arial. The Contains check keeps the table from gaining a duplicate when the same
        // font is found again after a reset.
        if (!_cachedFont.fallbackFontAssetTable.Contains(_fallbackFont))
            _cachedFont.fallbackFontAssetTable.Add(_fallbackFont);

        return _cachedFont;
    }

    private static int _rowCount = 0;

    public static void ResetRowCount()
    {
        // The font cache is cleared along with the count. The next GetGameFont call searches again
        // and adds the same Arial fallback asset to the font it finds, if it lacks it.
        _rowCount = 0;
        // Also reset font cache so it gets re-fetched next menu open
        _cachedFont  = null;
    }
}

/// <summary>
/// Blinks its Target by switching the alpha between full and 0.15 every Interval seconds. One full
/// on-off cycle at 0.9 seconds a step takes 1.8 seconds. The grey it writes is the same one BuildUI
/// gives the status text, and any other colour set on Target is replaced at the next switch.
/// </summary>
public class PulseTextBlinker : MonoBehaviour
{
    public TextMeshProUGUI Target;
    private float _timer = 0f;
    private bool  _visible = true;
    private const float Interval = 0.9f; // seconds per on/off cycle each way

    void Update()
    {
        // Does nothing until Target is assigned; BuildUI assigns it right after adding the
        // component.
        if (Target == null) return;

        _timer += Time.deltaTime;
        if (_timer >= Interval)
        {
            // Setting the timer to 0 drops any time past Interval, so each step lasts at least 0.9
            // seconds and the frame length adds a little drift.
            _timer = 0f;
            // _visible and _timer persist while the object is inactive, so blinking continues from
            // its last state when the text is shown again.
            _visible = !_visible;
            Target.color = new Color(0.45f, 0.45f, 0.45f, _visible ? 1f : 0.15f);
        }
    }
}
