// The start: does only the host's part, what Unity does when it loads the game's first scene. It builds that
// scene's objects, runs frames and prints each new text and progress value the loading screen is given.
using System;
using Framework;
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        BuildFirstScene();
        LoadingPrinter printer = new LoadingPrinter();
        AppSystem.Instance.AddMessageListener(printer);
        bool ended = EngineLoop.RunUntil(() => printer.shownText == "Checking for update..." || printer.shownText == "Failed to load the game...", 60f);
        // Runs one second of real time, as a player would: StartGameApp finishes (Lua starts, Version.lua runs and
        // Version.OnVersion logs) and the debug console's worker writes those lines to its day log.
        EngineLoop.RunUntil(() => false, 1f);
        EngineLoop.Reset();
        return ended && printer.shownText == "Checking for update..." ? 0 : 1;
    }

    /// <summary>
    /// Hears every message the loading screen is sent and prints each new text and progress value.
    /// </summary>
    class LoadingPrinter : IMessage
    {
        public string shownText;
        float shownValue = -1f;

        public void OnMessage(IEventData<string> message)
        {
            var data = message.GetMessage<EventData<string, string, float, string, string>>();
            if (data != null && (data.eventData1 != shownText || data.eventData2 != shownValue))
            {
                shownText = data.eventData1;
                shownValue = data.eventData2;
                Console.WriteLine("[loading] {0} {1:0.000} {2}", shownText, shownValue, data.eventData3);
            }
        }
    }

    /// <summary>
    /// The first scene: the root object with the start class, the loading screen and the start screen.
    /// </summary>
    public static void BuildFirstScene()
    {
        new GameObject("App").AddComponent<Framework.Main>();
        GameObject loadingView = new GameObject("LoadingView");
        AddChild(loadingView, "LoadingText").AddComponent<UILabel>();
        AddChild(loadingView, "ProgressBar").AddComponent<UIProgressBar>();
        AddChild(loadingView, "LbDownloadIntro").AddComponent<UILabel>();
        loadingView.AddComponent<LoadingView>();
        GameObject startView = new GameObject("StartView");
        AddChild(startView, "LoginBackground");
        AddChild(startView, "LobbyBackground");
        AddChild(startView, "MoreGameBackground");
        startView.AddComponent<StartView>();
    }

    static GameObject AddChild(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
