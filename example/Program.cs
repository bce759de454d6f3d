// The host's part, in place of the mod loader and the game: starts Steam, loads the plugin as the
// loader does, makes the game's LobbyManager and MenuController and runs frames, then acts as the
// players from the commands on standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    private const float FrameTime = 0.1f;

    public static void Main()
    {
        SteamClient.Init(480);
        new GameObject("BepInEx_Manager").AddComponent<CustomLobbyPlugin>();
        var game = new GameObject("Game");
        LobbyManager lobbyManager = game.AddComponent<LobbyManager>();
        game.AddComponent<MenuController>();
        EngineLoop.RunFrame(FrameTime);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            Console.WriteLine("> " + line);
            // A trailing number is the MAX of host and the N of click.
            bool numbered = words.Length > 2 && int.TryParse(words[^1], out _);
            int number = numbered ? int.Parse(words[^1]) : 0;
            switch (words[0])
            {
                case "host" when words.Length > 1:
                    SteamClient.Name = words[1];
                    lobbyManager.HostLobby(numbered ? number : 4);
                    break;
                case "click" when words.Length > 1:
                    string label = string.Join(" ", words[1..(numbered ? ^1 : ^0)]);
                    if (!Click(label, numbered ? number : 1))
                        Console.WriteLine($"No active button \"{label}\" to click.");
                    break;
                case "wait" when words.Length > 1 && float.TryParse(words[1], out float seconds):
                    for (float waited = 0f; waited < seconds - 0.0001f; waited += FrameTime)
                        EngineLoop.RunFrame(FrameTime);
                    break;
                case "show":
                    Show(lobbyManager);
                    break;
                default:
                    Console.WriteLine("Unknown command: " + line);
                    break;
            }
        }
    }

    /// <summary>
    /// Clicks the Nth active button whose text is the label; false when there is none.
    /// </summary>
    public static bool Click(string label, int n = 1)
    {
        Button button = Resources.FindObjectsOfTypeAll<Button>()
            .Where(b => b.gameObject.activeInHierarchy && Texts(b.transform).FirstOrDefault() == label)
            .Skip(n - 1)
            .FirstOrDefault();
        button?.onClick.Invoke();
        return button != null;
    }

    /// <summary>
    /// The texts of an object and its active children, in tree order.
    /// </summary>
    public static IEnumerable<string> Texts(Transform transform)
    {
        GameObject go = transform.gameObject;
        if (!go.activeInHierarchy)
            yield break;
        string own = OwnText(go);
        if (own != null)
            yield return own;
        for (int i = 0; i < transform.childCount; i++)
            foreach (string text in Texts(transform.GetChild(i)))
                yield return text;
    }

    private static string OwnText(GameObject go)
    {
        return go.GetComponent<Text>()?.text ?? go.GetComponent<TextMeshProUGUI>()?.text;
    }

    private static void Show(LobbyManager lobbyManager)
    {
        foreach (Canvas canvas in Resources.FindObjectsOfTypeAll<Canvas>().Where(c => c.gameObject.activeInHierarchy))
        {
            Console.WriteLine($"[{canvas.gameObject.name}]");
            ShowLines(canvas.transform);
        }
        Console.WriteLine(lobbyManager.JoinedLobby is Steamworks.Data.Lobby joined
            ? $"Joined: {joined.GetData("gnomeGameLobbyName")} ({joined.MemberCount}/{joined.MaxMembers})"
            : "Joined: none");
    }

    // A row of columns (a header or a lobby) is one line; any other text is a line of its own.
    private static void ShowLines(Transform transform)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.GetComponent<HorizontalLayoutGroup>() != null)
            {
                string row = string.Join(" | ", Texts(child));
                if (row.Length > 0)
                    Console.WriteLine("  " + row);
            }
            else if (child.gameObject.activeInHierarchy)
            {
                string own = OwnText(child.gameObject);
                if (own != null)
                    Console.WriteLine("  " + own);
                ShowLines(child);
            }
        }
    }
}
