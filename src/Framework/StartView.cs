/*
 * Switches the start screen between the login, lobby and more-games backgrounds in response to
 * string-keyed messages. Child objects are looked up once in Start, so messages handled before
 * then find null fields.
 */
using Framework;
using Game;
using UnityEngine;

namespace Framework
{
    public class StartView : MessageBehaviour, IMessage
    {
        private GameObject _LoginBackground;
        private GameObject _LobbyBackground;
        private Transform _MoreGameBackground;

        void Start()
        {
            _LoginBackground = transform.Find("LoginBackground").gameObject;
            _LobbyBackground = transform.Find("LobbyBackground").gameObject;
            _MoreGameBackground = transform.Find("MoreGameBackground");
        }

        /// <summary>
        /// The selections keys are accepted but change nothing.
        /// </summary>
        public void OnMessage(IEventData<string> message)
        {
            switch (message.eventKey)
            {
                case "enter_lobby":
                    SwitchLoginAndLobby(true);
                    break;
                case "exit_lobby":
                    SwitchLoginAndLobby(false); 
                    break;
                case "enter_selections":
                    break;
                case "exit_selections":
                    break;
                case "show_more_game":
                    SwitchLobbyAndMoreGame(true);
                    break;
                case "hide_more_game":
                    SwitchLobbyAndMoreGame(false);
                    break;
            }
        }

        /// <summary>
        /// The parameter means "show the lobby": true activates the lobby background and hides the
        /// login one.
        /// </summary>
        void SwitchLoginAndLobby(bool isLogin)
        {
            _LoginBackground.SetActive(!isLogin);
            _LobbyBackground.SetActive(isLogin);
        }

        //切换大厅和更多游戏界面
        void SwitchLobbyAndMoreGame(bool isShow)
        {
            // Does nothing when there is no MoreGameBackground child. Instead of being
            // deactivated, the hidden view is moved to z 100000 and the shown one to the origin,
            // so both stay active.
            if (_MoreGameBackground != null)
            {
                if (isShow)
                {
                    _LobbyBackground.transform.localPosition = new Vector3(0, 0, 100000);
                    _MoreGameBackground.transform.localPosition = new Vector3(0, 0, 0);
                }
                else
                {
                    _LobbyBackground.transform.localPosition = new Vector3(0, 0, 0);
                    _MoreGameBackground.transform.localPosition = new Vector3(0, 0, 100000);
                }
            }
        }

    }
}
