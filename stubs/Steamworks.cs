// Stand-in for the Steam client library (Steamworks, Steamworks.Data): an in-memory lobby service
// in this process, in place of the Steam client and Steam's servers. Answers come back at once, on
// the caller's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public enum Result
    {
        OK = 1,
        Fail = 2
    }

    public struct SteamId
    {
        public ulong Value;

        public bool IsValid => Value != 0;
    }

    public static class SteamClient
    {
        internal static bool IsRunning;

        /// <summary>
        /// The signed-in player's name.
        /// </summary>
        public static string Name { get; set; }

        public static void Init(uint appid)
        {
            IsRunning = true;
        }

        public static void Shutdown()
        {
            IsRunning = false;
            SteamMatchmaking.Lobbies.Clear();
        }
    }

    public static class SteamMatchmaking
    {
        internal sealed class LobbyState
        {
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public int MaxMembers;
            public int Members = 1;
            public bool Public;
            public bool Joinable;
        }

        internal static readonly Dictionary<ulong, LobbyState> Lobbies = new Dictionary<ulong, LobbyState>();
        private static ulong _lastId;

        public static LobbyQuery LobbyList => new LobbyQuery();

        /// <summary>
        /// Makes a private lobby, not yet joinable, owned by the signed-in player; none while
        /// Steam is not running.
        /// </summary>
        public static Task<Lobby?> CreateLobbyAsync(int maxMembers)
        {
            if (!SteamClient.IsRunning)
                return Task.FromResult<Lobby?>(null);
            ulong id = ++_lastId;
            Lobbies[id] = new LobbyState { MaxMembers = maxMembers };
            return Task.FromResult<Lobby?>(new Lobby(id));
        }
    }
}

namespace Steamworks.Data
{
    public struct Lobby
    {
        internal Lobby(ulong id)
        {
            Id = new SteamId { Value = id };
        }

        public SteamId Id { get; }
        public int MemberCount => State?.Members ?? 0;
        public int MaxMembers => State?.MaxMembers ?? 0;

        private SteamMatchmaking.LobbyState State =>
            SteamMatchmaking.Lobbies.TryGetValue(Id.Value, out var state) ? state : null;

        public string GetData(string key)
        {
            return State != null && State.Data.TryGetValue(key, out var value) ? value : "";
        }

        public bool SetData(string key, string value)
        {
            if (State == null)
                return false;
            State.Data[key] = value;
            return true;
        }

        public bool SetPublic()
        {
            if (State == null)
                return false;
            State.Public = true;
            return true;
        }

        public bool SetJoinable(bool joinable)
        {
            if (State == null)
                return false;
            State.Joinable = joinable;
            return true;
        }

        /// <summary>
        /// Adds the signed-in player to the lobby when it is joinable and has room.
        /// </summary>
        public bool Join()
        {
            var state = State;
            if (state == null || !state.Joinable || state.Members >= state.MaxMembers)
                return false;
            state.Members++;
            return true;
        }
    }

    public struct LobbyQuery
    {
        private int? _maxResults;

        public LobbyQuery FilterDistanceWorldwide()
        {
            // Every lobby is on this machine, so the worldwide filter keeps them all.
            return this;
        }

        public LobbyQuery WithMaxResults(int max)
        {
            _maxResults = max;
            return this;
        }

        /// <summary>
        /// Answers the public, joinable lobbies, or null when none matches.
        /// </summary>
        public Task<Lobby[]> RequestAsync()
        {
            if (!SteamClient.IsRunning)
                throw new InvalidOperationException("Steam is not running.");
            Lobby[] lobbies = SteamMatchmaking.Lobbies
                .Where(l => l.Value.Public && l.Value.Joinable)
                .Take(_maxResults ?? int.MaxValue)
                .Select(l => new Lobby(l.Key))
                .ToArray();
            return Task.FromResult(lobbies.Length > 0 ? lobbies : null);
        }
    }
}
