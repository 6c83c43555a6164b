/*
 * Counts down 3, 2, 1 and then shows a start message, using a float timer that only runs while
 * endFlag is false. Stage2's GameDirector clears endFlag when StartButton is pressed. When the
 * timer falls below zero, this clears the text, calls OnCountDownEnded once and disables its own
 * GameObject.
 */
using UnityEngine;
using TMPro;
using AudioManager;

namespace Stage2
{
    public class SignalManager : MonoBehaviour
    {
        [SerializeField]
        private GameDirector gameDirector;

        [SerializeField]
        private TextMeshProUGUI signalText;

        int count = 4;

        /// <summary>
        /// The timer starts 0.5 s above count, so from the moment endFlag is cleared: "3" at 0.5 s,
        /// "2" at 1.5 s, "1" at 2.5 s, the start message at 3.5 s, and the end at 4.5 s.
        /// </summary>
        float countdown = 4.5f;

        bool startFlag;

        public bool endFlag = true;

        void Update()
        {
            if(endFlag == true)
            {
                return;
            }

            if (countdown >= 0)
            {
                countdown -= Time.deltaTime;

                int intCountDown = (int)countdown;

                // count > 1 stops the numbers after 1, leaving the truncated value 0 to the start
                // message.
                if (intCountDown < count && count > 1)
                {
                    signalText.text = intCountDown.ToString();

                    count--;

                    SEManager.Instance.Play("SE/CursorMovement1");
                }

                if (intCountDown == 0 && startFlag == false)
                {
                    signalText.text = "スタート！";

                    SEManager.Instance.Play("SE/CursorMovement1+12");

                    startFlag = true;
                }
            }

            if (countdown < 0)
            {
                signalText.text = "";

                // 次の処理へ
                gameDirector.OnCountDownEnded();

                endFlag = true;

                // count and countdown are never reset and Update stops with the object, so the
                // countdown runs once per scene load.
                gameObject.SetActive(false);
            }
        }
    }
}
