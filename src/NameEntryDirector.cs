/*
 * Runs the name entry screen, where buttons are routed by their object name to play sounds, toggle
 * the error and exit panels, or quit. A non-empty name is paired with a timestamped log folder
 * path. Both are handed to the Title scene's director through a one-shot sceneLoaded handler that
 * Start registers.
 */
using System;
using AppInfoManager;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NameEntryDirector : MonoBehaviour
{
    [Header("Assets")]
    [SerializeField] private TMP_InputField nameInputField;
    [SerializeField] private GameObject errorPanel;
    [SerializeField] private GameObject exitPanel;

    [SerializeField] private AppInfoManager.AppInfoManager appInfoManager;

    private string userName;
    private string logPath;

    /// <summary>
    /// Start passes this to appInfoManager.Init before setting it to true, so Init sees its prior
    /// value, which is false unless it was set in the Inspector.
    /// </summary>
    public bool isBooted;

    private void Start()
    {
        // イベント登録
        SceneManager.sceneLoaded += SceneLoaded;
        appInfoManager.Init(isBooted);
        errorPanel.SetActive(false);
        exitPanel.SetActive(false);
        isBooted = true;
    }

    // ボタンがクリックされたときの動作
    public void OnButtonClicked(Button button)
    {
        switch (button.name)
        {
            case "GoToTitleButton":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");

                // テキストボックスの名前を取得
                userName = nameInputField.text;
                // An empty box only opens the error panel; no path is built and no scene is
                // loaded.
                if (string.IsNullOrEmpty(userName))
                {
                    errorPanel.SetActive(true);
                }
                else
                {
                    // フォルダ名作成
                    var folderName = $"{userName}_{DateTime.Now:yyyyMMdd_HHmmss}";
                    // The folder sits one level above the data folder and is named like
                    // abc_yyyyMMdd_HHmmss; nothing here creates it.
                    logPath = Application.dataPath + "/../Log/" + folderName;
                    FadeManager.Instance.LoadScene("Title", 1.0f);
                }

                break;

            case "ExitButton":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                exitPanel.SetActive(true);
                break;

            // エラー画面の閉じるボタン
            case "ErrorPanelCloseButton":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/Cancel4");
                errorPanel.SetActive(false);
                break;

            case "ExitYesButton":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/PressTheOKButton29");
                Application.Quit();
                break;
            case "ExitNoButton":
                AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/Cancel4");
                exitPanel.SetActive(false);
                break;
        }
    }

    public void OnInputFieldValueChanged()
    {
        AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/CursorMovement2");
    }
        
    /// <summary>
    /// Copies the entered name and log path into the Title scene's TitleDirector, which must exist
    /// under that object name. The handler removes itself after the first scene load of any name.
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

        // イベント解除
        SceneManager.sceneLoaded -= SceneLoaded;
    }


}
