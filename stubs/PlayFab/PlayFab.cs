// Stand-in for the PlayFab client SDK: a custom-ID sign-in against an in-memory account list, answered on the next frame through the caller's callbacks.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    public class PlayFabError
    {
        readonly string error, message;
        internal PlayFabError(string error, string message) { this.error = error; this.message = message; }
        public override string ToString() => "/Client/LoginWithCustomID: " + error + ": " + message;
    }

    public static class PlayFabClientAPI
    {
        /// <summary>
        /// Accounts live only in this dictionary for the life of the process, whereas PlayFab keeps
        /// them on its servers, so every new run starts with no accounts.
        /// </summary>
        static readonly Dictionary<string, string> accounts = new Dictionary<string, string>();
        internal static string sessionTicket;

        public static bool IsClientLoggedIn() => !string.IsNullOrEmpty(sessionTicket);

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            string title = PlayFabSettings.TitleId;
            if (string.IsNullOrEmpty(title)) throw new InvalidOperationException("Must have PlayFabSettings.TitleId set to call this method");
            PlayFabHttp.Answer(() =>
            {
                string key = title + "/" + request.CustomId;
                if (string.IsNullOrEmpty(request.CustomId))
                    errorCallback?.Invoke(new PlayFabError("InvalidParams", "CustomId is required"));
                else if (!accounts.ContainsKey(key) && request.CreateAccount != true)
                    errorCallback?.Invoke(new PlayFabError("AccountNotFound", "User not found"));
                else
                {
                    if (!accounts.ContainsKey(key))
                    {
                        // The PlayFabId is computed from the title and custom ID, so the same pair
                        // always gets the same ID, unlike PlayFab, whose server assigns it.
                        ulong h = 14695981039346656037UL;
                        foreach (char ch in key) h = (h ^ ch) * 1099511628211UL;
                        accounts[key] = h.ToString("X16");
                    }
                    sessionTicket = accounts[key] + "-" + Guid.NewGuid().ToString("N");
                    resultCallback?.Invoke(new LoginResult { PlayFabId = accounts[key] });
                }
            });
        }
    }

    sealed class PlayFabHttp : MonoBehaviour
    {
        static PlayFabHttp instance;
        static readonly Queue<Action> pending = new Queue<Action>();

        internal static void Answer(Action answer)
        {
            if (instance == null)
            {
                var go = new GameObject("PlayFabHttp");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<PlayFabHttp>();
            }
            pending.Enqueue(answer);
        }

        void Update()
        {
            int n = pending.Count;
            for (int i = 0; i < n; i++) pending.Dequeue()();
        }

        void OnDestroy()
        {
            pending.Clear();
            PlayFabClientAPI.sessionTicket = null;
        }
    }
}

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public bool? CreateAccount;
    }

    public class LoginResult
    {
        public string PlayFabId;
    }
}
