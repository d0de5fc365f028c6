/*
 * Builds an in-game debug overlay that captures every Unity log message, shows it in a draggable
 * IMGUI window, and also appends it to a daily log file on disk. LogHandler stores each message in
 * logDatas, updates per-level counters, paging and the warning colour, and queues a timestamped
 * line that a thread-pool loop writes to the file. OnGUI draws either a small expand button or a
 * full-screen window with Console, Network, Memory, System and Environment tabs. Coroutines
 * download hotfix files listed in a server manifest and upload a copy of the log file. Nearly
 * everything runs only when AppConfig.DebugModel is set.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Framework;

/// <summary>
/// Singleton MonoBehaviour; _instance is assigned only by Create, and Awake, Update, OnGUI and
/// OnDestroy all do nothing unless AppConfig.DebugModel is true.
/// </summary>
public class UIDebugView : MonoBehaviour
{
    /// <summary>
    /// One captured log entry; logLevel holds a LogLevel value and is used as an index into
    /// logCounts, showTypes and LOG_COLORS.
    /// </summary>
    public class LogData
    {
        public string time;
        public int logLevel;
        public string message;
        public string stackTrace;
    }

    private enum DebugType
    {
        Console,
        Network,
        Memory,
        System,
        Environment
    }

    protected enum Host
    {
        Local,
        Online
    }

    /// <summary>
    /// The order Info, Warning, Error must match the indexes of logCounts, showTypes and
    /// LOG_COLORS, and LOG_LEVEL_CNT must equal the number of members.
    /// </summary>
    private enum LogLevel
    {
        Info,
        Warning,
        Error
    }

    #region UI Field

    private static UIDebugView _instance;

    /// <summary>
    /// Pixels of the expanded window that CheckResize keeps on screen when the window is dragged
    /// partly off the edge.
    /// </summary>
    private const int BUFFER = 40;
    private const int BTN_WIDTH = 120;
    private const int BTN_HEIGHT = 45;
    /// <summary>
    /// Height reserved for the two button rows above the console lists; the scroll areas split the
    /// remaining height.
    /// </summary>
    private const int BTN_GROUP_HEIGHT = 180;
    private const int SHRINK_WIDTH = 140;
    private const int SHRINK_HEIGHT = 70;
    private const int SCROLL_BAR_WIDTH = 80;
    /// <summary>
    /// Number of log entries per console page; hidden levels still take up slots, so a filtered
    /// page can show fewer rows.
    /// </summary>
    private const int LOG_PAGE_SIZE = 500;
    private const int LOG_LEVEL_CNT = 3;

    private bool isExpand;
    private Rect shrinkRect;
    private Rect expandRect;
    private int screenWidth;
    private int screenHeight;
    private DebugType debugType;
    private string title = string.Empty;
    private Vector2 systemScroll = Vector2.zero;
    private List<LogData> logDatas = new List<LogData>();
    /// <summary>
    /// Index into logDatas of the entry shown in the detail pane, or -1 when none is selected.
    /// </summary>
    private int currentLogIndex = -1;
    private int[] logCounts = new int[LOG_LEVEL_CNT];
    /// <summary>
    /// Per-level visibility flags indexed by LogLevel; all three levels start visible.
    /// </summary>
    private bool[] showTypes = new bool[] { true, true, true };
    private Vector2 logScroll = Vector2.zero;
    private Vector2 detailScroll = Vector2.zero;
    private int currentPage;
    private int totalPage;
    private GUIStyle fontStyle = new GUIStyle();

    #endregion

    #region Function Field

    private bool isConnect;
    private int fps;
    private int frame;
    private float fpsRefreshTime;
    private Host host;
    private string hostUrl;

    #endregion

    #region Hotfix

    private const string HOTFIX_URL = "http://hotfix.example/hotfix/com.solmedex.balls";
    private string hotfixTip;
    private bool isHotfix;

    #endregion

    #region Network

    /// <summary>
    /// One scroll position and one latest message for each network slot: HTTP request, HTTP
    /// response, socket request, socket response.
    /// </summary>
    private Vector2[] networkScrolls = new Vector2[4];
    private LogData[] networkLogs = new LogData[4];

    #endregion

    #region Log

    /// <summary>
    /// Colour of the expand/collapse button: white normally, yellow once a warning is counted, red
    /// once an error is counted.
    /// </summary>
    private Color fpsColor = Color.white;

    /// <summary>
    /// Shared with the thread-pool writer loop; volatile so that the loop sees StopWriteLog clear
    /// it and exits.
    /// </summary>
    private volatile bool isStartWrite;
    private FileStream logStream;
    private StreamWriter logWriter;
    private const string DATE_FORMAT = "yyyyMMdd";
    private const string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";
    private string logPath;
    private string logFile;

    /// <summary>
    /// Guards both msgQueue and logWriter/logStream, so the writer thread never writes while
    /// CloseStream is closing them.
    /// </summary>
    private object locker = new object();
    private Queue<string> msgQueue = new Queue<string>();

    private bool isUploadLog;
    private string uploadTip;

    private string uploadPath = "http://hotfix.example:30001/upload/";

    #endregion

    #region UI Callback

    /// <summary>
    /// Creates the "_debug" GameObject on the first call and returns the same component afterwards.
    /// </summary>
    public static UIDebugView Create()
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("_debug");
            _instance = go.AddComponent<UIDebugView>();
        }
        return _instance;
    }

    void Awake()
    {
        if (AppConfig.DebugModel)
        {
            fontStyle.normal.textColor = Color.white;
            fontStyle.fontSize = 18;
            fontStyle.wordWrap = true;

            // The collapsed window starts centred at the top of the screen; the screen size is
            // cached so that CheckResize can detect rotation or resizing.
            shrinkRect = new Rect((Screen.width - SHRINK_WIDTH) / 2, 0, SHRINK_WIDTH, SHRINK_HEIGHT);
            expandRect = new Rect(0, 0, Screen.width, Screen.height);

            screenWidth = Screen.width;
            screenHeight = Screen.height;

            currentPage = 1;
            totalPage = 1;

            InitHostView();

            // Subscribing before StartWriteLog means messages logged before the writer starts are
            // shown but not queued, because EnqueueMsg checks isStartWrite.
            Application.logMessageReceived += LogHandler;
            StartWriteLog();

            // Title and connection state are polled once a second through Lua, starting one second
            // after Awake.
            InvokeRepeating("GetTitle", 1, 1);
            InvokeRepeating("GetNetworkStatus", 1, 1);
        }
    }

    void Update()
    {
        if (AppConfig.DebugModel)
        {
            // FPS is sampled only while the window is expanded: frames are counted until at least
            // one real second has passed, so 90 frames over 1.5 seconds gives 60.
            if (isExpand)
            {
                frame++;
                float timeDelta = Time.realtimeSinceStartup - fpsRefreshTime;
                if (timeDelta >= 1)
                {
                    fps = (int)(frame / timeDelta);
                    frame = 0;
                    fpsRefreshTime = Time.realtimeSinceStartup;
                }
            }

            // With two or more fingers down, movement of the first touch pans the console list,
            // horizontally inverted and vertically direct.
            if (Input.touchCount > 1)
            {
                Touch t = Input.GetTouch(0);

                if (t.phase == TouchPhase.Moved)
                {
                    logScroll.x -= Input.GetTouch(0).deltaPosition.x;
                    logScroll.y += Input.GetTouch(0).deltaPosition.y;
                }
            }
        }
    }

    /// <summary>
    /// Unsubscribing and closing the stream here also runs when the close button in the Environment
    /// tab destroys the GameObject.
    /// </summary>
    void OnDestroy()
    {
        if (AppConfig.DebugModel)
        {
            Application.logMessageReceived -= LogHandler;
            StopWriteLog();
        }
    }

    /// <summary>
    /// Handler for Application.logMessageReceived; it records the entry, updates counters, paging
    /// and colour, queues the file line, and keeps the newest message of each network kind.
    /// </summary>
    private void LogHandler(string condition, string stackTrace, LogType type)
    {
        LogData logData = new LogData();
        logData.time = DateTime.Now.ToString("HH:mm:ss");
        logData.message = condition;
        logData.stackTrace = stackTrace;

        // Assert, Exception and Error all count as Error; the first one seen while collapsed opens
        // the window and selects itself.
        if (type == LogType.Assert || type == LogType.Exception || type == LogType.Error)
        {
            logData.logLevel = (int)LogLevel.Error;
            logCounts[logData.logLevel]++;
            EnqueueMsg(condition, "E");
            if (!isExpand)
            {
                // Read before logDatas.Add, so Count is exactly the index the new entry will
                // occupy.
                currentLogIndex = logDatas.Count;
                isExpand = true;
            }
        }
        else if (type == LogType.Warning)
        {
            logData.logLevel = (int)LogLevel.Warning;
            logCounts[logData.logLevel]++;
            EnqueueMsg(condition, "W");
        }
        else if (type == LogType.Log)
        {
            logData.logLevel = (int)LogLevel.Info;
            logCounts[logData.logLevel]++;
            EnqueueMsg(condition, "D");
        }

        // Levels other than the three branches keep the default logLevel 0 (Info) and are neither
        // counted nor written to the file.
        logDatas.Add(logData);

        // If the user was viewing the last page, the view follows new pages; otherwise it stays
        // put. For example, the 501st entry gives ceil(501/500) = 2 pages.
        bool isCurrent = currentPage == totalPage;
        totalPage = Mathf.CeilToInt(1.0f*logDatas.Count/LOG_PAGE_SIZE);
        if (isCurrent)
        {
            currentPage = totalPage;
        }

        if (logCounts[(int) LogLevel.Warning] > 0)
        {
            fpsColor = Color.yellow;
        }

        // Checked after the warning test so that red overrides yellow whenever both counts are
        // non-zero.
        if (logCounts[(int) LogLevel.Error] > 0)
        {
            fpsColor = Color.red;
        }

        // The marker texts are matched exactly, including the double space after "Request"; each
        // slot keeps only the most recent match.
        if (logData.message.Contains("Request  >>>"))
        {
            networkLogs[0] = logData;
        }
        else if (logData.message.Contains("Response <<<"))
        {
            networkLogs[1] = logData;
        }
        else if (logData.message.Contains("Message >>>"))
        {
            networkLogs[2] = logData;
        }
        else if (logData.message.Contains("Message <<<"))
        {
            networkLogs[3] = logData;
        }
    }

    /// <summary>
    /// Both states use window id 0 because only one of the two windows is drawn in any frame.
    /// </summary>
    void OnGUI()
    {
        if (AppConfig.DebugModel)
        {
            if (!isExpand)
            {
                shrinkRect = GUI.Window(0, shrinkRect, ShrinkGUIWindow, title);
            }
            else
            {
                expandRect = GUI.Window(0, expandRect, ExpansionGUIWindow, title);
            }
        }
    }

    /// <summary>
    /// Repositions a window rect once per frame. When the screen size changes, a window whose left
    /// or top edge lay past the middle keeps its distance from the right or bottom edge: x 800 on a
    /// 1000-wide screen becomes 1000 on a 1200-wide screen. Otherwise the expanded window is
    /// clamped so that at least BUFFER pixels stay visible, and the collapsed one is kept fully on
    /// screen.
    /// </summary>
    private Rect CheckResize(Rect rect)
    {
        if (screenWidth != Screen.width || screenHeight != Screen.height)
        {
            // Uses the old cached size, so the cache must be updated only after both axes are
            // adjusted.
            if (rect.x / screenWidth > 0.5f)
            {
                rect.x = Screen.width - (screenWidth - rect.x);
            }
            if (rect.y / screenHeight > 0.5f)
            {
                rect.y = Screen.height - (screenHeight - rect.y);
            }

            screenWidth = Screen.width;
            screenHeight = Screen.height;
        }
        else if (isExpand)
        {
            rect.x = Mathf.Clamp(rect.x, -rect.width + BUFFER, screenWidth - BUFFER);
            rect.y = Mathf.Clamp(rect.y, -rect.height + BUFFER, screenHeight - BUFFER);
        }
        else
        {
            rect.x = Mathf.Clamp(rect.x, 0, screenWidth - rect.width);
            rect.y = Mathf.Clamp(rect.y, 0, screenHeight - rect.height);
        }

        return rect;
    }

    private void ShrinkGUIWindow(int windowId)
    {
        shrinkRect = CheckResize(shrinkRect);
        // Makes a 20-pixel strip across the top draggable; the call at the end makes the rest of
        // the small window draggable as well.
        GUI.DragWindow(new Rect(0, 0, 10000, 20));
        GUI.contentColor = fpsColor;
        // The expand button is tinted with fpsColor, so warnings or errors are visible while
        // collapsed.
        if (GUILayout.Button("展开", GUILayout.Width(BTN_WIDTH), GUILayout.Height(BTN_HEIGHT)))
        {
            isExpand = true;
        }

        GUI.contentColor = Color.white;
        GUI.DragWindow(new Rect(0, 0, shrinkRect.width, shrinkRect.height));
    }

    private void ExpansionGUIWindow(int windowId)
    {
        // The expanded window is always resized to the full screen before CheckResize, so only its
        // position can change.
        expandRect.width = Screen.width;
        expandRect.height = Screen.height;
        expandRect = CheckResize(expandRect);
        GUI.DragWindow(new Rect(0, 0, 10000, 20));
        GUILayout.BeginHorizontal();
        GUI.contentColor = Color.white;
        DrawHostButton();
        DrawUploadLog();
        DrawHotfixButton();

        GUI.contentColor = fpsColor;
        // Collapsing resets only the error count and the colour; warning and info counts remain,
        // and the next warning or error recolours the button.
        if (GUILayout.Button("收起", GUILayout.Height(BTN_HEIGHT)))
        {
            isExpand = false;
            fpsColor = Color.white;
            logCounts[(int)LogLevel.Error] = 0;
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUI.contentColor = Color.white;
        DrawDebugType(DebugType.Console);
        DrawDebugType(DebugType.Network);
        DrawDebugType(DebugType.Memory);
        DrawDebugType(DebugType.System);
        DrawDebugType(DebugType.Environment);
        GUI.contentColor = Color.white;
        GUILayout.EndHorizontal();

        if (debugType == DebugType.Console)
        {
            GUILayout.BeginHorizontal();
            // Clears entries, counters and the selection, so currentLogIndex can never point past
            // the emptied list.
            if (GUILayout.Button("清除日志", GUILayout.Height(BTN_HEIGHT)))
            {
                logDatas.Clear();
                logCounts[(int)LogLevel.Info] = 0;
                logCounts[(int)LogLevel.Warning] = 0;
                logCounts[(int)LogLevel.Error] = 0;
                currentLogIndex = -1;
                fpsColor = Color.white;
            }
            for (int i = 0; i < LOG_LEVEL_CNT; i++)
            {
                GUI.contentColor = showTypes[i] ? Color.white : Color.gray;
                // Each level button shows its count and toggles that level's visibility; toggling
                // returns to page 1.
                if (GUILayout.Button(string.Format("{0} [{1}]", Enum.GetName(typeof(LogLevel), i), logCounts[i]), GUILayout.Height(BTN_HEIGHT)))
                {
                    showTypes[i] = !showTypes[i];
                    currentPage = 1;
                }
            }
            GUI.contentColor = Color.white;
            GUILayout.EndHorizontal();

            // Widens the vertical scrollbars of the global skin for touch use; this affects every
            // later GUILayout scroll view.
            GUI.skin.verticalScrollbar.fixedWidth = SCROLL_BAR_WIDTH;
            GUI.skin.verticalScrollbarThumb.fixedWidth = SCROLL_BAR_WIDTH;

            float maxHeight;
            // With an entry selected, the detail pane takes one third of the height below the
            // buttons and the list two thirds: a 1080-high screen leaves 900, split 300 and 600.
            if (currentLogIndex != -1)
            {
                maxHeight = 2*(expandRect.height - BTN_GROUP_HEIGHT)/3;
                LogData log = logDatas[currentLogIndex];
                GUI.contentColor = LOG_COLORS[log.logLevel];
                detailScroll = GUILayout.BeginScrollView(detailScroll, "Box", GUILayout.Height((expandRect.height - BTN_GROUP_HEIGHT) / 3));
                GUILayout.TextArea(log.message + "\r\n\r\n" + log.stackTrace, fontStyle);
                GUILayout.EndScrollView();
                GUI.contentColor = Color.white;
            }
            else
            {
                maxHeight = expandRect.height - BTN_GROUP_HEIGHT;
            }

            // The pager row takes BTN_HEIGHT from the list, so 600 becomes 555 when there is more
            // than one page.
            if (totalPage > 1)
            {
                maxHeight -= BTN_HEIGHT;
            }

            logScroll = GUILayout.BeginScrollView(logScroll, "Box", GUILayout.Height(maxHeight));
            int startIndex = (currentPage - 1) * LOG_PAGE_SIZE;
            // The end index is clamped to both startIndex and Count, so a short last page stops at
            // the final entry: page 3 of 1234 entries covers indexes 1000 to 1233.
            for (int i = startIndex, endIndex = Mathf.Clamp(currentPage * LOG_PAGE_SIZE, startIndex, logDatas.Count); i < endIndex; i++)
            {
                LogData log = logDatas[i];
                bool isShow = showTypes[log.logLevel];
                Color logColor = LOG_COLORS[log.logLevel];
                if (isShow)
                {
                    GUILayout.BeginHorizontal();
                    string text = string.Format("[{0} {1}] {2}", log.time, Enum.GetName(typeof(LogLevel), log.logLevel), log.message);
                    // Rows show at most 1000 characters of the formatted text; the full message
                    // and stack trace appear only in the detail pane.
                    if (text.Length > 1000)
                    {
                        text = text.Substring(0, 1000);
                    }
                    GUI.contentColor = logColor;

                    bool currentToggle = currentLogIndex == i;
                    // GUILayout.Toggle returns the state after any click, so a mismatch means this
                    // row was clicked; clicking the selected row clears the selection and clicking
                    // any other row selects it.
                    if (currentToggle != GUILayout.Toggle(currentToggle, text, fontStyle))
                    {
                        if (currentLogIndex == i)
                        {
                            currentLogIndex = -1;
                        }
                        else
                        {
                            currentLogIndex = i;
                        }
                    }
                    
                    GUILayout.FlexibleSpace();
                    GUI.contentColor = Color.white;
                    GUILayout.EndHorizontal();
                }
            }
            GUILayout.EndScrollView();

            if (totalPage > 1)
            {
                GUILayout.BeginHorizontal("Box");
                if (GUILayout.Button("首页", GUILayout.Height(BTN_HEIGHT)))
                {
                    currentPage = 1;
                }
                if (GUILayout.Button("上一页", GUILayout.Height(BTN_HEIGHT)))
                {
                    // Previous and next are clamped to the range 1..totalPage, so they do nothing
                    // on the first or last page.
                    currentPage = Mathf.Clamp(currentPage - 1, 1, totalPage);
                }
                // Used only as a page label; its click result is ignored.
                GUILayout.Button(string.Format("当前页: {0} / {1}", currentPage, totalPage), GUILayout.Height(BTN_HEIGHT));
                if (GUILayout.Button("下一页", GUILayout.Height(BTN_HEIGHT)))
                {
                    currentPage = Mathf.Clamp(currentPage + 1, 1, totalPage);
                }
                if (GUILayout.Button("尾页", GUILayout.Height(BTN_HEIGHT)))
                {
                    currentPage = totalPage;
                }
                GUILayout.EndHorizontal();
            }
        }
        else if (debugType == DebugType.Network)
        {
            GUILayout.BeginVertical("Box");
            GUILayout.BeginHorizontal();
            // Connection state comes from the once-a-second Lua poll in GetNetworkStatus, not from
            // a live check.
            GUILayout.Label("连接服务器：" + (isConnect ? "<color=#00FF00>已连接</color>" : "<color=#FF0000>未连接</color>"));
            GUILayout.Label("网络状态：" + Enum.GetName(typeof(NetworkReachability), Extension.DeviceInfo.GetInternetReachability()));
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label("Http Request");
            GUILayout.Label("Http Response");
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            DrawNetworkLog(0);
            DrawNetworkLog(1);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label("Socket Request");
            GUILayout.Label("Socket Response");
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            DrawNetworkLog(2);
            DrawNetworkLog(3);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
        }
        else if (debugType == DebugType.Memory)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Memory Information");
            GUILayout.EndHorizontal();

            GUILayout.BeginVertical("Box");
            GUILayout.Label("FPS：" + fps);
            // Profiler byte counts are divided by 1,000,000 using long integer division, so values
            // are whole decimal megabytes, rounded down.
            GUILayout.Label("总内存：" + UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong() / 1000000 + "MB");
            GUILayout.Label("已占用内存：" + UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / 1000000 + "MB");
            GUILayout.Label("空闲中内存：" + UnityEngine.Profiling.Profiler.GetTotalUnusedReservedMemoryLong() / 1000000 + "MB");
            GUILayout.Label("总Mono堆内存：" + UnityEngine.Profiling.Profiler.GetMonoHeapSizeLong() / 1000000 + "MB");
            GUILayout.Label("已占用Mono堆内存：" + UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong() / 1000000 + "MB");
            GUILayout.EndVertical();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("卸载未使用的资源", GUILayout.Height(BTN_HEIGHT)))
            {
                Resources.UnloadUnusedAssets();
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("使用GC垃圾回收", GUILayout.Height(BTN_HEIGHT)))
            {
                GC.Collect();
            }
            GUILayout.EndHorizontal();
        }
        else if (debugType == DebugType.System)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("System Information");
            GUILayout.EndHorizontal();

            systemScroll = GUILayout.BeginScrollView(systemScroll, "Box");
            GUILayout.TextField("设备标识：" + SystemInfo.deviceUniqueIdentifier);
            GUILayout.TextField("UDID：" + Extension.DeviceInfo.GetDeviceUdid());
            GUILayout.TextField("UUID：" + Extension.DeviceInfo.GetDeviceUuid());
            GUILayout.TextField("IMSI：" + Extension.DeviceInfo.GetImsi());
            GUILayout.Label("LanguageCode：" + Extension.DeviceInfo.GetLanguage());
            GUILayout.Label("LanguageName：" + Extension.DeviceInfo.GetLanguageCode());
            GUILayout.Label("分辨率：" + Screen.currentResolution.ToString());
            GUILayout.Label("DPI：" + Screen.dpi);
            GUILayout.Label("操作系统：" + SystemInfo.operatingSystem);
            GUILayout.Label("系统内存：" + SystemInfo.systemMemorySize + "MB");
            GUILayout.Label("处理器：" + SystemInfo.processorType);
            GUILayout.Label("处理器数量：" + SystemInfo.processorCount);
            GUILayout.Label("显卡：" + SystemInfo.graphicsDeviceName);
            GUILayout.Label("显卡类型：" + SystemInfo.graphicsDeviceType);
            GUILayout.Label("显存：" + SystemInfo.graphicsMemorySize + "MB");
            GUILayout.Label("显卡标识：" + SystemInfo.graphicsDeviceID);
            GUILayout.Label("显卡供应商：" + SystemInfo.graphicsDeviceVendor);
            GUILayout.Label("显卡供应商标识码：" + SystemInfo.graphicsDeviceVendorID);
            GUILayout.Label("设备模式：" + SystemInfo.deviceModel);
            GUILayout.Label("设备名称：" + SystemInfo.deviceName);
            GUILayout.Label("设备类型：" + SystemInfo.deviceType); 
            GUILayout.Label("屏幕旋转：" + Screen.orientation.ToString()); 
            GUILayout.EndScrollView();
        }
        else if (debugType == DebugType.Environment)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Environment Information");
            GUILayout.EndHorizontal();

            GUILayout.BeginVertical("Box");
            GUILayout.Label("项目名称：" + Application.productName);
            GUILayout.Label("产品ID：5");
            GUILayout.Label("项目ID：" + Application.identifier);
            GUILayout.Label("Unity版本：" + Application.unityVersion);
            GUILayout.Label("公司名称：" + Application.companyName);
            GUILayout.Label("产品名称：8 Pool King");
            GUILayout.Label("项目版本：" + Application.version);
            GUILayout.Label("资源版本：" + "224");
            GUILayout.Label("包名：" + "com.solmedex.balls");
            GUILayout.Label("包ID：" + "YOUR_PACKAGE_ID");
            GUILayout.Label("Version：" + title);
            GUILayout.EndVertical();

            GUILayout.BeginVertical();
            if (GUILayout.Button("游客登录", GUILayout.Height(BTN_HEIGHT)))
            {
                // Runs a Lua statement; DoString returns nothing when no Lua manager exists, so
                // the button then has no effect.
                DoString("LoginManager.OnGuestClick();");
            }
            if (GUILayout.Button("关闭DebugView", GUILayout.Height(BTN_HEIGHT)))
            {
                // Destroying the GameObject runs OnDestroy, which unhooks the log handler and
                // stops the file writer.
                Destroy(gameObject);
            }
            if (GUILayout.Button("退出程序", GUILayout.Height(BTN_HEIGHT)))
            {
                Application.Quit();
            }
            GUILayout.EndVertical();
        }

        // A 20-pixel strip at the bottom of the expanded window is also draggable.
        GUI.DragWindow(new Rect(0, Screen.height - 20, expandRect.width, 20));
    }

    private void DrawDebugType(DebugType targetType)
    {
        // The selected tab is drawn grey; the caller resets contentColor after the row.
        GUI.contentColor = targetType == debugType ? Color.gray : Color.white;
        if (GUILayout.Button(targetType.ToString(), GUILayout.Height(BTN_HEIGHT)))
        {
            debugType = targetType;
        }
    }

    private void DrawNetworkLog(int index)
    {
        // Each of the four panes takes half the window width and half of the height left under the
        // buttons, minus 40-pixel margins.
        networkScrolls[index] = GUILayout.BeginScrollView(networkScrolls[index], "Box", 
            GUILayout.Width((expandRect.width - 40) / 2), GUILayout.Height((expandRect.height - BTN_GROUP_HEIGHT - 40) / 2));
        if(networkLogs[index] != null)
        {
            GUILayout.TextArea(networkLogs[index].message, fontStyle);
        }
        GUILayout.EndScrollView();
    }

    #endregion

    #region Function Method

    private string GetTitle()
    {
        title = host == Host.Local ? "本地" : "线上";
        object version = DoString("if Version ~= nil then return Version.version end;");
        object versionId = DoString("if Version ~= nil then return Version.support end;");
        title += "_2.1.5." + (version ?? "224");
        title += "_" + (versionId ?? "32");
        return title;
    }

    /// <summary>
    /// Keeps the previous isConnect when Lua returns null, which happens when there is no Lua
    /// manager or no Network table.
    /// </summary>
    private bool GetNetworkStatus()
    {
        object status = DoString("if Network ~= nil then return Network.IsConnected() end;");
        if (status != null)
        {
            isConnect = (bool) status;
        }
        return isConnect;
    }

    /// <summary>
    /// Runs a Lua snippet and returns its result, or null when
    /// Extension.NumberFormatter.GetLuaManager returns no manager.
    /// </summary>
    private object DoString(string lua)
    {
        object result = null;
        LuaManager luaManager = Extension.NumberFormatter.GetLuaManager();
        if (luaManager != null)
        {
            result = luaManager.DoString<object>(lua);
        }
        return result;
    }

    private void InitHostView()
    {
        // Only the host name part of AppConfig.HttpUrl is kept and tested for the local marker;
        // Online later reuses this stored name.
        hostUrl = new Uri(AppConfig.HttpUrl).Host;
        if (hostUrl.Contains(".example"))
        {
            host = Host.Local;
        }
        else
        {
            host = Host.Online;
        }
    }

    private void DrawHostButton()
    {
        if (GUILayout.Button(host.ToString(), GUILayout.Height(BTN_HEIGHT)))
        {
            // Switching hosts is allowed only while a GameObject named LoginView or
            // HotfixPromptView exists; otherwise the click is ignored.
            if (GameObject.Find("LoginView") == null && GameObject.Find("HotfixPromptView") == null)
            {
                return;
            }
            string url = string.Empty;
            switch (host)
            {
                case Host.Local:
                    host = Host.Online;
                    url = hostUrl;
                    break;
                case Host.Online:
                    host = Host.Local;
                    url = GetLocalUrl();
                    break;
            }
            // Both endpoints are rebuilt from the chosen host and Lua's Http.UpdateHttp is called
            // so the scripts pick up the change; the title is then refreshed to show the new host.
            AppConfig.HttpUrl = string.Format("http://{0}/api.php", url);
            AppConfig.ReportUrl = string.Format("http://{0}/report.php", url);

            LuaManager luaManager = Extension.NumberFormatter.GetLuaManager();
            if (luaManager != null)
            {
                luaManager.CallFunction("Http.UpdateHttp");
            }

            GetTitle();
        }
    }

    private string GetLocalUrl()
    {
        return "api.example/india_ucenter/web";
    }

    private void DrawHotfixButton()
    {
        if (GUILayout.Button(isHotfix ? hotfixTip : "Hotfix", GUILayout.Height(BTN_HEIGHT)))
        {
            // isHotfix blocks a second download coroutine until the first one clears it, and the
            // button shows hotfixTip meanwhile.
            if (!isHotfix && AppConfig.DebugModel)
            {
                isHotfix = true;
                StartCoroutine(DownloadHotfix());
            }
        }
    }

    /// <summary>
    /// Downloads the server manifest, compares it with the local manifest, downloads new or changed
    /// files into the resource path, and rewrites the local manifest. Manifest lines have the form
    /// key|value, parsed by GetFileList.
    /// </summary>
    IEnumerator DownloadHotfix()
    {
        string serverText = string.Empty;
        string localText = string.Empty;

        string serverFile = HOTFIX_URL + string.Format("/data_v{0}.txt", "5");
        Extension.Logger.LogDebug("Server file " + serverFile);
        WWW www = new WWW(serverFile);
        // Yielding the WWW object suspends the coroutine until the request completes.
        yield return www;
        if (www.error != null)
        {
            Extension.Logger.LogError(www.error);
        }
        else if (www.isDone)
        {
            if (!string.IsNullOrEmpty(www.text))
            {
                serverText = www.text;
            }
            else
            {
                Extension.Logger.LogError("服务器清单文件缺失");
                isHotfix = false;
                yield return null;
            }
        }

        // The local manifest is named after AppConfig.Version inside the resource path; a missing
        // file is treated as an empty manifest.
        string localFile = string.Format("{0}{1}.txt", Extension.NumberFormatter.GetResourcePath(), AppConfig.Version);
        Extension.Logger.LogDebug("Local file " + localFile);
        if (File.Exists(localFile))
        {
            localText = File.ReadAllText(localFile);
        }

        Dictionary<string, string> serverFiles = GetFileList(serverText);
        Dictionary<string, string> localFiles = GetFileList(localText);

        List<string> downloadList = new List<string>();
        foreach (string path in serverFiles.Keys)
        {
            // The "version" entry decides between an incremental and a full update: equal values
            // skip it, and a higher server number, such as 224 against a local 223, queues every
            // server key and stops the comparison.
            if (path.Equals("version"))
            {
                if (localFiles.ContainsKey(path) && serverFiles[path].Equals(localFiles[path]))
                {
                    continue;
                }
                int localVersion = localFiles.ContainsKey(path) ? int.Parse(localFiles[path].Trim()) : 0;
                int serverVersion = int.Parse(serverFiles[path].Trim());
                if (serverVersion > localVersion)
                {
                    downloadList.Clear();
                    downloadList.AddRange(serverFiles.Keys);
                    break;
                }
            }
            else if (!localFiles.ContainsKey(path) || !serverFiles[path].Equals(localFiles[path]))
            {
                downloadList.Add(path);
            }
        }
        Extension.Logger.LogDebug("Download list count: " + downloadList.Count);

        if (downloadList.Count == 0)
        {
            hotfixTip = "无更新";
            // Shows "无更新" for three seconds and then clears isHotfix, which enables the button
            // again.
            yield return new WaitForSeconds(3);
            hotfixTip = string.Empty;
            isHotfix = false;
        }
        else
        {
            int total = downloadList.Count;
            int succeed = 0;
            for (int i = 0; i < total; i++)
            {
                string file = downloadList[i];
                bool isSuccess = false;
                // The "version" key is never downloaded; it is marked successful so its new value
                // is written to the local manifest.
                if (file.Equals("version"))
                {
                    isSuccess = true;
                }
                else
                {
                    string url = HOTFIX_URL + file;
                    Extension.Logger.LogDebug(string.Format("Download current {0}, total {1},\nUrl {2}", i + 1, total, url));
                    hotfixTip = string.Format("下载 {0}/{1}", i + 1, total);
                    www = new WWW(url);
                    yield return www;
                    if (www.error != null)
                    {
                        Extension.Logger.LogError(string.Format("下载文件失败, url {0},\n文件:{1},\nError:{2}", url, file, www.error));
                    }
                    else if (www.isDone)
                    {
                        if (www.bytes != null && www.bytes.Length > 0)
                        {
                            try
                            {
                                string resourcePath = Extension.NumberFormatter.GetResourcePath();
                                // The manifest path is appended directly to HOTFIX_URL for the
                                // download, while its first character is dropped when it is joined
                                // to the resource path for saving.
                                string saveFile = resourcePath + file.Substring(1);
                                // Refuses to write any target that resolves outside the resource
                                // folder; the exception is caught below and the file counts as
                                // failed.
                                if (!IsInsideFolder(resourcePath, saveFile))
                                {
                                    throw new IOException("Hotfix file outside resource folder: " + file);
                                }
                                string saveFolder = Path.GetDirectoryName(saveFile);
                                if (!Directory.Exists(saveFolder))
                                {
                                    Directory.CreateDirectory(saveFolder);
                                }
                                Extension.Logger.LogDebug("Save file " + saveFile + ", size " + www.bytes.Length);
                                File.WriteAllBytes(saveFile, www.bytes);
                                isSuccess = true;
                            }
                            catch (Exception e)
                            {
                                Extension.Logger.LogError(e.Message);
                            }
                        }
                    }
                }

                // Only successful entries take the server value, so a failed file keeps its old
                // value and is queued again on the next run.
                if (isSuccess)
                {
                    if (localFiles.ContainsKey(file))
                    {
                        localFiles[file] = serverFiles[file];
                    }
                    else
                    {
                        localFiles.Add(file, serverFiles[file]);
                    }
                    succeed++;
                }
            }

            StringBuilder sb = new StringBuilder();
            foreach (string path in localFiles.Keys)
            {
                sb.Append(path + "|" + localFiles[path] + "\n");
            }
            // The whole local manifest is rewritten in one go, including entries the server no
            // longer lists.
            File.WriteAllText(localFile, sb.ToString());

            hotfixTip = string.Format("完成{0}/{1}", succeed, total);
            Extension.Logger.LogDebug(string.Format("Download finish, succeed {0}, total {1} ", succeed, total));
            yield return new WaitForSeconds(1);
            hotfixTip = string.Empty;
            isHotfix = false;

            // The application quits only when every queued entry succeeded; after a partial
            // failure it keeps running.
            if (succeed == total)
            {
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// Resolves both paths to full form and requires the file path to start with the root plus a
    /// trailing separator, so a sibling folder such as "res2" does not count as inside "res". An
    /// empty baseFolder means the current directory.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string filePath)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(filePath);
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Parses manifest text into key/value pairs split on '|'; blank lines and lines with fewer
    /// than two fields are skipped, and trimming also drops the '\r' of CRLF lines. Null or empty
    /// text gives an empty dictionary.
    /// </summary>
    public static Dictionary<string, string> GetFileList(string text)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(text))
        {
            try
            {
                string[] lines = text.Split('\n');
                foreach (string line in lines)
                {
                    if (!string.IsNullOrEmpty(line.Trim()))
                    {
                        string[] items = line.Split('|');
                        if (items.Length >= 2)
                        {
                            // Dictionary.Add throws on a duplicate key; the catch then stops
                            // parsing and returns only the entries read before it.
                            dict.Add(items[0].Trim(), items[1].Trim());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Extension.Logger.LogError(e.Message);
            }
        }
        return dict;
    }

    #endregion

    #region Log Method

    /// <summary>
    /// Row and detail text colours, indexed by LogLevel: Info white, Warning yellow, Error red.
    /// </summary>
    private static Color[] LOG_COLORS = new Color[]{Color.white, Color.yellow, Color.red};

    /// <summary>
    /// Queues a line for the writer thread only after InitialStream has succeeded; messages
    /// containing the filtered token are shown on screen but kept out of the file.
    /// </summary>
    private void EnqueueMsg(string content, string level)
    {
        if (isStartWrite)
        {
            if (content.Contains("0x1001"))
            {
                return;
            }
            // The timestamp is taken here on the logging side, so queue delay does not change the
            // recorded time.
            string msg = string.Format("[{0} {1}] {2}", DateTime.Now.ToString(DATE_TIME_FORMAT), level, content);
            lock (locker)
            {
                msgQueue.Enqueue(msg);
            }
        }
    }

    /// <summary>
    /// The guard prevents a second writer thread; if InitialStream fails, isStartWrite stays false
    /// and the queued loop exits at once.
    /// </summary>
    private void StartWriteLog()
    {
        if (!isStartWrite)
        {
            InitialStream();
            ThreadPool.QueueUserWorkItem(AutoWriteStream);
        }
    }

    private void InitialStream()
    {
        try
        {
            // The file name is fixed from the date at start, so a session running past midnight
            // keeps appending to the first day's file.
            string date = DateTime.Now.ToString(DATE_FORMAT);
            logPath = Path.Combine(Application.persistentDataPath, "logs");
            logFile = logPath + "/log_" + date + ".txt";

            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            // Creates the file empty when it is missing, then reopens it for appending with a
            // UTF-8 writer that stays open until CloseStream.
            if (!File.Exists(logFile))
            {
                logStream = File.Create(logFile);
                logStream.Close();
                logStream = null;
            }

            if (File.Exists(logFile))
            {
                logStream = new FileStream(logFile, FileMode.Append);
                logWriter = new StreamWriter(logStream, Encoding.UTF8);
            }

            isStartWrite = true;
        }
        catch (Exception e)
        {
            isStartWrite = false;
            Debug.LogError("Initial log failed!" + e.Message + e.StackTrace);
        }       
    }

    /// <summary>
    /// Closes the writer before clearing the flag; in between, the loop still runs but finds
    /// logWriter null and writes nothing.
    /// </summary>
    private void StopWriteLog()
    {
        CloseStream();
        isStartWrite = false;
    }

    private void CloseStream()
    {
        try
        {
            lock (locker)
            {
                if (logWriter != null)
                {
                    logWriter.Close();
                }
                if (logStream != null)
                {
                    logStream.Close();
                }

                logWriter = null;
                logStream = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Close log failed." + e.Message + e.StackTrace);
        }
    }

    /// <summary>
    /// Thread-pool loop that removes one line at a time from msgQueue and writes and flushes it,
    /// sleeping 500 ms whenever the queue is empty. It ends when isStartWrite is cleared; lines
    /// still queued at that point are not written.
    /// </summary>
    private void AutoWriteStream(object state)
    {
        while (isStartWrite)
        {
            string msg = string.Empty;
            // The dequeue and the write take the lock separately, so LogHandler is never blocked
            // by file I/O.
            lock (locker)
            {
                if (msgQueue.Count > 0)
                {
                    msg = msgQueue.Dequeue();
                }
            }

            if (!string.IsNullOrEmpty(msg))
            {
                try
                {
                    lock (locker)
                    {
                        if (logWriter != null)
                        {
                            logWriter.WriteLine(msg);
                            logWriter.Flush();
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Write log into file failed." + e.Message + e.StackTrace);
                }
            }
            else
            {
                Thread.Sleep(500);
            }
        }
    }

    private void DrawUploadLog()
    {
        if (GUILayout.Button(isUploadLog ? uploadTip : "上传日志", GUILayout.Height(BTN_HEIGHT)))
        {
            // isUploadLog blocks a second upload until the coroutine clears it, and the button
            // shows uploadTip meanwhile.
            if (!isUploadLog && AppConfig.DebugModel)
            {
                isUploadLog = true;
                StartCoroutine(UploadLog());
            }
        }
    }

    /// <summary>
    /// Posts a copy of the current log file as a multipart form, then waits until the callback or
    /// an error path sets isFinish. The button shows the result for one more second before it is
    /// enabled again.
    /// </summary>
    private IEnumerator UploadLog()
    {
        string fileName = Path.GetFileName(logFile);
        string newFileName = "log_temp.txt";
        // The temporary copy sits in the same folder, so the upload reads a fixed snapshot instead
        // of the file the writer thread keeps appending to.
        string newFile = logFile.Replace(fileName, newFileName);

        bool isFinish = false;
        try
        {
            if (!string.IsNullOrEmpty(logFile) && File.Exists(logFile))
            {
                Extension.Logger.LogDebug(string.Format("Upload file:{0}\nUpload url: {1}",  logFile, uploadPath));
                // The callback sets isFinish in every state; on success the tip shows the server's
                // response text.
                BestHTTP.HttpRequest request = new BestHTTP.HttpRequest(new Uri(uploadPath), BestHTTP.HTTPMethods.Post, (req, resp) =>
                {
                    isFinish = true;
                    if (req.State == BestHTTP.HTTPRequestStates.Finished)
                    {
                        uploadTip = resp.DataAsText;
                        Extension.Logger.LogDebug("Upload finish " + resp.DataAsText);
                    }
                    else if (req.State == BestHTTP.HTTPRequestStates.Error)
                    {
                        uploadTip = "上传失败";
                        Extension.Logger.LogError("Upload failed\n" + req.Exception.Message + "\n" + req.Exception.StackTrace);
                    }
                    else
                    {
                        uploadTip = "上传失败";
                        Extension.Logger.LogError("Upload failed timeout");
                    }
                });

                // The request fails if the connection is not made within 3 seconds or the whole
                // request takes longer than 10 seconds.
                request.ConnectTimeout = TimeSpan.FromSeconds(3);//连接超时时间
                request.Timeout = TimeSpan.FromSeconds(10);//请求响应的超时时间。
                File.Copy(logFile, newFile, true);

                byte[] data = File.ReadAllBytes(newFile);
                if (data != null && data.Length > 0)
                {
                    object playerId = DoString("if GamePlayer ~= nil then return GamePlayer.playerId end;");

                    BestHTTP.Forms.HTTPMultiPartForm formData = new BestHTTP.Forms.HTTPMultiPartForm();
                    formData.AddField("package", "com.solmedex.balls");
                    // The uploaded name is the Lua player id, or the device model when Lua returns
                    // none, followed by the device UDID and "_log.txt".
                    formData.AddField("fileName", (playerId ?? Extension.DeviceInfo.GetDeviceModel()) + "_" + Extension.DeviceInfo.GetDeviceUdid() + "_log.txt");
                    formData.AddBinaryData("file", data);
                    request.SetForm(formData);
                    request.Send();
                }
                else
                {
                    isFinish = true;
                    uploadTip = "上传失败";
                }
            }
            else
            {
                isFinish = true;
                uploadTip = "日志文件不存在";
                Extension.Logger.LogError("Upload failed, file not exist");
            }
        }
        catch (Exception e)
        {
            isFinish = true;
            uploadTip = "上传失败";
            Extension.Logger.LogError("Upload error\n" + e.Message + "\n" + e.StackTrace);
        }

        // Polls every half second; each failure path before Send sets isFinish first, so this loop
        // ends without a callback.
        while (!isFinish)
        {
            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForSeconds(1);
        isUploadLog = false;
    }

    #endregion
}
