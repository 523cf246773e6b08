// Part of the ad SDK stand-ins: the SDKs' own background, a kept object that raises their events
// on a later frame, as the SDKs do, and holds the Appodeal SDK's state for the running app.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdEvents : MonoBehaviour
{
    static AdEvents host;
    readonly List<(Action action, int frame)> queue = new List<(Action, int)>();
    internal int loaded, bannerShown;
    internal object interstitialListener, videoListener, bannerListener;

    internal static AdEvents Host
    {
        get
        {
            if (host == null)
            {
                GameObject go = new GameObject("[AdSDK]");
                DontDestroyOnLoad(go);
                host = go.AddComponent<AdEvents>();
            }
            return host;
        }
    }

    /// <summary>Runs the action on the next frame.</summary>
    internal static void Later(Action action)
    {
        Host.queue.Add((action, Time.frameCount));
    }

    void Update()
    {
        for (int k = 0; k < queue.Count; k++)
        {
            if (queue[k].frame >= Time.frameCount) continue;
            Action a = queue[k].action;
            queue.RemoveAt(k--);
            Engine.Call(a);
        }
    }
}
