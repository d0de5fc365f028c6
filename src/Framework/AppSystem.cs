/*
 * Holds the single app instance, which owns the root GameObject, adds every manager to it as a
 * component in a fixed order, and relays string-keyed broadcasts to registered IMessage listeners.
 * Instance stays null until Start has run.
 */
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;

namespace Framework
{
	/// <summary>
	/// App system.
	/// </summary>
	public class AppSystem
	{
		private static AppSystem app_;

		private GameObject appGo_;
		private List<ManagerBase> managerList_;
		private Messager<string> messager_;
		private List<IMessage> imessageList_;

		public static AppSystem Instance
		{
			get
			{
				return app_;
			}
		}

		public static void Start(GameObject gameObject)
		{
			// Repeated calls are ignored once the instance exists. app_ is assigned and init runs
			// before createManager, so managers can broadcast from their Awake.
			if (app_ == null)
			{
				app_ = new AppSystem(gameObject);
				app_.init();
				app_.createManager();
			}
		}

		private AppSystem(GameObject gameObject)
		{
			appGo_ = gameObject;
			managerList_ = new List<ManagerBase>();
			imessageList_ = new List<IMessage>();
		}

		/// <summary>
		/// AddComponent runs each manager's Awake at once, so order matters: AppManager is added
		/// after LuaManager and ResManager, which it uses during startup.
		/// </summary>
		private void createManager()
		{
			this.AddManager<LuaManager>();
			this.AddManager<NetManager>();
			this.AddManager<ResManager>();
			this.AddManager<PoolManager>();
			this.AddManager<SoundManager>();
			this.AddManager<ViewManager>();
			this.AddManager<GameManager>();
			this.AddManager<AppManager>();
			this.AddManager<LoadManager>();
			this.AddManager<Game.Billiards.BallManager>();
		}

		private void init()
		{
			messager_ = new Messager<string>();
			messager_.AddListener(onMessage);
		}

		private void onMessage(IEventData<string> data)
		{
			// Count is read once, so a listener added during dispatch isn't reached in that round;
			// null entries are skipped.
			var len = imessageList_.Count;
			for (int i = 0; i < len; i++)
			{
				var message = imessageList_[i];
				if (message != null)
				{
					message.OnMessage(data);
				}
			}
		}

		public void AddManager<T>() where T : ManagerBase, new()
		{
			T manager = appGo_.AddComponent<T>();
			managerList_.Add(manager);
		}

		/// <summary>
		/// Returns the first registered manager assignable to T, or null.
		/// </summary>
		public T GetManager<T>() where T : ManagerBase
		{
			int len = managerList_.Count;
			for (int i = 0; i < len; i++)
			{
				var obj = managerList_[i] as T;
				if (obj != null)
				{
					return obj;
				}
			}
			return null;
		}

		public Messager<string> Messenger
		{
			get
			{
				return messager_;
			}
		}

		/// <summary>
		/// 添加广播消息回调的监听器
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void AddMessageListener(IMessage listener)
		{
			imessageList_.Add(listener);
		}
		/// <summary>
		/// 移除广播消息回调的监听器
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void removeListener(IMessage listener)
		{
			if (imessageList_.Contains(listener))
			{
				imessageList_.Remove(listener);
			}
		}
	}
}
