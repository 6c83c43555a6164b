/*
 * Runs a single left/right path question with an animated avatar. Start hides the UI and writes
 * the CSV header, and OnWaitQuestionEnded starts the SetQuestion coroutine. PointerDown judges the
 * first arrow click, logs one row and plays the matching jump or fall sequence. The reference
 * answer is fixed as Left, so LeftArrow is correct and any other clicked object counts as Right.
 * isTimer doubles as the gate that accepts a single answer. OnFallEnded and OnJumpEnded show the
 * final panels, and OnButtonClicked moves to the title or a random Challenge3 scene, with
 * SceneLoaded passing userName and logPath on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using AudioManager;

namespace Challenge3L
{
    /// <summary>
    /// GameDirectorスクリプト
    /// </summary>
    public class GameDirector : MonoBehaviour
    {
        [Header("Assets")]
        /// <summary>
        /// if文を読み上げるテキスト
        /// </summary>
        [SerializeField] private GameObject startText;
        /// <summary>
        /// 左右にある突き当りと回避する経路を聞くテキスト
        /// </summary>
        [SerializeField] private GameObject questionText;
        /// <summary>
        /// 正解ポップアップ
        /// </summary>
        [SerializeField] private GameObject correctPanel;
        /// <summary>
        /// 不正解ポップアップ
        /// </summary>
        [SerializeField] private GameObject failtPanel;
        /// <summary>
        /// クリアポップアップ
        /// </summary>
        [SerializeField] private GameObject clearPanel;
        /// <summary>
        /// 左の矢印オブジェクト
        /// </summary>
        [SerializeField] private GameObject leftArrow;
        /// <summary>
        /// 右の矢印オブジェクト
        /// </summary>
        [SerializeField] private GameObject rightArrow;
        /// <summary>
        /// アバターオブジェクト
        /// </summary>
        [SerializeField] private GameObject avatar;
        /// <summary>
        /// 宝箱のプレファブ
        /// </summary>
        [SerializeField] private GameObject treasureChestPrefab;

        [Header("Parameter")]
        /// <summary>
        /// ユーザ名
        /// </summary>
        public string userName;
        /// <summary>
        /// Logファイル保存先のパス
        /// </summary>
        public string logPath;

        /// <summary>
        /// アバターオブジェクトの位置座標取得用
        /// </summary>
        private Transform startTransform;

        /// <summary>
        /// アバターのアニメーター
        /// </summary>
        private Animator avatraAnimator;
        /// <summary>
        /// 宝箱のアニメーター
        /// </summary>
        private Animator treasureChestAnimator;
        /// <summary>
        /// ログファイルの名称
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
        /// 起動＆初期化
        /// </summary>
        void Start()
        {
            // イベント登録
            SceneManager.sceneLoaded += SceneLoaded;

            // The question text, arrows and popups start hidden; SetQuestion and the answer
            // sequence reveal them later.
            startText.SetActive(false);
            questionText.SetActive(false);
            correctPanel.SetActive(false);
            failtPanel.SetActive(false);
            clearPanel.SetActive(false);
            leftArrow.SetActive(false);
            rightArrow.SetActive(false);

            // startTransform is the avatar's own Transform reference, not a snapshot, so rotation
            // targets built later read the avatar's rotation at that moment.
            avatraAnimator = avatar.GetComponent<Animator>();
            treasureChestAnimator = treasureChestPrefab.GetComponent<Animator>();
            startTransform = avatar.transform;

            if (BGMManager.Instance.IsPlaying())
            {
                // BGMのフェードアウトを開始する
                BGMManager.Instance.FadeOut(0.5f);
            }

            // 足音のSE再生
            SEManager.Instance.Play(
                "SE/WalkingOnAsphalt2",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );

            // Same fallback as in the quiz scene: with no handed-over name, logs go to a "_Sample"
            // folder under a Log directory one level above Application.dataPath.
            if (string.IsNullOrEmpty(userName))
            {
                // デバッグ用のログファイルを作る
                userName = "名無しさん";
                string bodyName = userName + "_Sample";
                logPath = Application.dataPath + "/../Log/" + bodyName;
            }
            // The Stage1 subfolder is created when missing; the timestamped file name gives each
            // play its own CSV.
            string folder = logPath + "/Stage1";
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            logFileName = string.Format("Challenge3L_{0:yyyyMMdd_HHmmss}.csv", System.DateTime.Now);

            // 列名を記入
            string[] header = { "QuestionNumber", "MaxNumOfQuestion", "Refference", "ResponseTime", "Answer", "Correctness" };
            // Six header columns, filled by the three entries SetQuestion adds and the three
            // PointerDown adds.
            var csvManager = new CSVManager();
            var csvData = new List<string[]>();
            csvData.Add(header);
            csvManager.CSVWrite(csvData, folder + "/" + logFileName);
        }

        /// <summary>
        /// 初期表示のif文読み上げ終了時
        /// </summary>
        public void OnWaitQuestionEnded()
        {
            // Called from outside this class once the opening is over; it swaps the footstep sound
            // for a confirmation sound and starts the question coroutine by name.
            startText.SetActive(true);

            // 足音のSEを止める
            SEManager.Instance.Stop("SE/WalkingOnAsphalt2");

            // OKボタンのSE再生
            SEManager.Instance.Play(
                "SE/PressTheOKButton44",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );

            StartCoroutine("SetQuestion");
        }

        /// <summary>
        /// 問題を出す
        /// </summary>
        private IEnumerator SetQuestion()
        {
            // 1秒待つ
            yield return new WaitForSeconds(1.0f);
            // The start text shows for 1 s, then 0.5 s later the question and both arrows appear.
            startText.SetActive(false);

            // 0.5秒待つ
            yield return new WaitForSeconds(0.5f);
            questionText.SetActive(true);
            leftArrow.SetActive(true);
            rightArrow.SetActive(true);

            // 問題表示のSE再生
            SEManager.Instance.Play(
                "SE/PressTheOKButton44",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );
            
            // The single question is logged as number 1 of 1 with Left as reference; the stopwatch
            // starts only once the arrows are visible.
            logs.Add("1");
            logs.Add("1");
            logs.Add("Left");
            elapsedTime = 0.0f; // Stopwatch initialize
            isTimer = true;
        }

        /// <summary>
        /// ストップウォッチのメソッド
        /// </summary>
        private void Update()
        {
            // Scaled time accumulates only while an answer is awaited.
            if (isTimer)
            {
                elapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// 矢印にポインタが乗ったら黄色に変わる
        /// </summary>
        /// <param name="gameObject">ポインタが乗ったオブジェクト</param>
        public void PointerEntered(GameObject gameObject)
        {
            // Highlights by GameObject name; other names leave the colours unchanged.
            switch (gameObject.name)
            {
                case "LeftArrow":
                    leftArrow.GetComponent<Renderer>().material.color = Color.yellow;
                    break;
                case "RightArrow":
                    rightArrow.GetComponent<Renderer>().material.color = Color.yellow;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 矢印からポインタが離れたら白色に変わる
        /// </summary>
        public void PointerExit()
        {
            // Resets both arrows to white, including one already coloured red by a click.
            leftArrow.GetComponent<Renderer>().material.color = Color.white;
            rightArrow.GetComponent<Renderer>().material.color = Color.white;
        }

        /// <summary>
        /// 左右の矢印をクリックしたときの処理
        /// </summary>
        /// <param name="gameObject">クリックした矢印</param>
        public void PointerDown(GameObject gameObject)
        {
            // タイマーが動いている（問題の表示から最初のクリックまで）ときだけ解答を受け付ける
            if (!isTimer) return;

            // 解答までの時間取得
            logs.Add(elapsedTime.ToString());

            // Stopping the timer here freezes the response time that was just logged and ends the
            // answering.
            isTimer = false; // ストップウォッチを止める
            elapsedTime = 0.0f; // 経過時間を0にする

            // スタートボタンのSE再生
            SEManager.Instance.Play(
                "SE/PressTheOKButton29",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );

            // 問題文非表示
            questionText.SetActive(false);
            // The arrows disappear 0.5 s after the click, when the avatar sequence below also
            // starts.
            DOVirtual.DelayedCall(delay: 0.5f, () =>
            {
                leftArrow.SetActive(false);
                rightArrow.SetActive(false);
            }); // 0.5秒後

            // Only LeftArrow counts as correct. The clicked arrow turns red, and the answer and
            // correctness entries complete the row before SaveLogs.
            if (gameObject.name == "LeftArrow")
            {
                logs.Add("Left"); // 解答をログに記録
                logs.Add("Correct"); // 正誤をログに記録
                leftArrow.GetComponent<Renderer>().material.color = Color.red;
                // Times inside are relative to this call, which starts 0.5 s after the click.
                // Footsteps stop at 2.3 s, the 2.5 s turn of -90° around Y ends as the chest opens
                // at 2.5 s, and the correct popup shows at 4.0 s and hides at 5.0 s, i.e. 4.5 s
                // and 5.5 s after the click.
                DOVirtual.DelayedCall(delay: 0.5f, () =>
                {
                    // 跳躍のアニメーション
                    avatraAnimator.SetTrigger("toJump");
                    // 足音のSE再生
                    SEManager.Instance.Play(
                        "SE/WalkingOnAsphalt2",
                        volume: 1.0f,
                        delay: 0.0f,
                        pitch: 1,
                        isLoop: false
                    );
                    // 2.3秒後足音のSE停止
                    DOVirtual.DelayedCall(delay: 2.3f,
                        () => SEManager.Instance.Stop("SE/WalkingOnAsphalt2")
                    );

                    // ジャンプと同時にY軸でー90度回転する
                    avatar.transform.DORotate(
                        new Vector3(
                            startTransform.eulerAngles.x,
                            startTransform.eulerAngles.y - 90.0f,
                            startTransform.eulerAngles.z
                        ),
                        2.5f
                    ).SetEase(Ease.InOutCubic);

                    // 2.5秒跳躍したら宝箱を開く
                    DOVirtual.DelayedCall(delay: 2.5f,
                        () => treasureChestAnimator.SetTrigger("open"),
                        ignoreTimeScale: false
                    );

                    // 宝箱を空けてから1.5秒経過したら正解のポップアップ表示
                    DOVirtual.DelayedCall(delay: 4.0f, () =>
                    {
                        correctPanel.SetActive(true);
                        // 正解のSE再生
                        SEManager.Instance.Play(
                            "SE/maou_se_system24",
                            volume: 1.0f,
                            delay: 0.0f,
                            pitch: 1,
                            isLoop: false
                        );
                    }, ignoreTimeScale: false);

                    // ポップアップ表示してから1秒後ポップアップ非表示
                    DOVirtual.DelayedCall(delay: 5.0f,
                        () => correctPanel.SetActive(false),
                        ignoreTimeScale: false
                    );

                }, ignoreTimeScale: false);
            }
            else
            {
                // Any clicked object other than LeftArrow is logged as Right and Incorrect.
                logs.Add("Right"); // 解答をログに記録
                logs.Add("Incorrect"); // 正誤をログに記録
                rightArrow.GetComponent<Renderer>().material.color = Color.red;
                // The fall plays the same footsteps and a 2.5 s turn of +90° around Y, but opens
                // no popup here; the failure panel comes from OnFallEnded.
                DOVirtual.DelayedCall(delay: 0.5f, () =>
                {
                    // 下落のアニメーション
                    avatraAnimator.SetTrigger("toFall");
                    // 足音のSE再生
                    SEManager.Instance.Play(
                        "SE/WalkingOnAsphalt2",
                        volume: 1.0f,
                        delay: 0.0f,
                        pitch: 1,
                        isLoop: false
                    );
                    // 2.3秒後足音のSE停止
                    DOVirtual.DelayedCall(delay: 2.3f,
                        () => SEManager.Instance.Stop("SE/WalkingOnAsphalt2")
                    );

                    // 下落と同時にY軸で+90度回転する
                    avatar.transform.DORotate(
                        new Vector3(
                            startTransform.eulerAngles.x,
                            startTransform.eulerAngles.y + 90.0f,
                            startTransform.eulerAngles.z
                        ),
                        2.5f
                    ).SetEase(Ease.InOutCubic); // アバターを右に回転

                }, ignoreTimeScale: false);
            }
            // Runs right after the click, before any delayed call fires, and writes the six-entry
            // row.
            SaveLogs();
        }

        /// <summary>
        /// ログ保存
        /// </summary>
        private void SaveLogs()
        {
            // The row goes to the same file name Start used for the header, with an extra true
            // argument, and logs is cleared afterwards.
            string folder = logPath + "/Stage1";
            CSVManager csvManager = new CSVManager();
            List<string[]> csvData = new List<string[]>();
            csvData.Add(logs.ToArray());
            csvManager.CSVWrite(csvData, folder + "/" + logFileName, true);
            logs.Clear(); // Log buffer clear
        }

        /// <summary>
        /// 下落終了時
        /// </summary>
        public void OnFallEnded()
        {
            // Shows the failure panel with its sound when called from outside this class after the
            // fall.
            failtPanel.SetActive(true); // 失敗パネル表示
            // 失敗のSE再生
            SEManager.Instance.Play(
                "SE/Cheen1",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );
        }

        /// <summary>
        /// 跳躍終了時
        /// </summary>
        public void OnJumpEnded()
        {
            // Shows the clear panel with applause when called from outside this class after the
            // jump.
            clearPanel.SetActive(true); // クリアパネル表示
            // 成功のSE再生
            SEManager.Instance.Play(
                "SE/CheersAndApplause",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );
        }

        /// <summary>
        /// ボタンをクリックしたら処理を行う
        /// </summary>
        /// <param name="button">クリックされたボタン</param>
        public void OnButtonClicked(Button button)
        {
            // OKボタンのSE再生
            SEManager.Instance.Play(
                "SE/PressTheOKButton29",
                volume: 1.0f,
                delay: 0.0f,
                pitch: 1,
                isLoop: false
            );

            // Buttons are told apart by name; any other name only plays the click sound.
            switch (button.name)
            {
                case "ReturnToTitleButton":
                    FadeManager.Instance.LoadScene("Title", 1.0f);
                    break;
                case "RetryButton":
                    // Random.Range(0, 2) gives 0 or 1, so retry picks Challenge3L or Challenge3R
                    // with equal chance.
                    var nextScene = new string[] { "Challenge3L", "Challenge3R" };
                    FadeManager.Instance.LoadScene(nextScene[Random.Range(0, 2)], 1.0f);
                    break;
            }
        }
        
        /// <summary>
        /// シーンを切り替えるときに行う処理
        /// </summary>
        /// <param name="next">次のシーン</param>
        /// <param name="mode">ロードするシーンのモード</param>
        private void SceneLoaded(Scene next, LoadSceneMode mode)
        {
            // For each handled scene name, finds its director by GameObject name and copies
            // userName and logPath; Challenge3R uses its own GameDirector type. The handler
            // unsubscribes after the first load whatever the scene.
            if (next.name == "Title")
            {
                TitleDirector titleDirector = GameObject.Find("TitleDirector").GetComponent<TitleDirector>();
                titleDirector.userName = userName;
                titleDirector.logPath = logPath;
            }
            if (next.name == "Challenge3L")
            {
                GameDirector gameDirector = GameObject.Find("GameDirector").GetComponent<GameDirector>();
                gameDirector.userName = userName;
                gameDirector.logPath = logPath;
            }
            if (next.name == "Challenge3R")
            {
                Challenge3R.GameDirector gameDirector = GameObject.Find("GameDirector").GetComponent<Challenge3R.GameDirector>();
                gameDirector.userName = userName;
                gameDirector.logPath = logPath;
            }
            // イベント削除
            SceneManager.sceneLoaded -= SceneLoaded;
        }
    }
}
