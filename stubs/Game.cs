// Stand-in for the game's own classes that the plugin patches and calls: the main menu's
// MenuController and the LobbyManager that hosts and joins lobbies through Steam.
using System.Runtime.CompilerServices;
using Steamworks;
using Steamworks.Data;
using TMPro;
using UnityEngine;

public class MenuController : MonoBehaviour
{
    private void Awake()
    {
        // The menu draws its text in the game's own font.
        new GameObject("MenuTitle").AddComponent<TextMeshProUGUI>().font = new TMP_FontAsset { name = "GameFont" };
    }

    // Harmony cannot patch a call that the JIT has inlined, so the patched methods stay out of line.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

public class LobbyManager : MonoBehaviour
{
    public Lobby? JoinedLobby { get; private set; }

    public async void HostLobby(int maxMembers)
    {
        Lobby? lobby = await SteamMatchmaking.CreateLobbyAsync(maxMembers);
        OnLobbyCreated(lobby.HasValue ? Result.OK : Result.Fail, lobby ?? default);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLobbyCreated(Result result, Lobby lobby)
    {
        Debug.Log($"Lobby created: {result} {lobby.Id.Value}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void JoinLobby(Lobby lobby)
    {
        if (!lobby.Join())
        {
            Debug.LogError("Could not join lobby " + lobby.Id.Value);
            return;
        }
        JoinedLobby = lobby;
        Debug.Log("Joined lobby " + lobby.Id.Value);
    }
}
