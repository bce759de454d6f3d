using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Steamworks;
using Steamworks.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each test loads the plugin and starts the game's menu as the example does, then plays through
// clicks and frames; the engine's and the plugin's state is static, so the tests run one at a time
// and each one leaves no object or lobby behind.
public class LobbyListTests : IDisposable
{
    private const string NameKey = "gnomeGameLobbyName";
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _log = new StringWriter();
    private readonly LobbyManager _lobbyManager;

    public LobbyListTests()
    {
        // The console is swapped before the plugin loads, so its load message lands in the log
        // that the first test checks.
        Console.SetOut(_log);
        SteamClient.Init(480);
        new GameObject("BepInEx_Manager").AddComponent<CustomLobbyPlugin>();
        var game = new GameObject("Game");
        _lobbyManager = game.AddComponent<LobbyManager>();
        game.AddComponent<MenuController>();
        // This frame sends Start to every behaviour added above, and the tests expect the LOBBY
        // LIST button to exist after it.
        Frames(1);
    }

    public void Dispose()
    {
        // A GameObject destroyed along with its parent already compares equal to null, so
        // DestroyImmediate skips it.
        foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
            UnityEngine.Object.DestroyImmediate(go);
        // Removes the patches made under this Harmony id, so the next test's plugin does not patch
        // on top of them.
        new Harmony("RalreRa.com.LobbyList").UnpatchAll("RalreRa.com.LobbyList");
        // Shutdown clears the lobby table, but lobby ids keep counting up across tests.
        SteamClient.Shutdown();
        Console.SetOut(_console);
    }

    /// <summary>
    /// Each frame advances Time.deltaTime and coroutine waits by 0.5 s, so Frames(3) is 1.5 s of
    /// game time.
    /// </summary>
    private static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.RunFrame(0.5f);
    }

    private void Host(string player, int maxMembers = 4)
    {
        SteamClient.Name = player;
        _lobbyManager.HostLobby(maxMembers);
    }

    /// <summary>
    /// Throws when no lobby or several have that name, and also when nothing is listed, because the
    /// query then answers null.
    /// </summary>
    private static Lobby Listed(string name)
    {
        return SteamMatchmaking.LobbyList.RequestAsync().Result.Single(l => l.GetData(NameKey) == name);
    }

    private static string[] Rows()
    {
        // Only children named LobbyRow_ count, and each row's active texts are joined, for example
        // "Alice's Game | 1/4 | Join".
        Transform content = CustomLobbyPlugin.ContentParent;
        return Enumerable.Range(0, content.childCount)
            .Select(content.GetChild)
            .Where(row => row.gameObject.name.StartsWith("LobbyRow_"))
            .Select(row => string.Join(" | ", Program.Texts(row)))
            .ToArray();
    }

    private static string Status()
    {
        // Null when the content has no direct child named __StatusText.
        Transform status = CustomLobbyPlugin.ContentParent.Find("__StatusText");
        return status == null ? null : status.GetComponent<TextMeshProUGUI>().text;
    }

    [Fact]
    public void MenuStartAddsOneLobbyListButton()
    {
        Assert.Contains("Lobby List: mod loaded.", _log.ToString());
        new GameObject("Menu again").AddComponent<MenuController>();
        Frames(1);

        Assert.Single(Resources.FindObjectsOfTypeAll<Canvas>(), c => c.gameObject.name == "LobbyCanvasMain");
        Assert.True(Program.Click("LOBBY LIST"));
        // A second match would skip the first; false means only one active LOBBY LIST button
        // exists.
        Assert.False(Program.Click("LOBBY LIST", 2));
    }

    [Fact]
    public void LobbyListButtonOpensListsHidesAndShowsTheWindow()
    {
        Host("Alice");
        // A public, joinable lobby with no name data, which the asserts expect to get no row.
        Lobby unnamed = SteamMatchmaking.CreateLobbyAsync(4).Result.Value;
        unnamed.SetPublic();
        unnamed.SetJoinable(true);

        Program.Click("LOBBY LIST");
        Assert.Equal(new[] { "AVAILABLE LOBBIES", "LOBBY NAME", "PLAYERS", "JOIN" },
            Program.Texts(CustomLobbyPlugin.UIWindow.transform).Take(4));
        Assert.Equal(new[] { "Alice's Game | 1/4 | Join" }, Rows());

        // The second click hides the window, and a lobby hosted while it is hidden must not add a
        // row.
        Program.Click("LOBBY LIST");
        Assert.False(CustomLobbyPlugin.UIWindow.activeSelf);
        Host("Bob");
        Frames(3);
        Assert.Equal(1, CustomLobbyPlugin.ContentParent.childCount);

        Program.Click("LOBBY LIST");
        Assert.True(CustomLobbyPlugin.UIWindow.activeSelf);
        Assert.Equal(new[] { "Alice's Game | 1/4 | Join", "Bob's Game | 1/4 | Join" }, Rows());
    }

    [Fact]
    public void RefreshListsAnewAndCloseStopsPolling()
    {
        Host("Alice");
        Program.Click("LOBBY LIST");
        GameObject firstRow = CustomLobbyPlugin.ContentParent.GetChild(0).gameObject;

        Program.Click("Refresh");
        Assert.True(firstRow == null);
        Assert.Equal(new[] { "Alice's Game | 1/4 | Join" }, Rows());

        Program.Click("Close");
        Assert.False(CustomLobbyPlugin.UIWindow.activeSelf);
        Host("Bob");
        Frames(3);
        Assert.Equal(1, CustomLobbyPlugin.ContentParent.childCount);
    }

    [Fact]
    public void JoinHidesTheWindowAndJoinsTheLobby()
    {
        Host("Alice");
        Host("Bob", 8);
        Program.Click("LOBBY LIST");

        // Buttons are found in creation order, so the second Join button is expected to be Bob's.
        Program.Click("Join", 2);

        Assert.False(CustomLobbyPlugin.UIWindow.activeSelf);
        Assert.Equal("Bob's Game", _lobbyManager.JoinedLobby.Value.GetData(NameKey));
        Assert.Equal(2, Listed("Bob's Game").MemberCount);
    }

    [Fact]
    public void JoinWithoutLobbyManagerLogsTheError()
    {
        Host("Alice");
        Program.Click("LOBBY LIST");
        // The component leaves its object and the live list, so a lookup for a LobbyManager finds
        // none.
        UnityEngine.Object.DestroyImmediate(_lobbyManager);

        Program.Click("Join");

        Assert.Contains("Lobby List: LobbyManager not found!", _log.ToString());
        Assert.False(CustomLobbyPlugin.UIWindow.activeSelf);
    }

    [Fact]
    public void CreatedLobbyIsNamedAndPublishedAndAFailedOneIsLeftAlone()
    {
        Host("Alice");
        // A second lobby is created as private and not joinable, then handed to OnLobbyCreated as
        // failed, so it must stay unnamed and unlisted.
        Lobby failed = SteamMatchmaking.CreateLobbyAsync(4).Result.Value;

        _lobbyManager.OnLobbyCreated(Result.Fail, failed);

        Assert.Equal(4, Listed("Alice's Game").MaxMembers);
        Assert.Equal("", failed.GetData(NameKey));
        Assert.Single(SteamMatchmaking.LobbyList.RequestAsync().Result);
    }

    [Fact]
    public void StatusLinesFollowTheAnswersAndTheBackgroundLineBlinks()
    {
        Program.Click("LOBBY LIST");
        // With no lobby, the query answers null.
        Assert.Equal("No lobbies found.", Status());

        // While Steam is down, RequestAsync throws.
        SteamClient.Shutdown();
        Frames(1);
        Assert.Equal("Error loading lobbies.", Status());

        SteamClient.Init(480);
        Host("Alice");
        Frames(1);
        Assert.Null(Status());
        TextMeshProUGUI pulse = LobbyUI.PulseStatusText;
        Assert.True(pulse.gameObject.activeInHierarchy);
        Assert.Equal(1f, pulse.color.a);
        // After two more frames (1 s), the blinking line is expected at its faint alpha.
        Frames(2);
        Assert.Equal(0.15f, pulse.color.a);

        SteamClient.Shutdown();
        Frames(1);
        // The query fails again, but the row already shown stays and no status line appears.
        Assert.Equal(new[] { "Alice's Game | 1/4 | Join" }, Rows());
        Assert.Null(Status());
    }

    [Fact]
    public void LobbyMissingFromThirtyPollsLosesItsRow()
    {
        Host("Alice");
        Host("Bob");
        Program.Click("LOBBY LIST");
        // A lobby that is not joinable drops out of every answer; it keeps its row through 29
        // frames and loses it on the 30th.
        Listed("Bob's Game").SetJoinable(false);

        Frames(29);
        Assert.Equal(2, Rows().Length);
        Frames(1);
        Assert.Equal(new[] { "Alice's Game | 1/4 | Join" }, Rows());

        // Once no lobby is left, Steam answers none, and the last row still ages out.
        Listed("Alice's Game").SetJoinable(false);
        Frames(30);
        Assert.Empty(Rows());
    }

    [Fact]
    public void NameAboveAsciiIsDrawnWithArialTextOthersWithTheGameFont()
    {
        // The first name has characters above ASCII, and this lobby is expected in the first row.
        Host("Борис");
        Host("Alice");
        Program.Click("LOBBY LIST");

        Transform content = CustomLobbyPlugin.ContentParent;
        Text wide = content.GetChild(0).Find("LobbyName").GetComponent<Text>();
        TextMeshProUGUI ascii = content.GetChild(1).Find("LobbyName").GetComponent<TextMeshProUGUI>();
        Assert.Equal("Борис's Game", wide.text);
        Assert.Equal("Arial", wide.font.name);
        Assert.Equal("Alice's Game", ascii.text);
        // The game font is the one that MenuController's Awake gives its title.
        Assert.Equal("GameFont", ascii.font.name);
    }
}
