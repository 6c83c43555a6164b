/*
 * Shows a countdown, then starts the game. Update lowers countdown from 4.5 s by scaled frame time
 * and shows each new whole number from 3 down to 1 with a tick sound, then a start message with a
 * second sound. Once countdown drops below zero, it clears the text, calls
 * GameDirector.OnCountDownEnded once and deactivates its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using AudioManager;

namespace Challenge1
{
    public class SignalManager : MonoBehaviour
    {
        [SerializeField] private GameDirector gameDirector;
        [SerializeField] private TextMeshProUGUI signalText;

        private int count = 4;
        private float countdown = 4.5f;
        private bool startFlag;
        private bool endFlag;
        
        private void Update()
        {
            if(endFlag) return;
            
            if (countdown >= 0)
            {
                countdown -= Time.deltaTime;
                // The cast truncates toward zero: 3.99 gives 3 and 0.7 gives 0.
                var tmpCountDown = (int)countdown;

                // count trails the shown digit, so each digit fires once: below 4.0 shows 3 and
                // count becomes 3, below 3.0 shows 2, and below 2.0 shows 1 with count reaching 1,
                // which stops further digits.
                if (tmpCountDown < count && count > 1)
                {
                    signalText.text = tmpCountDown.ToString();
                    count--;
                    
                    AudioManager.SEManager.Instance.Play(
                        path: "SE/CursorMovement1",
                        volume: 1.0f,
                        pitch: 0.0f,
                        wait: 1.0f,
                        loop: false,
                        endvaluecallback: null
                    );
                }
                // Reached once countdown is below 1.0; startFlag limits the message and sound to a
                // single trigger.
                if (tmpCountDown == 0 && !startFlag)
                {
                    signalText.text = "スタート！";
                    
                    AudioManager.SEManager.Instance.Play(
                        path: "SE/CursorMovement1+12",
                        volume: 1.0f,
                        pitch: 0.0f,
                        wait: 1.0f,
                        loop: false,
                        endvaluecallback: null
                    );
                    
                    startFlag = true;
                }
            }
            // Can run in the same frame as the subtraction above; endFlag then stops every later
            // Update.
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
