using Selrolor.Authentication;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Logging;
using Selrolor.Playlive.Request;
using Selrolor.Playlive.Protocol;
using Selrolor.Playlive.Services;
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

//EXAMPLE-SAMPLE: Easy SDK Registry Configuration
public class PlayliveSDK : MonoBehaviour
{
    private const string SERVER_URL = "https://game-server.example";

    /// <summary>
    /// Runs in Awake so the SDK registry is fully configured before any Start or coroutine on other
    /// objects sends a request.
    /// </summary>
    public void Awake()
    {
        Debug.Log ("ServerUrl: " + SERVER_URL);

        Registry.PlatformURL = new Uri (SERVER_URL);
        Registry.ApplicationId = "YOUR_APPLICATION_ID";

        // Platform calls go through Best HTTP, while external calls use UnityWebRequest; both
        // factories must be set before Configure.
        Registry.PlayliveRequestHandlerFactory = new BestHttpRequestHandlerFactory ();
        Registry.ExternalRequestHandlerFactory = new UnityWebRequestHandlerFactory ();
        Registry.ProtocolSerializer = new JSONProtocolSerializer ();
        Registry.Log = new MultiChannelLogger (Debug.unityLogger);

        // Async polling waits between 0.3 and 0.5 seconds; keep min at or below max.
        Registry.MinTimeSecondsBetweenAsyncPools = 0.3f;
        Registry.MaxTimeSecondsBetweenAsyncPools = 0.5f;

        // Failed requests are retried after 4 to 5 seconds.
        Registry.MinTimeSecondsBetweenRetries = 4f;
        Registry.MaxTimeSecondsBetweenRetries = 5f;

        Registry.MaxAsyncPoolRequests = 2000;

        //I advice NOT to create session and authenticate user with session parameters here. Instead, follow quick start guide
        //provided by the SDK
        Registry.Configure ("tdf2019", Application.temporaryCachePath + Path.DirectorySeparatorChar, null);

        Debug.Log("API Version of SDK: " + Registry.VersionAPI);

        // Keeps this object alive across scene loads so the configuration is done once per app
        // run.
        DontDestroyOnLoad (transform.gameObject);

        //EXAMPLE-SAMPLE: Mute unwanted log channels
        Registry.Log.MuteChannel ("session");
        // Channels can only be muted after Registry.Log is assigned above.
        Registry.Log.MuteChannel ("http");
    }
}
