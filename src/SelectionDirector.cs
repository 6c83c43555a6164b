/*
 * Drives the stage selection screen. It shows the stage panel chosen by stageNum, keeps background
 * music playing, and routes button clicks by object name to a faded load of a stage or the Title
 * scene. The player name and log path it holds go to the director of whichever scene loads next,
 * through a sceneLoaded handler that Start registers and that removes itself after one load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SelectionDirector : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField] private GameObject stage1Panel;
    [SerializeField] private GameObject stage3Panel;

    [Header("Parameter")]
    public string userName;
    public string logPath;
    /// <summary>
    /// Only 1 and 3 have panels; any other value, such as 2, leaves both hidden.
    /// </summary>
    public int stageNum = 1;

    // Start is called before the first frame update
    private void Start()
    {
        // イベント登録
        SceneManager.sceneLoaded += SceneLoaded;
        // Both panels are hidden first so that at most one stays visible.
        stage1Panel.SetActive(false);
        stage3Panel.SetActive(false);
        if (stageNum == 1)
        {
            stage1Panel.SetActive(true);
        }

        if (stageNum == 3)
        {
            stage3Panel.SetActive(true);
        }

        // The track starts only when nothing is playing, so music carried over from an earlier
        // scene is not restarted.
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
            case "Challenge1Button":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                FadeManager.Instance.LoadScene("Challenge1", 1.0f);
                break;

            case "Challenge2Button":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                FadeManager.Instance.LoadScene("Challenge2", 1.0f);
                break;

            case "Challenge3Button":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                var challenge3SceneNames = new string[]
                {
                    "Challenge3L",
                    "Challenge3R"
                };
                // Integer Random.Range excludes its maximum, so this picks index 0 or 1, choosing
                // Challenge3L or Challenge3R with equal odds.
                FadeManager.Instance.LoadScene(challenge3SceneNames[UnityEngine.Random.Range(0,2)], 1.0f);
                break;

            case "SchoolButton":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                FadeManager.Instance.LoadScene("School", 1.0f);
                break;
            case "SeaButton":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                FadeManager.Instance.LoadScene("Sea", 1.0f);
                break;

            // Returning uses the cancel sound, unlike the stage buttons.
            case "ReturnToTitleButton":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/Cancel4");
                FadeManager.Instance.LoadScene("Title", 1.0f);
                break;
        }
    }

    /// <summary>
    /// Each target scene must hold an object named GameDirector (TitleDirector for Title) that
    /// carries the GameDirector type from its own namespace; the matching one receives the name and
    /// log path. Scenes with no matching name get nothing, and the handler still unsubscribes, so
    /// only the first load after Start is handled.
    /// </summary>
    private void SceneLoaded(Scene next, LoadSceneMode mode)
    {
        if (next.name == "Title")
        {
            // 遷移先シーンに残る情報をセット
            var titleDirecter = GameObject.Find("TitleDirector").GetComponent<TitleDirector>();
            titleDirecter.userName = userName;
            titleDirecter.logPath = logPath;
        }

        if (next.name == "Challenge1")
        {
            // 遷移先シーンに残る情報をセット
            var gameDirecter = GameObject.Find("GameDirector").GetComponent<Challenge1.GameDirector>();
            gameDirecter.userName = userName;
            gameDirecter.logPath = logPath;
        }

        if (next.name == "Challenge2")
        {
            // 遷移先シーンに残る情報をセット
            var gameDirecter = GameObject.Find("GameDirector").GetComponent<Challenge2.GameDirector>();
            gameDirecter.userName = userName;
            gameDirecter.logPath = logPath;
        }

        if (next.name == "Challenge3L")
        {
            // 遷移先シーンに残る情報をセット
            var gameDirecter = GameObject.Find("GameDirector").GetComponent<Challenge3L.GameDirector>();
            gameDirecter.userName = userName;
            gameDirecter.logPath = logPath;
        }
        if (next.name == "Challenge3R")
        {
            // 遷移先シーンに残る情報をセット
            var gameDirecter = GameObject.Find("GameDirector").GetComponent<Challenge3R.GameDirector>();
            gameDirecter.userName = userName;
            gameDirecter.logPath = logPath;
        }
        if (next.name == "School")
        {
            // 遷移先シーンに残る情報をセット
            var gameDirecter = GameObject.Find("GameDirector").GetComponent<School.GameDirector>();
            gameDirecter.userName = userName;
            gameDirecter.logPath = logPath;
        }
        if (next.name == "Sea")
        {
            // 遷移先シーンに残る情報をセット
            var gameDirecter = GameObject.Find("GameDirector").GetComponent<Sea.GameDirector>();
            gameDirecter.userName = userName;
            gameDirecter.logPath = logPath;
        }

        // イベント解除
        SceneManager.sceneLoaded -= SceneLoaded;
    }
}
