/*
 * Adds a lobby browser to the game's main menu and keeps its rows in step with Steam's public
 * lobby list. A Harmony postfix on the menu's Start adds a button that toggles the window. While
 * the window is open, a coroutine on a persistent helper object fetches the list about every half
 * second and merges it into a dictionary keyed by lobby id, where each entry owns its UI row. An
 * entry that is missing from a fetch ages by one, and it is dropped after 30 misses. A second
 * postfix makes newly created lobbies public, joinable and named, so that the query can find them.
 */
using BepInEx;
using HarmonyLib;
using Steamworks;
using Steamworks.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;

[BepInPlugin("RalreRa.com.LobbyList", "Lobby List", "0.3.1")]
public class CustomLobbyPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Stays null until the window is first built; while it exists, its active state is what keeps
    /// the poll loop running.
    /// </summary>
    public static GameObject UIWindow;
    public static Transform ContentParent;
    public static CustomLobbyPlugin Instance;

    /// <summary>
    /// Shared by every poll and refresh; each entry's row is destroyed whenever the entry is
    /// removed or the list is cleared.
    /// </summary>
    private static Dictionary<ulong, KnownLobby> _knownLobbies = new Dictionary<ulong, KnownLobby>();
    /// <summary>
    /// At 0.5 seconds between polls plus fetch time, a lobby must be absent for at least 15 seconds
    /// before its row disappears.
    /// </summary>
    private const int MaxMissedPolls = 30;
    private const float PollInterval = 0.5f;

    public class KnownLobby
    {
        public Lobby Lobby;
        public GameObject Row;
        public int MissedPolls;
    }

    private void Awake()
    {
        Instance = this;
        var harmony = new Harmony("RalreRa.com.LobbyList");
        harmony.PatchAll();
        Debug.Log("Lobby List: mod loaded.");
    }

    public static void CreateLobbyWindow()
    {
        // With the window already built, the button just toggles it and starts or stops polling to
        // match.
        if (UIWindow != null)
        {
            bool opening = !UIWindow.activeSelf;
            UIWindow.SetActive(opening);
            if (opening)
                StartPolling();
            else
                StopPolling();
        }
        else
        {
            // Rows left over from an earlier window are destroyed before the new UI is built, so
            // the fresh content starts empty.
            foreach (var kvp in _knownLobbies)
            {
                if (kvp.Value.Row != null) UnityEngine.Object.DestroyImmediate(kvp.Value.Row);
            }
            _knownLobbies.Clear();
            LobbyUI.ResetRowCount();
            LobbyUI.BuildUI();
            StartPolling();
        }
    }

    private static Coroutine _pollCoroutine;
    private static LobbyPoller _poller;

    public static void StartPolling()
    {
        // Stopping first ensures at most one poll loop runs at a time.
        StopPolling();
        // The host object is created again if Unity has destroyed it; DontDestroyOnLoad keeps it
        // across scene loads.
        if (_poller == null || _poller.Equals(null))
        {
            var go = new GameObject("LobbyPoller");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _poller = go.AddComponent<LobbyPoller>();
        }
        _pollCoroutine = _poller.StartCoroutine(PollLoop());
    }

    public static void StopPolling()
    {
        if (_poller != null && !_poller.Equals(null) && _pollCoroutine != null)
        {
            _poller.StopCoroutine(_pollCoroutine);
            _pollCoroutine = null;
        }
    }

    /// <summary>
    /// Fetches at once, then repeats after each wait; the loop ends by itself once the window is
    /// closed or destroyed.
    /// </summary>
    private static IEnumerator PollLoop()
    {
        yield return FetchAndMerge();
        while (UIWindow != null && UIWindow.activeSelf)
        {
            yield return new WaitForSeconds(PollInterval);
            // The window may have closed during the wait, so it is checked again before fetching.
            if (UIWindow != null && UIWindow.activeSelf)
                yield return FetchAndMerge();
        }
    }

    /// <summary>
    /// Clears every row so that the next fetch starts from an empty list and shows the loading text
    /// again.
    /// </summary>
    public static void HardRefresh()
    {
        if (LobbyUI.PulseStatusText != null) LobbyUI.PulseStatusText.gameObject.SetActive(false);
        foreach (var kvp in _knownLobbies)
        {
            if (kvp.Value.Row != null) UnityEngine.Object.DestroyImmediate(kvp.Value.Row);
        }
        _knownLobbies.Clear();
        StopPolling();
        StartPolling();
    }

    public static IEnumerator FetchAndMerge()
    {
        // Without the content container there is nowhere to put rows, so the fetch is skipped.
        if (ContentParent == null || ContentParent.Equals(null))
            yield break;

        // Only show initial loading text when list is empty
        if (_knownLobbies.Count == 0)
            LobbyUI.ShowStatusText("Loading list of lobbies...");

        // Start the request and wait for its callback
        bool done = false;
        Lobby[] result = null;
        Exception fetchError = null;

        // The request reports back through this callback; the coroutine then checks the flag every
        // frame until it is set.
        FetchLobbiesAsync((lobbies, err) =>
        {
            result = lobbies;
            fetchError = err;
            done = true;
        });

        yield return new WaitUntil(() => done);

        // Check for fetch error
        if (fetchError != null)
        {
            Debug.LogError("Lobby List: Fetch error: " + fetchError.Message);
            if (_knownLobbies.Count == 0)
                LobbyUI.ShowStatusText("Error loading lobbies.");
            yield break;
        }

        // A null result without an error is an empty list. With nothing listed it says so;
        // otherwise every known lobby ages below like any missed poll.
        if (result == null && _knownLobbies.Count == 0)
        {
            LobbyUI.ShowStatusText("No lobbies found.");
            yield break;
        }

        // increment missed polls for all known before processing
        foreach (var kvp in _knownLobbies) kvp.Value.MissedPolls++;

        // Process the results
        foreach (var lobby in result ?? new Lobby[0])
        {
            // Known lobbies were aged just before this loop, so a lobby seen now goes back to
            // zero, and one absent for 30 polls in a row reaches 30 and is removed.
            if (!lobby.Id.IsValid)
                continue;

            // Only lobbies carrying this key are listed; LobbyCreatedPatch sets it on lobbies
            // created with this mod.
            var name = lobby.GetData("gnomeGameLobbyName");
            if (string.IsNullOrEmpty(name))
                continue;

            var lobbyId = lobby.Id.Value;

            if (_knownLobbies.ContainsKey(lobbyId))
            {
                _knownLobbies[lobbyId].MissedPolls = 0;
                // The stored handle is replaced with the latest one, but the existing row is kept
                // rather than rebuilt.
                _knownLobbies[lobbyId].Lobby = lobby;
            }
            else
            {
                var row = LobbyUI.CreateLobbyRow(lobby);
                _knownLobbies[lobbyId] = new KnownLobby
                {
                    Lobby = lobby,
                    Row = row,
                    MissedPolls = 0
                };
                Debug.Log($"Lobby List: Added lobby {lobbyId}");
            }
        }

        // find stale lobbies
        var staleIds = new List<ulong>();
        // Stale ids are collected first, because removing from a Dictionary while enumerating it
        // throws.
        foreach (var kvp in _knownLobbies)
        {
            if (kvp.Value.MissedPolls >= MaxMissedPolls)
                staleIds.Add(kvp.Key);
        }

        // remove stale
        foreach (var staleId in staleIds)
        {
            if (_knownLobbies[staleId].Row != null) UnityEngine.Object.DestroyImmediate(_knownLobbies[staleId].Row);
            _knownLobbies.Remove(staleId);
            Debug.Log($"Lobby List: Removed stale lobby {staleId}");
        }

        if (_knownLobbies.Count > 0)
        {
            LobbyUI.RemoveStatusText();
            if (LobbyUI.PulseStatusText != null) LobbyUI.PulseStatusText.gameObject.SetActive(true);
        }
        else
        {
            // If every lobby has been pruned, the list falls back to the loading text.
            LobbyUI.ShowStatusText("Loading list of lobbies...");
            if (LobbyUI.PulseStatusText != null) LobbyUI.PulseStatusText.gameObject.SetActive(false);
        }

        // Forces the layout to update now, so that added or removed rows reposition in this frame.
        if (ContentParent != null) LayoutRebuilder.ForceRebuildLayoutImmediate(ContentParent.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Requests the worldwide lobby list and delivers the result, or the
    /// exception that occurred, via the callback.
    /// </summary>
    private static async void FetchLobbiesAsync(Action<Lobby[], Exception> callback)
    {
        try
        {
            // Worldwide distance with at most 100 results; any exception from the request goes to
            // the callback instead of the coroutine.
            var query = SteamMatchmaking.LobbyList;
            query = query.FilterDistanceWorldwide();
            query = query.WithMaxResults(100);
            var lobbies = await query.RequestAsync();
            callback(lobbies, null);
        }
        catch (Exception e)
        {
            callback(null, e);
        }
    }
}

[HarmonyPatch(typeof(MenuController), "Start")]
public class MenuControllerPatch
{
    static void Postfix(MenuController __instance)
    {
        // The menu's Start can run more than once; the named canvas marks that the button already
        // exists.
        if (GameObject.Find("LobbyCanvasMain") != null)
            return;

        var canvasGo = new GameObject("LobbyCanvasMain");
        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order draws the button above the game's own overlay UI.
        canvas.sortingOrder = 999;
        canvasGo.AddComponent<CanvasScaler>();
        canvasGo.AddComponent<GraphicRaycaster>();

        var buttonGo = new GameObject("ServerListButton");
        buttonGo.transform.SetParent(canvasGo.transform, false);
        var buttonImage = buttonGo.AddComponent<Image>();
        buttonImage.color = new Color(0.1f, 0.1f, 0.1f, 0.9f);
        var button = buttonGo.AddComponent<Button>();
        var colors = button.colors;
        colors.highlightedColor = new Color(0.25f, 0.25f, 0.25f, 1f);
        button.colors = colors;

        var textGo = new GameObject("Text");
        textGo.transform.SetParent(buttonGo.transform, false);
        var text = textGo.AddComponent<Text>();
        text.text = "LOBBY LIST";
        text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        text.fontSize = 16;
        text.fontStyle = FontStyle.Bold;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = Color.green;
        RectTransform textRT = textGo.GetComponent<RectTransform>();
        textRT.anchorMin = Vector2.zero;
        textRT.anchorMax = Vector2.one;
        textRT.offsetMin = Vector2.zero;
        textRT.offsetMax = Vector2.zero;

        RectTransform rt = buttonGo.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        // Pinned to the top-left corner at 20 pixels in, 160 by 50 in size.
        rt.pivot = new Vector2(0, 1);
        rt.sizeDelta = new Vector2(160, 50);
        rt.anchoredPosition = new Vector2(20, -20);
        button.onClick.AddListener(CustomLobbyPlugin.CreateLobbyWindow);
    }
}

[HarmonyPatch(typeof(LobbyManager), "OnLobbyCreated")]
public class LobbyCreatedPatch
{
    static void Postfix(Result result, Lobby lobby)
    {
        // Only a successfully created lobby is changed.
        if (result != Result.OK) return;

        // Set lobby as public + joinable so refresh can find it
        lobby.SetPublic();
        // The name below uses the same data key that FetchAndMerge requires, so without it the
        // lobby would never appear in the list.
        lobby.SetJoinable(true);

        // Set lobby name right away
        lobby.SetData("gnomeGameLobbyName", SteamClient.Name + "'s Game");

        Debug.Log($"Lobby List: Lobby {lobby.Id.Value} set Public + name assigned.");
    }
}

/// <summary>
/// Holds the coroutines that the static polling methods cannot start on their own.
/// </summary>
public class LobbyPoller : MonoBehaviour { }
