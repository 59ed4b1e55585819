// Stand-in of the Unity engine's WWW, written from the game's calls.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    // Starts the request at once; a coroutine that yields it resumes when it is done.
    public class WWW : CustomYieldInstruction
    {
        readonly UnityWebRequest request;
        readonly UnityWebRequestAsyncOperation operation;

        public WWW(string url) : this(UnityWebRequest.Get(url)) { }

        WWW(UnityWebRequest request)
        {
            this.request = request;
            operation = request.SendWebRequest();
        }

        public override bool keepWaiting => !operation.isDone;
        public bool isDone => operation.isDone;

        // Null on success; the failure message, or the HTTP status for status >= 400.
        public string error => isDone ? request.error : null;
        public string text => isDone ? request.downloadHandler.text : "";
        public byte[] bytes => isDone ? request.downloadHandler.data ?? Array.Empty<byte>() : Array.Empty<byte>();
    }
}
