/*
 * Counts down 3, 2, 1 on screen with a tick sound for each, shows a start message in the last
 * second, then calls GameDirector.OnCountDownEnded once and deactivates itself.
 */
using TMPro;
using UnityEngine;
using AudioManager;

namespace Challenge2
{
    /// <summary>
    /// SignalManagerスクリプト
    /// </summary>
    public class SignalManager : MonoBehaviour
    {
        /// <summary>
        /// カウントダウン用の秒数
        /// </summary>
        private int count = 4;
        /// <summary>
        /// SignalManager起動から数えられる秒数
        /// </summary>
        private float countdown = 4.5f;

        /// <summary>
        /// 「スタート！」を表示したかどうか
        /// </summary>
        private bool startFlag;
        /// <summary>
        /// 最後に実行される処理
        /// </summary>
        private bool endFlag;

        /// <summary>
        /// GameDirectorスクリプトの取得用
        /// </summary>
        [Header("Assets")]
        [SerializeField] private GameDirector gameDirector;
        /// <summary>
        /// カウントダウンとスタートのテキスト
        /// </summary>
        [SerializeField] private TextMeshProUGUI signalText;

        /// <summary>
        /// カウントダウンの処理
        /// </summary>
        private void Update()
        {
            if (endFlag)
            {
                return;
            }

            if (countdown >= 0)
            {
                countdown -= Time.deltaTime;
                // The cast truncates, so countdown starting at 4.5 gives 3 after about 0.5 s, then
                // 2 and 1. count drops with each shown number and stops at 1, so 0 is never shown
                // as a number.
                int currentCount = (int)countdown;

                if (currentCount < count && count > 1)
                {
                    signalText.text = currentCount.ToString();
                    count--;
                    SEManager.Instance.Play(
                        "SE/CursorMovement1",
                        volume: 1.0f,
                        delay: 0.0f,
                        pitch: 1,
                        isLoop: false
                    );
                }

                // startFlag limits the start message to once, since truncation yields 0 for the
                // whole last second.
                if (currentCount == 0 && !startFlag)
                {
                    signalText.text = "スタート！";
                    SEManager.Instance.Play(
                        "SE/CursorMovement1+12",
                        volume: 1.0f,
                        delay: 0.0f,
                        pitch: 1,
                        isLoop: false
                    );
                    startFlag = true;
                }
            }
            // endFlag and SetActive(false) keep OnCountDownEnded from being called again.
            if (countdown < 0)
            {
                signalText.text = "";
                gameDirector.OnCountDownEnded();
                endFlag = true;
                gameObject.SetActive(false);
            }
        }
    }
}
