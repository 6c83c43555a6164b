/*
 * Runs a timed left/right quiz. After the countdown calls OnCountDownEnded, each round shows a
 * random side, times the player's button press, judges it and logs one CSV row per answer.
 * remainingNumOfQuestion, correctAnswerCount and missCount carry progress between rounds. lrSign
 * holds the current reference side for SetQuestion, VisibleQuestions and the answer check.
 * OnButtonClicked leads through delayed calls to ShowCorrectPanel or ShowIncorrectPanel. These
 * either schedule the next SetQuestion, hand over to WhenFinished when no questions remain, or
 * call GameOver when misses run out. userName and logPath reach the next scene's director through
 * a one-time sceneLoaded handler.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using AudioManager;

namespace Challenge2
{
    /// <summary>
    /// GameDirectorスクリプト
    /// </summary>
    public class GameDirector : MonoBehaviour
    {
        /// <summary>
        /// MAX_NUMBER_OF_QUESTION sets the starting value of remainingNumOfQuestion and the second
        /// column of every log row. LR_SIGNS and LR_SIGNS_FOR_LOGS are both indexed by lrSign, so
        /// index 0 means left and 1 means right in both the display and the log.
        /// </summary>
        [Header("Construction")]
        /// <summary>
        /// 出題数
        /// </summary>
        [SerializeField] private int MAX_NUMBER_OF_QUESTION = 5;
        /// <summary>
        /// 問題文
        /// </summary>
        private readonly string[] LR_SIGNS = { "左", "右" };
        /// <summary>
        /// 問題文のログ
        /// </summary>
        private readonly string[] LR_SIGNS_FOR_LOGS = { "Left", "Right" };

        [Header("Assets")]
        /// <summary>
        /// 問題表示部分
        /// </summary>
        [SerializeField] private GameObject mainPanel;
        /// <summary>
        /// 正解ポップアップ
        /// </summary>
        [SerializeField] private GameObject correctPanel;
        /// <summary>
        /// 不正解ポップアップ
        /// </summary>
        [SerializeField] private GameObject incorrectPanel;
        /// <summary>
        /// 終了ポップアップ
        /// </summary>
        [SerializeField] private GameObject finishedPanel;
        /// <summary>
        /// 結果表示部分
        /// </summary>
        [SerializeField] private GameObject resultPanel;
        /// <summary>
        /// ミス三回ゲームオーバーポップアップ
        /// </summary>
        [SerializeField] private GameObject gameoverPanel;
        /// <summary>
        /// 紙吹雪
        /// </summary>
        [SerializeField] private GameObject confettiParticles;
        /// <summary>
        /// ライフテキスト　「ミス」３回でゲームオーバー
        /// </summary>
        [SerializeField] private GameObject lives;
        /// <summary>
        /// 左のオブジェクトのボタン
        /// </summary>
        [SerializeField] private Button leftButton;
        /// <summary>
        /// 右のオブジェクトのボタン
        /// </summary>
        [SerializeField] private Button rightButton;
        /// <summary>
        /// 左のオブジェクトの宝石
        /// </summary>
        [SerializeField] private TextMeshProUGUI leftRuby;
        /// <summary>
        /// 右のオブジェクトの宝石
        /// </summary>
        [SerializeField] private TextMeshProUGUI rightRuby;
        /// <summary>
        /// 問題文テキスト
        /// </summary>
        [SerializeField] private TextMeshProUGUI questionText;
        /// <summary>
        /// 残りの出題回数テキスト
        /// </summary>
        [SerializeField] private TextMeshProUGUI remainingNumOfQuestionText;
        /// <summary>
        /// 「結果」テキスト
        /// </summary>
        [SerializeField] private TextMeshProUGUI resultText;
        /// <summary>
        /// 「５問中」テキスト
        /// </summary>
        [SerializeField] private TextMeshProUGUI outOf5QuestionText;
        /// <summary>
        /// 正解した回数
        /// </summary>
        [SerializeField] private TextMeshProUGUI numberOfCorrectText;
        /// <summary>
        /// 正解した人へのメッセージテキスト
        /// </summary>
        [SerializeField] private TextMeshProUGUI congratulationsText;
        /// <summary>
        /// 正解できなかった人への励ましのテキスト
        /// </summary>
        [SerializeField] private TextMeshProUGUI regrettableText;
        /// <summary>
        /// ItemControllerスクリプトの取得用
        /// </summary>
        [SerializeField] private ItemController itemController;
        /// <summary>
        /// タイトルに戻るとリトライするボタンのオブジェクト
        /// </summary>
        [SerializeField] private GameObject reButtons;

        /// <summary>
        /// ユーザ名
        /// </summary>
        [Header("Parameter")]
        public string userName;
        /// <summary>
        /// Logファイル保存先のパス
        /// </summary>
        public string logPath;

        /// <summary>
        /// 問題文の配列用の記号
        /// </summary>
        private int lrSign;
        /// <summary>
        /// 出題回数
        /// </summary>
        private int remainingNumOfQuestion;
        /// <summary>
        /// 正解した回数
        /// </summary>
        private int correctAnswerCount;
        /// <summary>
        /// ログファイル名
        /// </summary>
        private string logFileName;
        /// <summary>
        /// ストップウォッチ用の経過時間
        /// </summary>
        private float elapsedTime;
        /// <summary>
        /// ストップウォッチtrue/false
        /// </summary>
        private bool isTimer;
        /// <summary>
        /// ログ記録用
        /// </summary>
        private readonly List<string> logs = new List<string>();

        /// <summary>
        /// ミスしていい回数
        /// </summary>
        private int missCount = 3;

        /// <summary>
        /// 起動＆初期化
        /// </summary>
        private void Start()
        {
            // イベント登録
            SceneManager.sceneLoaded += SceneLoaded;

            // The popups, result texts, jewels and return/retry buttons start hidden, and the
            // texts and answer buttons start disabled; SetQuestion and WhenFinished switch them on
            // step by step later.
            correctPanel.SetActive(false);
            incorrectPanel.SetActive(false);
            resultPanel.SetActive(false);
            finishedPanel.SetActive(false);
            gameoverPanel.SetActive(false);
            confettiParticles.SetActive(false);
            leftRuby.gameObject.SetActive(false);
            rightRuby.gameObject.SetActive(false);
            reButtons.SetActive(false);
            leftButton.interactable = false;
            rightButton.interactable = false;
            resultText.enabled = false;
            outOf5QuestionText.enabled = false;
            numberOfCorrectText.enabled = false;
            congratulationsText.enabled = false;
            regrettableText.enabled = false;
            // remainingNumOfQuestion counts down from the configured maximum; with 5, the first
            // question is logged as number 1 and the last as number 5.
            remainingNumOfQuestion = MAX_NUMBER_OF_QUESTION;

            if (BGMManager.Instance.IsPlaying())
            {
                // BGMのフェードアウトを開始する
                BGMManager.Instance.FadeOut(0.5f);
            }

            // When no name was handed over by a previous scene, a fallback name is used and
            // logPath points to a Log folder one level above Application.dataPath, named from that
            // fallback plus "_Sample".
            if (string.IsNullOrEmpty(userName))
            {
                // デバッグ用のログファイルを作る
                userName = "名無しさん";
                string bodyName = userName + "_Sample";
                logPath = Application.dataPath + "/../Log/" + bodyName;
            }
            // Logs go into a Stage1 subfolder, created if absent; the file name carries the scene
            // start time to the second, so each play of the scene gets its own file.
            string folder = logPath + "/Stage1";
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            logFileName = string.Format("Challenge2_{0:yyyyMMdd_HHmmss}.csv", System.DateTime.Now);

            // 列名を記入
            string[] header = { "QuestionNumber", "MaxNumOfQuestion", "Refference", "ResponseTime", "Answer", "Correctness" };
            // The header row has six columns, matching the six entries that SetQuestion and
            // OnButtonClicked add together before SaveLogs writes a row.
            var csvManager = new CSVManager();
            var csvData = new List<string[]>();
            csvData.Add(header);
            csvManager.CSVWrite(csvData, folder + "/" + logFileName);
        }

        /// <summary>
        /// カウントダウンが終わったら次のメソッドに進む
        /// </summary>
        public void OnCountDownEnded()
        {
            // Entry point for the first question only; later questions are scheduled from
            // ShowCorrectPanel or ShowIncorrectPanel.
            SetQuestion();
        }

        /// <summary>
        /// 問題の設定をする
        /// </summary>
        private void SetQuestion()
        {
            // ボタンを押せる状態にする
            leftButton.interactable = true;
            rightButton.interactable = true;

            // 乱数で{0, 1}を作ってlrSignに渡す
            lrSign = Random.Range(0, 2);
            // lrSign is 0 or 1, since the integer Random.Range excludes its upper bound; it stays
            // fixed until the next SetQuestion and decides which jewel shows and which button is
            // correct.
            questionText.text = LR_SIGNS[lrSign];
            // remainingNumOfQuestion表示
            remainingNumOfQuestionText.text = remainingNumOfQuestion.ToString() + "問";

            // First three columns of the row: question number, maximum and reference side. The
            // number is computed before OnButtonClicked decrements the count: with a maximum of 5
            // and 5 remaining it is (5 - 5) + 1 = 1; with 1 remaining it is 5.
            logs.Add(((MAX_NUMBER_OF_QUESTION - remainingNumOfQuestion) + 1).ToString());
            logs.Add(MAX_NUMBER_OF_QUESTION.ToString());
            logs.Add(LR_SIGNS_FOR_LOGS[lrSign]);

            VisibleQuestions(true);

            // The stopwatch restarts only after the question is shown, so ResponseTime measures
            // from display to the press.
            elapsedTime = 0.0f; // Stopwatch initialize
            isTimer = true;
        }

        /// <summary>
        /// 問題文を表示非表示させる
        /// </summary>
        ///<param name="value">true/false</param>
        private void VisibleQuestions(bool value)
        {
            // Only the jewel on the reference side is toggled; lrSign is unchanged between
            // SetQuestion and the panel coroutines, so hiding later switches off the same jewel
            // that was shown.
            questionText.gameObject.SetActive(value);
            if (lrSign == 0)
            {
                leftRuby.gameObject.SetActive(value);
            }
            else
            {
                rightRuby.gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// 正解したときの処理
        /// </summary>
        private void OnCorrectProcess()
        {
            // Sixth column of the row, added synchronously so it is present when OnButtonClicked
            // calls SaveLogs.
            logs.Add("Correct");

            correctAnswerCount++;
            // correctAnswerCount rises at once, while the panel waits 0.8 s of scaled time; by
            // then OnButtonClicked has already decremented remainingNumOfQuestion, and
            // ShowCorrectPanel relies on that to decide whether another question follows.
            DOVirtual.DelayedCall(delay: 0.8f, () => { StartCoroutine("ShowCorrectPanel"); }, ignoreTimeScale: false);
        }

        /// <summary>
        /// 不正解だったときの処理
        /// </summary>
        private void OnIncorrectProcess()
        {
            logs.Add("Incorrect");

            // On a miss, after 0.8 s the incorrect coroutine starts and the first child of lives
            // is destroyed, removing one life marker per miss.
            DOVirtual.DelayedCall(delay: 0.8f, () => 
            {
                StartCoroutine("ShowIncorrectPanel");
                Destroy(lives.transform.GetChild(0).gameObject);
            }, ignoreTimeScale: false);
        }

        /// <summary>
        /// ストップウォッチのメソッド
        /// </summary>
        private void Update()
        {
            // elapsedTime grows by the frame's scaled delta only between SetQuestion and the next
            // answer press.
            if (isTimer)
            {
                elapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// 選択肢ボタンをクリックしたときの処理
        /// </summary>
        public void OnButtonClicked(Button button)
        {
            // スタートボタンのSE再生
            SEManager.Instance.Play(
                "SE/PressTheOKButton29",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );

            // ロジック
            leftButton.interactable = false;
            // Both buttons are disabled first, so a second press cannot log another answer for the
            // same question before SetQuestion re-enables them.
            rightButton.interactable = false;

            // Buttons are told apart by GameObject name; both answer buttons share one branch that
            // ends in SaveLogs and a return, while the title and retry buttons load scenes through
            // FadeManager.
            switch (button.name)
            {
                case "LeftButton":
                case "RightButton":
                    // Fourth column: response time in seconds, read before the stopwatch is
                    // stopped and reset.
                    logs.Add(elapsedTime.ToString()); // 解答までかかった時間をログに記録
                    isTimer = false; // ストップウォッチを止める
                    elapsedTime = 0.0f; // 経過時間を0にする

                    // Judging, the item effect and the decrement run only while questions remain.
                    if (remainingNumOfQuestion > 0)
                        {
                        if (lrSign == 0)
                        {
                            // The item effect follows the reference side (lrSign), not the button
                            // pressed.
                            itemController.PonpingStarShort();
                        }
                        else
                        {
                            itemController.PonpingDiaShort();
                        }
                        
                        // The fifth column is the pressed side, and OnCorrectProcess or
                        // OnIncorrectProcess then adds correctness. Example: reference Left
                        // (lrSign 0) with RightButton pressed logs Right, then Incorrect.
                        switch (button.name)
                        {
                            case "LeftButton":
                                logs.Add(LR_SIGNS_FOR_LOGS[0]); // 押されたボタンをログに記録
                                if (lrSign == 0)
                                {
                                    OnCorrectProcess();
                                }
                                else
                                {
                                    OnIncorrectProcess();
                                }
                                break;
                            case "RightButton":
                                logs.Add(LR_SIGNS_FOR_LOGS[1]);
                                if (lrSign == 1)
                                {
                                    OnCorrectProcess();
                                }
                                else
                                {
                                    OnIncorrectProcess();
                                }
                                break;
                            default:
                                break;
                        }
                        // This decrement runs before the delayed panel coroutine, so after the
                        // last answer the coroutine sees 0 and goes to CheckEnd instead of
                        // SetQuestion.
                        remainingNumOfQuestion -= 1;
                    }
                    // The row is written right after the answer; all six entries are already in
                    // logs because the correctness entry is added synchronously.
                    SaveLogs();
                    return;
                case "ReturnToTitleButton":
                    FadeManager.Instance.LoadScene("Title", 1.0f);
                    break;
                case "RetryButton":
                    // Retry reloads this scene, and SceneLoaded then copies userName and logPath
                    // into the new GameDirector.
                    FadeManager.Instance.LoadScene("Challenge2", 1.0f);
                    break;
            }
        }

        /// <summary>
        /// ログ保存
        /// </summary>
        private void SaveLogs()
        {
            // The row goes to the same file name Start used for the header, with an extra true
            // argument, and logs is cleared so the next question starts a fresh row.
            string folder = logPath + "/Stage1";
            CSVManager csvManager = new CSVManager();
            List<string[]> csvData = new List<string[]>();
            csvData.Add(logs.ToArray());
            csvManager.CSVWrite(csvData, folder + "/" + logFileName, true);
            logs.Clear(); // Log buffer clear
        }

        /// <summary>
        /// 残りの出題が０になったかチェックして０なら終了
        /// </summary>
        private void CheckEnd()
        {
            // Called after each panel; only at 0 does the finish sequence start, 0.5 s later.
            if (remainingNumOfQuestion == 0)
            {
                remainingNumOfQuestionText.text = "0問";
                DOVirtual.DelayedCall(delay: 0.5f, () => { StartCoroutine("WhenFinished"); }, ignoreTimeScale: false); // 0.5秒後
            }
        }

        /// <summary>
        /// 正解パネル表示処理
        /// </summary>
        private IEnumerator ShowCorrectPanel()
        {
            VisibleQuestions(false);

            // correctPanelのSE再生
            SEManager.Instance.Play(
                "SE/maou_se_system24",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );
            correctPanel.SetActive(true); // 正解パネル表示
            // Timing per round: 0.8 s before the panel, 0.6 s of panel, then 0.5 s before the next
            // question, so about 1.9 s from press to the next question.
            yield return new WaitForSeconds(0.6f); // 0.6秒待つ
            correctPanel.SetActive(false); // 正解パネル非表示

            // 出題回数が0になってなかったら再度処理を行う
            if (remainingNumOfQuestion != 0)
            {
                DOVirtual.DelayedCall(delay: 0.5f, () => { SetQuestion();}, ignoreTimeScale: false); // 0.5秒後
            }
            CheckEnd(); // 出題回数が0になっているか確認
        }

        /// <summary>
        /// 不正解パネル表示処理
        /// </summary>
        private IEnumerator ShowIncorrectPanel()
        {
            // ミスの減算処理
            missCount--;
            // missCount starts at 3, so the third miss schedules GameOver after 0.5 s and skips
            // the panel, the next question and CheckEnd, which ends the round loop.
            if (missCount == 0)
            {
                DOVirtual.DelayedCall(delay: 0.5f, () => { GameOver();}, ignoreTimeScale: false); // 0.5秒後
            }
            else
            {
                VisibleQuestions(false);

                // incorrectPanelのSE再生
                SEManager.Instance.Play(
                    "SE/maou_se_system08",
                    volume: 1.0f,
                    delay: 0.0f,
                    pitch: 1,
                    isLoop: false
                );
                incorrectPanel.SetActive(true); // 不正解パネル表示
                yield return new WaitForSeconds(0.6f); // 0.6秒待つ
                incorrectPanel.SetActive(false); // 不正解パネル非表示

                // 出題回数が0になってなかったら再度処理を行う
                if (remainingNumOfQuestion != 0)
                {
                    DOVirtual.DelayedCall(delay: 0.5f, () => { SetQuestion(); }, ignoreTimeScale: false); // 0.5秒後
                }
                CheckEnd(); // 出題回数が0になっているか確認
            }
        }

        /// <summary>
        /// 終了時の処理
        /// </summary>
        private IEnumerator WhenFinished()
        {
            if (missCount == 0)
            {
                yield return null;
            }

            // Finish sequence: the finished panel shows for 1.5 s. After a 0.5 s gap the result
            // panel replaces the main panel. Then, 1 s apart, the heading, the "out of" text and
            // the correct count each appear with a sound.
            finishedPanel.SetActive(true); // 終了パネル表示
            // finishedPanelのSE再生
            SEManager.Instance.Play(
                "SE/CopWhistle2",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );
            yield return new WaitForSeconds(1.5f); // 1.5秒待つ
            finishedPanel.SetActive(false); // 終了パネル非表示
            yield return new WaitForSeconds(0.5f); // 0.5秒待つ
            resultPanel.SetActive(true); // 結果パネル表示
            mainPanel.SetActive(false); // メインパネル非表示
            yield return new WaitForSeconds(1.0f); // 1.0秒待つ
            // 「結果」のテキスト表示
            resultText.enabled = true;
            // 「結果」のテキストのSE再生
            SEManager.Instance.Play(
                "SE/PressTheOKButton44",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );
            yield return new WaitForSeconds(1.0f); // 1.0秒待つ
            outOf5QuestionText.enabled = true; // 「５問中」テキスト表示
            // 「５問中」テキストのSE再生
            SEManager.Instance.Play(
                "SE/PressTheOKButton44",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );
            yield return new WaitForSeconds(1.0f); // 1.0秒待つ

            // 正答数処理
            numberOfCorrectText.text = correctAnswerCount.ToString() + "  問"; // 正解数テキスト処理
            numberOfCorrectText.enabled = true; // 正解数テキスト表示
            // 正解数テキストのSE再生
            SEManager.Instance.Play(
                "SE/PressTheOKButton44",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );

            // Outcome by correct count: exactly 5 brings the items, the congratulations text and
            // confetti; 3 or 4 shows the regrettable text; 0 to 2 shows neither. Each of the first
            // two waits 1 s first.
            if (correctAnswerCount == 5)
            {
                // 正解数が５ならアイテムを出す
                yield return new WaitForSeconds(1.0f); // 1.0秒待つ
                itemController.PopingItemsLong();
                
                congratulationsText.enabled = true; // お祝いテキスト表示
                confettiParticles.SetActive(true); // 紙吹雪処理
                // 紙吹雪のSE再生
                SEManager.Instance.Play(
                    "SE/CheersAndApplause",
                    volume: 1.0f,
                    delay: 0.0f,
                    pitch: 1,
                    isLoop: false
                );
            }
            else if (correctAnswerCount == 3 || correctAnswerCount == 4)
            {
                yield return new WaitForSeconds(1.0f); // 1.0秒待つ
                regrettableText.enabled = true; // 惜しいテキスト表示
            }
            // The title and retry buttons appear at the end of every outcome branch.
            reButtons.SetActive(true); // タイトルに戻るとりとらいボタン表示
        }

        /// <summary>
        /// ゲームオーバーのポップアップを表示する
        /// </summary>
        private void GameOver()
        {
            // Hides the incorrect and finished panels in case either is still shown, then shows
            // the game-over popup.
            incorrectPanel.SetActive(false);
            finishedPanel.SetActive(false);
            gameoverPanel.SetActive(true); // ゲームオーバーのポップアップ表示
            // ミス三回ゲームオーバーSE再生
            SEManager.Instance.Play(
                "SE/Cheen1",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );
        }

        /// <summary>
        /// シーンを切り替えるときに行う処理
        /// </summary>
        /// <param name="next">次のシーン</param>
        /// <param name="mode">ロードするシーンのモード</param>
        private void SceneLoaded(Scene next, LoadSceneMode mode)
        {
            // Copies the player name and log path into the director of the newly loaded scene so
            // they survive the scene change; the handler then unsubscribes whatever scene loaded,
            // so it runs once per subscription made in Start.
            if (next.name == "Title")
            {
                TitleDirector titleDirector = GameObject.Find("TitleDirector").GetComponent<TitleDirector>();
                titleDirector.userName = userName;
                titleDirector.logPath = logPath;
            }
            if (next.name == "Challenge2")
            {
                GameDirector gameDirector = GameObject.Find("GameDirector").GetComponent<GameDirector>();
                gameDirector.userName = userName;
                gameDirector.logPath = logPath;
            }
            // イベント削除
            SceneManager.sceneLoaded -= SceneLoaded;
        }
    }
}
