using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Title hub. It opens stage selection or Stage2 and hands userName and logPath to the director of
/// the scene it loads.
/// </summary>
public class TitleDirector : MonoBehaviour
{
    [Header("Parameter")]
    public string userName;
    public string logPath;

    private int stageNum = 1;

    private void Start()
    {
        // イベント登録
        SceneManager.sceneLoaded += SceneLoaded;

        // BGM starts only when nothing is playing; Selection keeps it going.
        if (!AudioManager.SingletonMonoBehaviour<AudioManager.BGMManager>.Instance.IsPlaying())
        {
            AudioManager.SingletonMonoBehaviour<AudioManager.BGMManager>.Instance.Play("BGM/maou_bgm_acoustic50", 1.0f);
        }
    }

    // ボタンがクリックされたときの動作
    public void OnButtonClicked(Button button)
    {
        switch (button.name)
        {
            case "Stage1Button":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                stageNum = 1;
                FadeManager.Instance.LoadScene("Selection", 1.0f);
                break;

            case "Stage2Button":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                FadeManager.Instance.LoadScene("Stage2", 1.0f);
                break;

            case "Stage3Button":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                stageNum = 3;
                FadeManager.Instance.LoadScene("Selection", 1.0f);
                break;
        }
    }

    /// <summary>
    /// Runs for the next scene load only and then unsubscribes.
    /// </summary>
    private void SceneLoaded(Scene next, LoadSceneMode mode)
    {
        if (next.name == "Selection")
        {
            // 遷移先シーンに残る情報をセット
            var selectionDirector = GameObject.Find("SelectionDirector").GetComponent<SelectionDirector>();
            selectionDirector.userName = userName;
            selectionDirector.logPath = logPath;
            selectionDirector.stageNum = stageNum;
        }

        if (next.name == "Stage2")
        {
            // 遷移先シーンに残る情報をセット
            var gameDirector = GameObject.Find("GameDirector").GetComponent<Stage2.GameDirector>();
            gameDirector.userName = userName;
            gameDirector.logPath = logPath;
        }

        // イベント解除
        SceneManager.sceneLoaded -= SceneLoaded;
    }
}
