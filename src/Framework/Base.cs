/*
 * ServiceBehaviour gives scripts shortcut access to the app messager and to each manager. Each
 * manager is looked up through AppSystem on first use and cached in a static field shared by all
 * subclasses. ManagerBase marks the components AppSystem registers. MessageBehaviour adds any
 * subclass that implements IMessage to the broadcast listeners on Awake and removes it on
 * OnDestroy.
 */
using UnityEngine;
using LuaInterface;

namespace Framework
{
	/// <summary>
	/// Game base script.
	/// </summary>
	public abstract class ServiceBehaviour : MonoBehaviour
	{
        /// <summary>
        /// Static caches shared by every ServiceBehaviour; each stays null until its getter runs
        /// and finds a manager.
        /// </summary>
        private static ResManager res;
        private static ViewManager view;
        private static GameManager game;
        private static NetManager networker;

        private static SoundManager sound;
        private static PoolManager pool;

        private static LuaManager lua;
        private static LoadManager load;
        private static Game.Billiards.BallManager Ball;


        protected Messager<string> Messager
		{
			get
			{
				return AppSystem.Instance.Messenger;
			}
		}

		/// <summary>
		/// Unlike the cached static getters, this searches the manager list on every call.
		/// </summary>
		protected T GetManager<T>() where T : ManagerBase
		{
			return AppSystem.Instance.GetManager<T>();
		}

        protected static ResManager ResMgr
        {
            get
            {
                // A lookup that returns null is not cached, so it is retried on the next access;
                // Unity's overloaded == also treats a destroyed manager as null and triggers a new
                // lookup.
                if (res == null)
                {
                    res = AppSystem.Instance.GetManager<ResManager>();
                }
                return res;
            }
        }
        /// <summary>
		/// View manager.
		/// </summary>
		protected static ViewManager ViewMgr
        {
            get
            {
                if (view == null)
                {
                    view = AppSystem.Instance.GetManager<ViewManager>();
                }
                return view;
            }
        }
        /// <summary>
        /// Game manager.
        /// </summary>
        protected static GameManager GameMgr
        {
            get
            {
                if (game == null)
                {
                    game = AppSystem.Instance.GetManager<GameManager>();
                }
                return game;
            }
        }
        /// <summary>
		/// Net manager.
		/// </summary>
		protected static NetManager NetMgr
        {
            get
            {
                if (networker == null)
                {
                    networker = AppSystem.Instance.GetManager<NetManager>();
                }
                return networker;
            }
        }
        /// <summary>
		/// Sound manager.
		/// </summary>
		protected static SoundManager SoundMgr
        {
            get
            {
                if (sound == null)
                {
                    sound = AppSystem.Instance.GetManager<SoundManager>();
                }
                return sound;
            }
        }

        /// <summary>
        /// Pool manager.
        /// </summary>
        protected static PoolManager PoolMgr
        {
            get
            {
                if (pool == null)
                {
                    pool = AppSystem.Instance.GetManager<PoolManager>();
                }
                return pool;
            }
        }
        /// <summary>
		/// Lua manager.
		/// </summary>
		protected static LuaManager Lua
        {
            get
            {
                if (lua == null)
                {
                    lua = AppSystem.Instance.GetManager<LuaManager>();
                }
                return lua;
            }
        }
        /// <summary>
        /// Load manager.
        /// </summary>
        protected static LoadManager Load
        {
            get
            {
                if (load == null)
                {
                    load = AppSystem.Instance.GetManager<LoadManager>();
                }
                return load;
            }
        }

        /// <summary>
        /// Ball manager.
        /// </summary>
        protected static Game.Billiards.BallManager BallManager
        {
            get
            {
                if (Ball == null)
                {
                    Ball = AppSystem.Instance.GetManager<Game.Billiards.BallManager>();
                }
                return Ball;
            }
        }
    }

    public abstract class ManagerBase : ServiceBehaviour
	{
	}


	public abstract class MessageBehaviour : ServiceBehaviour
	{
		/// <summary>
		/// Subclasses that override Awake must call this base method, or they won't receive
		/// broadcasts.
		/// </summary>
		protected virtual void Awake()
		{
			IMessage imsg = this as IMessage;
			if (imsg != null)
			{
				AppSystem.Instance.AddMessageListener(imsg);
			}
		}

		/// <summary>
		/// Subclasses that override OnDestroy must call this, or the destroyed object stays in
		/// AppSystem's listener list.
		/// </summary>
		protected virtual void OnDestroy()
		{
			IMessage imsg = this as IMessage;
			if (imsg != null)
			{
				AppSystem.Instance.removeListener(imsg);
			}
		}

		/// <summary>
		/// The delay is in seconds, and the whole GameObject is destroyed, not just this component.
		/// </summary>
		public virtual void Close(float delay = 0)
		{
			Destroy(this.gameObject,delay);
		}
	}
}
