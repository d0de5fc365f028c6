/*
 * Hides a loading panel at start, then shows it with text, progress and an optional description
 * whenever an update message arrives, and destroys it when the update completes.
 */
using UnityEngine;
using Framework;

namespace Framework
{
    public class LoadingView : MessageBehaviour, IMessage
    {
        private UILabel loadingText;
        private UIProgressBar progressBar;
        private UILabel desText;//更新描述

        void Start()
        {
            loadingText = transform.Find("LoadingText").GetComponent<UILabel>();
            progressBar = transform.Find("ProgressBar").GetComponent<UIProgressBar>();
            desText = transform.Find("LbDownloadIntro").GetComponent<UILabel>();
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Both progress messages carry the same payload: eventData1 is the label text, eventData2
        /// the progress bar value and eventData3 the description; the panel is made visible on each
        /// one.
        /// </summary>
        public void OnMessage(IEventData<string> message)
        {
            switch (message.eventKey)
            {
                case "update_message"://显示加载信息
                case "update_failed"://更新失败
                    {
                        //string info, float progressValue, string desText
                        EventData<string, string, float, string, string> eventEx = message.GetMessage<EventData<string, string, float, string, string>>();
                        loadingText.text = eventEx.eventData1;
                        progressBar.value = eventEx.eventData2;
                        // An empty description leaves the previous text and visibility unchanged,
                        // so once shown the description is never hidden here.
                        if (!string.IsNullOrEmpty(eventEx.eventData3))
                        {
                            desText.text = eventEx.eventData3;
                            desText.gameObject.SetActive(true);
                        }
                        this.gameObject.SetActive(true);
                    }
                    break;
                case "update_complete"://更新完成
                    {
                        Destroy(this.gameObject);
                    }
                    break;
            }
        }
    }
}
