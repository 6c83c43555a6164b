/*
 * Pauses play behind a pause panel, then either resumes or returns to the Title scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopInterruption : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField] private GameObject interruptionPanel;

    // Start is called before the first frame update
    private void Start()
    {
        interruptionPanel.SetActive(false);
    }

    // ボタンがクリックされたときの動作
    public void OnButtonClicked(Button button)
    {
        switch (button.name)
        {
            case "InterruptionButton":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                interruptionPanel.SetActive(true);
                // A zero time scale freezes time-based updates while the panel is open; Restart
                // and Return both set it back to 1.
                Time.timeScale = 0f;
                break;

            case "ReturnToTitleButton":
                // Time scale is global and lasts across scene loads, so it is restored before
                // leaving, or the next scene would start frozen.
                Time.timeScale = 1f;
                // Music is faded out over half a second only when some is playing.
                if (AudioManager.SingletonMonoBehaviour<AudioManager.BGMManager>.Instance.IsPlaying())
                {
                    AudioManager.SingletonMonoBehaviour<AudioManager.BGMManager>.Instance.FadeOut(0.5f);
                }
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                interruptionPanel.SetActive(false);
                FadeManager.Instance.LoadScene("Title", 1.0f);
                break;

            case "RestartButton":
                Time.timeScale = 1f;
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/Cancel4");
                interruptionPanel.SetActive(false);
                break;
        }
    }
}
