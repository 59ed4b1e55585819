// Stand-in of the Unity Ads plug-in (UnityEngine.Advertisements), written from the game's calls:
// every placement is ready, and Show answers on the next frame, as the SDK's callback executor does.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>The answer the next ads give; a test may set another.</summary>
        public static ShowResult nextResult = ShowResult.Finished;
        static CallbackExecutor executor;

        public static bool IsReady(string placementId) => true;

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Advertisement.Show " + placementId);
            if (!executor)
            {
                var go = new GameObject("UnityAdsCallbackExecutor");
                Object.DontDestroyOnLoad(go);
                executor = go.AddComponent<CallbackExecutor>();
            }
            ShowResult result = nextResult;
            executor.queue.Add(() => options?.resultCallback?.Invoke(result));
        }

        class CallbackExecutor : MonoBehaviour
        {
            internal readonly List<Action> queue = new List<Action>();

            void Update()
            {
                Action[] due = queue.ToArray();
                queue.Clear();
                foreach (Action a in due) a();
            }
        }
    }
}
