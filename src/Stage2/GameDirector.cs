/*
 * Runs a left/right quiz of MAX_NUMBER_OF_QUESTION questions (5 by default) with up to three
 * misses, logging each answer as a CSV row under logPath/Stage2. The StartButton shows the main
 * panel and releases SignalManager's countdown, whose end calls OnCountDownEnded and so
 * SetQuestion. There the reference avatar raises a random hand and the timer starts. A Left or
 * Right click logs time and choice, then after a 1.5 s turn judges, saves the row and starts the
 * correct or incorrect coroutine, which call CheckNext to ask again or run the WhenFinished result
 * sequence. The third miss skips CheckNext and ends in GameOver instead.
 */
using AudioManager;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Stage2
{
    /// <summary>
    /// メインのディレクター
    /// </summary>
    public class GameDirector : MonoBehaviour
    {
        [Header("Assets")]

        [SerializeField]
        private GameObject questionPanel;
        [SerializeField]
        private GameObject mainPanel;
        [SerializeField]
        private GameObject correctPanel;
        [SerializeField]
        private GameObject incorrectPanel;
        [SerializeField]
        private GameObject finishedPanel;
        [SerializeField]
        private GameObject resultPanel;
        [SerializeField]
        private GameObject gameoverPanel;
        [SerializeField]
        private GameObject confettiParticles;
        /// <summary>
        /// One child is destroyed per wrong answer, always the first, so this needs at least as
        /// many children as misses can occur: three, with missCount starting at 3.
        /// </summary>
        [SerializeField]
        private GameObject lives;

        [SerializeField]
        private Button leftButton;
        [SerializeField]
        private Button rightButton;

        [SerializeField]
        private TextMeshProUGUI remainingNumOfQuestionText;     // 残りの問題の文字

        [SerializeField]
        private TextMeshProUGUI resultText;                     // 結果パネル内の文字
        [SerializeField]
        private TextMeshProUGUI outOf5QuestionText;             // 結果パネル内の文字
        [SerializeField]
        private TextMeshProUGUI numberOfCorrectText;            // 結果パネル内の文字
        [SerializeField]
        private TextMeshProUGUI congratulationsText;            // 結果パネル内の文字
        [SerializeField]
        private TextMeshProUGUI regrettableText;                // 結果パネル内の文字


        [SerializeField]
        private GameObject refAvatar;	    // 応対者のアバター
        /// <summary>
        /// It raises and lowers the hand on the side the clicked button names, while refAvatar's
        /// controller shows the side chosen by lrSign.
        /// </summary>
        [SerializeField]
        private AvatarController ownAvatarController;

        /// <summary>
        /// StartButton clears its endFlag, which starts the countdown that leads to the first
        /// question.
        /// </summary>
        [SerializeField]
        private SignalManager signalManager;

        /// <summary>
        /// These are shown only at the end of WhenFinished; GameOver never turns them on.
        /// </summary>
        [SerializeField]
        private GameObject reButtons;

        /// <summary>
        /// The question count is serialized, so the inspector value replaces the default of 5;
        /// WhenFinished still tests for exactly 5 correct answers when choosing the congratulation
        /// text.
        /// </summary>
        [Header("Construction")]

        [SerializeField]
        private int MAX_NUMBER_OF_QUESTION = 5;     // 問題数

        /// <summary>
        /// Indexed by lrSign (0 Left, 1 Right) for the reference column, and by a fixed index for
        /// the answer column.
        /// </summary>
        private readonly string[] LR_SIGNS_FOR_LOGS = new string[] { "Left", "Right" };

        // CSVログファイルに保存するログを格納するリスト
        readonly List<string> logs = new List<string>();

        // ミスの残り回数
        private int missCount = 3;

        // 相手アバターのコントローラー
        private AvatarController refAvatarController;        

        // =0なら左、=1なら右
        private int lrSign;

        // 残りの問題数
        private int remainingNumOfQuestion;

        [Header("Parameter")]
        public string userName;
        /// <summary>
        /// These are public so the previous scene's SceneLoaded can fill them before Start checks
        /// userName.
        /// </summary>
        public string logPath;                      // CSVファイルのパス

        // ログファイル名
        private string logFileName;

        // 答えの中で正解だったものの数
        private int correctAnswerCount;

        // ボタンを押すまでの時間
        private float elapsedTime;

        // タイマーのフラグ
        private bool isTimer;

        /// <summary>
        /// ゲーム開始時のセットアップ処理
        /// </summary>
        void Start()
        {
            // The handler removes itself in SceneLoaded, so it fires only for the next scene load.
            SceneManager.sceneLoaded += SceneLoaded;

            mainPanel.SetActive(false);
            correctPanel.SetActive(false);
            incorrectPanel.SetActive(false);
            resultPanel.SetActive(false);
            finishedPanel.SetActive(false);
            gameoverPanel.SetActive(false);
            confettiParticles.SetActive(false);
            reButtons.SetActive(false);

            // The choice buttons stay disabled through the countdown; only SetQuestion enables
            // them.
            leftButton.interactable = false;
            rightButton.interactable = false;

            resultText.enabled = false;
            outOf5QuestionText.enabled = false;
            numberOfCorrectText.enabled = false;
            congratulationsText.enabled = false;
            regrettableText.enabled = false;

            remainingNumOfQuestion = MAX_NUMBER_OF_QUESTION;

            
            refAvatarController = refAvatar.GetComponent<AvatarController> ();

            if (BGMManager.Instance.IsPlaying())
            {
                // BGMをフェードアウト
                BGMManager.Instance.FadeOut();
            }

            // With no name passed in, logs go under Log/名無しさん_Sample, one level above
            // Application.dataPath.
            if (string.IsNullOrEmpty(userName))
            {
                userName = "名無しさん";

                string folderName = userName + "_Sample";

                logPath = Application.dataPath + "/../Log/" + folderName;
            }

            // ログ保存用フォルダ名の格納とフォルダが存在しなかった時の作成
            var dirPath = logPath + "/Stage2";
            // Missing parent folders are created too, so the header write below has a place to
            // land.
            if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);


            // ログファイル名の定義：「Stage2_日付_時間.csv」
            logFileName = string.Format("Stage2_{0:yyyyMMdd_HHmmss}.csv", DateTime.Now);


            // CSVファイルの1行目の各列に保存するパラメータを定義
            string[] firstLogs = new string[] { "QuestionNumber", "MaxNumOfQuestion", "Refference", "ResponseTime", "Answer", "Correctness" };


            // The header has six columns, matching the three values SetQuestion adds and the three
            // added on click and judgement.
            CSVManager csvManager = new CSVManager();

            // 2次元配列をList化
            var firstLogList = new List<string[]> ();
            firstLogList.Add(firstLogs);

            // csvファイルを新規作成し貯める
            csvManager.CSVWrite(firstLogList, dirPath + "/" + logFileName, false);
        }

        /// <summary>
        /// カウントダウン終了時
        /// </summary>
        public void OnCountDownEnded () 
        {
            // SignalManager calls this once when its countdown drops below zero, which asks the
            // first question.
            SetQuestion ();
        }


        /// <summary>
        /// 問題を表示する作業
        /// </summary>
        private void SetQuestion () 
        {
            // 正解の方向をランダムに変更
            lrSign = UnityEngine.Random.Range(0, 2);


            // UIの文字の変更
            remainingNumOfQuestionText.text = remainingNumOfQuestion.ToString() + "問";


            // ログファイルにの作成
            logs.Add ((MAX_NUMBER_OF_QUESTION - remainingNumOfQuestion + 1).ToString());
            // The question number counts up as remaining falls: with 5 questions and 5 remaining
            // it is 5−5+1 = 1, and with 1 remaining it is 5.
            logs.Add(MAX_NUMBER_OF_QUESTION.ToString());
            logs.Add (LR_SIGNS_FOR_LOGS[lrSign]);


            // 相手アバターの操作
            if (lrSign == 0) {
                // The reference hand stays up until the judging callback lowers the hand on the
                // lrSign side.
                refAvatarController.RaiseHand_L ();
            } else {
                refAvatarController.RaiseHand_R ();
            }

            // 選択肢ボタンを押せる様に
            leftButton.interactable  = true;
            rightButton.interactable = true;

            // 経過時間の初期化
            elapsedTime = 0.0f;

            // タイマーオン
            isTimer = true;
        }

        /// <summary>
        /// 正解の時の処理
        /// </summary>
        private void OnCorrectProcess () {
            
            // ログに残す
            logs.Add ("Correct");

            // 正解の数を数える
            correctAnswerCount++;

            // 他の処理
            StartCoroutine ("ShowCorrectPanel");

        }

        /// <summary>
        /// 不正解の時の処理
        /// </summary>
        private void OnIncorrectProcess () {
            
            // ログに残す
            logs.Add ("Incorrect");
            
            // 他の処理
            StartCoroutine ("ShowIncorrectPanel");
            // StartCoroutine runs ShowIncorrectPanel up to its first yield right away, so
            // missCount is already lowered here; Destroy acts at the end of the frame, removing
            // one life per call.
            Destroy (lives.transform.GetChild (0).gameObject);
        }

        /// <summary>
        /// 毎フレーム呼ばれる処理
        /// </summary>
        void Update()
        {
            // タイマーがオンなら経過時間を加算する
            if (isTimer)
            {
                // Time is counted from SetQuestion until a Left or Right click, scaled by
                // Time.timeScale.
                elapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// 左右のボタンが押されたときの処理
        /// </summary>
        public void OnButtonClicked (Button button)
        {
            SEManager.Instance.Play("SE/PressTheOKButton29");


            // Every click disables both choice buttons, which blocks a second answer until the
            // next SetQuestion enables them again.
            leftButton.interactable  = false;
            rightButton.interactable = false;

            switch (button.name) {
                case "LeftButton":
                case "RightButton":

                    // 時間の格納
                    logs.Add(elapsedTime.ToString());

                    // タイマーオフ
                    isTimer = false;

                    // 経過時間の初期化
                    elapsedTime = 0.0f;
                    
                    // The guard stops any answer from being taken once remaining has reached 0.
                    if (remainingNumOfQuestion > 0)
                    {
                        switch (button.name) {
                            case "LeftButton":
                                logs.Add (LR_SIGNS_FOR_LOGS [0]);
                                ownAvatarController.RaiseHand_L();

                                // refAvatar turns 180° about its local Y over 1 s; the callback
                                // 1.5 s later judges after the turn and adds −180° in 0.1 s,
                                // bringing the net turn back to zero.
                                refAvatar.transform.DORotate(new Vector3(0, 180, 0), 1f, RotateMode.LocalAxisAdd).SetEase(Ease.InOutCubic);

                                DOVirtual.DelayedCall(1.5f, () => {

                                    // 正誤判定
                                    if (lrSign == 0) {
                                        refAvatarController.DownHand_L();
                                        // The answer is correct only when the chosen side equals
                                        // lrSign (0 here); either way, the reference hand lowered
                                        // is the one on the lrSign side.
                                        OnCorrectProcess ();
                                    } else {
                                        refAvatarController.DownHand_R();
                                        OnIncorrectProcess ();
                                    }

                                    // ログを保存
                                    SaveLogs();

                                    // SaveLogs ran after the correctness entry was added, so the
                                    // saved row has all six values.
                                    ownAvatarController.DownHand_L();
                                    refAvatar.transform.DORotate(new Vector3(0, -180, 0), 0.1f, RotateMode.LocalAxisAdd).SetEase(Ease.InOutCubic);
                                });

                                break;
                            case "RightButton":
                                logs.Add (LR_SIGNS_FOR_LOGS [1]);
                                ownAvatarController.RaiseHand_R();

                                refAvatar.transform.DORotate(new Vector3(0, -180, 0), 1f, RotateMode.LocalAxisAdd).SetEase(Ease.InOutCubic);

                                DOVirtual.DelayedCall(1.5f, () => {

                                    // 正誤判定
                                    if (lrSign == 1) {
                                        refAvatarController.DownHand_R();
                                        OnCorrectProcess ();
                                    } else {
                                        refAvatarController.DownHand_L();
                                        OnIncorrectProcess ();
                                    }

                                    // ログを保存
                                    SaveLogs();

                                    ownAvatarController.DownHand_R();
                                    refAvatar.transform.DORotate(new Vector3(0, 180, 0), 0.1f, RotateMode.LocalAxisAdd).SetEase(Ease.InOutCubic);
                                });
                                break;

                            default:
                                break;
                        }

                        // The count drops when the click is handled, 1.5 s before judging, so
                        // CheckNext later sees the count with this answer already taken off.
                        remainingNumOfQuestion--;
                    }
                    break;
                // Clearing endFlag lets SignalManager's Update begin the countdown.
                case "StartButton":     // スタートボタンを押された際
                    mainPanel.SetActive(true);
                    questionPanel.SetActive(false);
                    signalManager.endFlag = false;
                    break;
                case "ReturnToTitleButton":

                    FadeManager.Instance.LoadScene ("Title", 1.0f);
                    break;

                case "RetryButton":

                    // Reloading Stage2 goes through SceneLoaded, so the new director keeps this
                    // userName and logPath.
                    FadeManager.Instance.LoadScene("Stage2", 1.0f);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// ログを保存する処理
        /// </summary>
        private void SaveLogs () {

            // csvファイルへ保存するパスを作る
            string dirPath = logPath + "/Stage2";

            // csvファイルへ追記
            CSVManager csvManager = new CSVManager();
            // The buffer goes out as one row in append mode and is then emptied for the next
            // question.
            var csvList = new List<string[]>();
            csvList.Add (logs.ToArray());
            csvManager.CSVWrite (csvList, dirPath + "/" + logFileName, true);

            // Listの初期化
            logs.Clear ();
        }

        /// <summary>
        /// 次の問題があるかチェックする作業
        /// </summary>
        private void CheckNext () {
                        
            // A count of 0 means the last answer has been judged; both branches wait 0.5 s before
            // the result sequence or the next question.
            if (remainingNumOfQuestion == 0) {

                // 残りの問題の文字の変更
                remainingNumOfQuestionText.text = "0問"; 

                DOVirtual.DelayedCall(.5f, () => {
                    
                // Displayのアニメーションを再生
                StartCoroutine ("WhenFinished");

                }, false);
                
            } else {

                DOVirtual.DelayedCall(.5f, () => {
                    
                    // 次の問題の出題
                    SetQuestion ();
                }, false);
            }
        }

        /// <summary>
        /// 正解パネルを表示する処理
        /// </summary>
        private IEnumerator ShowCorrectPanel () {

            SEManager.Instance.Play("SE/maou_se_system24");

            correctPanel.SetActive (true);
            // The panel shows for 1.5 s, so the next question comes 1.5 + 0.5 = 2 s after judging;
            // the incorrect path with misses left uses the same timing.
            yield return new WaitForSeconds (1.5f);
            correctPanel.SetActive (false);
            
            CheckNext ();
        }

        /// <summary>
        /// 不正解パネルを表示する処理
        /// </summary>
        private IEnumerator ShowIncorrectPanel () {

            // ミスの残り回数を減らす
            missCount--;

            // The third wrong answer ends the run here: no incorrect panel and no CheckNext, so no
            // more questions or result sequence follow, and GameOver runs 0.5 s later.
            if (missCount == 0) {    // 失敗状態

                DOVirtual.DelayedCall(0.5f, () =>
                {
                    // ゲームオーバー処理
                GameOver ();
                }, false);
                
            } else {    // 失敗状態ではない

                SEManager.Instance.Play("SE/maou_se_system08");

                incorrectPanel.SetActive (true);
                yield return new WaitForSeconds (1.5f);
                incorrectPanel.SetActive (false);
            
                CheckNext ();
                
            }
        }

        /// <summary>
        /// 全部終わったら結果を表示する処理
        /// </summary>
        private IEnumerator WhenFinished () {

            // ミスの残り回数が0の際は1フレーム待つ
            if (missCount == 0) {
                yield return null;
            }

            // 出題終了のパネルを表示
            finishedPanel.SetActive (true);

            // From here on: the finished panel shows for 1.5 s, then 0.5 s blank, then the result
            // panel, then each text line appears 1 s after the previous one.
            SEManager.Instance.Play("SE/CopWhistle2");

            yield return new WaitForSeconds (1.5f);
            finishedPanel.SetActive (false);
            yield return new WaitForSeconds (0.5f);

            // 結果パネルを表示
            resultPanel.SetActive (true);
            mainPanel.SetActive (false);

            yield return new WaitForSeconds (1f);

            // 結果パネルに文字を表示
            resultText.enabled = true;

            SEManager.Instance.Play("SE/PressTheOKButton44");

            yield return new WaitForSeconds (1f);

            // /5は表示する
            outOf5QuestionText.enabled = true;

            SEManager.Instance.Play("SE/PressTheOKButton44");

            yield return new WaitForSeconds (1f);

            numberOfCorrectText.text = correctAnswerCount.ToString() + "  問";
            // 正解の数を表示する
            numberOfCorrectText.enabled = true;

            SEManager.Instance.Play("SE/PressTheOKButton44");

            // すべての問題に正解した場合
            if (correctAnswerCount == 5)
            {
                // Exactly 5 correct gets the congratulation text and confetti, 3 or 4 get the
                // regrettable text, and 0 to 2 show neither before the buttons appear.
                yield return new WaitForSeconds(1f);
                congratulationsText.enabled = true;
                confettiParticles.SetActive(true);

                SEManager.Instance.Play("SE/CheersAndApplause");
            }
            // 正解が3問か4問の場合
            else if(correctAnswerCount == 3 || correctAnswerCount == 4)
            {
                yield return new WaitForSeconds(1f);
                regrettableText.enabled = true;
            }

            reButtons.SetActive(true);
        }

        /// <summary>
        /// ゲーム失敗時の処理
        /// </summary>
        private void GameOver () {
            incorrectPanel.SetActive (false);
            
            finishedPanel.SetActive (false);
            gameoverPanel.SetActive (true);

            SEManager.Instance.Play("SE/Cheen1");
        }

        /// <summary>
        /// シーンが切り替わる際のイベント
        /// </summary>
        /// <param name="next"> 次のシーン </param>
        /// <param name="mode"> ロードモード </param>
        void SceneLoaded (Scene next, LoadSceneMode mode)
        {
            // 次のシーンがタイトルならログパスを渡す
            if (next.name == "Title")
            {
                // Unity raises sceneLoaded after the new scene's objects are enabled but before
                // their Start, so these values arrive in time; Find needs an active object with
                // exactly this name.
                var director = GameObject.Find("TitleDirector").GetComponent<TitleDirector>();
                director.userName = userName;
                director.logPath = logPath;
            }

            // 次のシーンがステージ２ならログパスを渡す
            if (next.name == "Stage2")
            {
                var director = GameObject.Find("GameDirector").GetComponent<GameDirector>();
                director.userName = userName;
                director.logPath = logPath;
            }

            // Removing the handler here keeps this director from reacting to any later scene load.
            SceneManager.sceneLoaded -= SceneLoaded;
        }
    }
}
