/*
 * Runs a single left/right question scene. Start hides the UI, prepares a timestamped CSV under
 * logPath/Stage1 and writes its header row. Outside calls then drive the steps in order:
 * OnWaitQuestionEnded shows the start text and launches SetQuestion, which reveals the arrows and
 * starts the timer. PointerDown takes the first answer, records time, answer and correctness, and
 * plays the jump or fall sequence with DOTween delays. OnJumpEnded or OnFallEnded shows the clear
 * or fail panel, and OnButtonClicked leaves for the title or a random retry, with SceneLoaded
 * passing userName and logPath to the next scene's director.
 */
using AudioManager;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Challenge3R
{
    /// <summary>
    /// メインのディレクター
    /// </summary>
    public class GameDirector : MonoBehaviour
    {
        [Header("Assets")]

        [SerializeField]
        private GameObject startText;
        [SerializeField]
        private GameObject questionText;
        [SerializeField]
        private GameObject correctPanel;
        [SerializeField]
        private GameObject failtPanel;
        [SerializeField]
        private GameObject clearPanel;

        [SerializeField]
        private GameObject leftArrow;
        [SerializeField]
        private GameObject rightArrow;

        [SerializeField]
        private GameObject avatar;

        /// <summary>
        /// Only its Animator is used: Start caches it, and the correct branch of PointerDown fires
        /// its "open" trigger.
        /// </summary>
        [SerializeField]
        private GameObject treasureChestPrefab;

        // ログファイルに保存するログを格納するリストを作成
        readonly List<string> logs = new List<string> ();

        // アバターのRotationのスタート時の値
        private Transform startTransform;

        // アバターのAnimator
        private Animator avatraAnimator;

        // 宝箱のAnimator
        private Animator treasureChestAnimator;

        /// <summary>
        /// These are public so the previous scene's SceneLoaded can set them before Start runs; if
        /// userName arrives empty, Start replaces both values.
        /// </summary>
        [Header("Parameter")]
        public string userName;
        public string logPath;                      // CSVファイルのパス

        // ログファイル名
        private string logFileName;

        // ボタンを押すまでの時間
        private float elapsedTime;

        // タイマーのフラグ
        private bool isTimer;

        /// <summary>
        /// ゲーム開始時のセットアップ処理
        /// </summary>
        void Start ()
        {
            // The handler removes itself in SceneLoaded, so it reacts only to the next scene that
            // loads.
            SceneManager.sceneLoaded += SceneLoaded;

            startText.SetActive(false);
            questionText.SetActive (false);
            correctPanel.SetActive (false);
            failtPanel.SetActive (false);
            clearPanel.SetActive (false);

            leftArrow.SetActive (false);
            rightArrow.SetActive (false);

            avatraAnimator = avatar.GetComponent<Animator> ();

            treasureChestAnimator = treasureChestPrefab.GetComponent<Animator> ();

            // This keeps a reference to the avatar's Transform, not a copy of its angles, so
            // PointerDown reads the rotation the avatar has when its delayed call runs.
            startTransform = avatar.transform;

            if (BGMManager.Instance.IsPlaying())
            {
                // BGMをフェードアウト
                BGMManager.Instance.FadeOut();
            }


            // SEの再生
            SEManager.Instance.Play ("SE/WalkingOnAsphalt2");

            // With no name handed in, logs go to a sample folder one level above
            // Application.dataPath, under Log/名無しさん_Sample.
            if (string.IsNullOrEmpty(userName))
            {
                userName = "名無しさん";

                string folderName = userName + "_Sample";

                logPath = Application.dataPath + "/../Log/" + folderName; 
            }

            // ログ保存用フォルダ名の格納とフォルダが存在しなかった時の作成
            var dirPath = logPath + "/Stage1";
            // Directory.CreateDirectory also creates any missing parent folders, so the header
            // write below always has a folder to write into.
            if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);

            // ログファイル名の定義：「Challenge3R_日付_時間.csv」
            logFileName = string.Format("Challenge3R_{0:yyyyMMdd_HHmmss}.csv", DateTime.Now);
            

            // CSVファイルの1行目の各列に保存するパラメータを定義
            string [] firstLogs = new string[] { "QuestionNumber", "MaxNumOfQuestion", "Refference", "ResponseTime", "Answer", "Correctness" };

            // The six header columns match the six values each answer row gets: three from
            // SetQuestion and three from PointerDown.
            CSVManager csvManager = new CSVManager ();

            // 2次元配列をList化
            var firstLogList = new List<string[]> ();
            firstLogList.Add (firstLogs);

            // csvファイルを新規作成し貯める
            csvManager.CSVWrite(firstLogList, dirPath + "/" + logFileName, false);
        }

        /// <summary>
        /// アバターの待機アニメーションが終わった際
        /// </summary>
        public void OnWaitQuestionEnded()
        {
            startText.SetActive(true);

            // SEの再生
            SEManager.Instance.Stop("SE/WalkingOnAsphalt2");
            SEManager.Instance.Play("SE/PressTheOKButton44");

            // The coroutine is started by its name as a string, so renaming SetQuestion breaks
            // this call without a compile error.
            StartCoroutine("SetQuestion");
        }

        /// <summary>
        /// 問題を表示する作業
        /// </summary>
        private IEnumerator SetQuestion()
        {
            // The start text stays for 1 s and the screen is blank for 0.5 s, so answers open 1.5
            // s after this coroutine starts.
            yield return new WaitForSeconds(1f);

            startText.SetActive(false);

            yield return new WaitForSeconds(.5f);

            questionText.SetActive(true);

            leftArrow.SetActive(true);
            rightArrow.SetActive(true);

            // SEの再生
            SEManager.Instance.Play("SE/PressTheOKButton44");

            // ログに残す
            logs.Add("1");
            // This scene has one fixed question, number 1 of 1, with Right as the reference
            // answer, matching the branch PointerDown treats as correct.
            logs.Add("1");
            logs.Add("Right");

            // 経過時間の初期化
            elapsedTime = 0.0f;

            // タイマーオン
            isTimer = true;
        }

        /// <summary>
        /// 毎フレーム呼ばれる処理
        /// </summary>
        void Update()
        {
            // タイマーがオンなら経過時間を加算する
            if (isTimer) {
                // Time is counted only between SetQuestion and the first accepted PointerDown, and
                // Time.deltaTime makes it follow Time.timeScale.
                elapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// カーソルがオブジェクト上に乗った際に呼ばれる処理
        /// </summary>
        /// <param name="gameObject"> 乗った対象 </param>
        public void PointerEntered (GameObject gameObject)
        {
            // The match is on the hovered object's name; any other name leaves both colours
            // unchanged.
            switch (gameObject.name)
            {
                case "LeftArrow":
                    // 左の矢印オブジェクトの色を変える
                    leftArrow.GetComponent<Renderer>().material.color = Color.yellow;
                    break;
                case "RightArrow":
                    // 右の矢印オブジェクトの色を変える
                    rightArrow.GetComponent<Renderer>().material.color = Color.yellow;
                    break;
            }
        }

        /// <summary>
        /// カーソルがオブジェクトから離れた際に呼ばれる処理
        /// </summary>
        public void PointerExit() {

            //矢印の色を全て戻す
            leftArrow.GetComponent<Renderer> ().material.color = Color.white;
            // Both arrows are reset whichever one was left, so an exit after a click also clears
            // the red set in PointerDown.
            rightArrow.GetComponent<Renderer> ().material.color = Color.white;
        }

        /// <summary>
        /// トリガーを引いた際の処理
        /// </summary>
        /// <param name="gameObject"> 制御したいオブジェクト </param>
        public void PointerDown(GameObject gameObject)
        {
            // タイマーが動いている（問題の表示から最初のクリックまで）ときだけ解答を受け付ける
            if (!isTimer) return;

            // 時間の格納
            logs.Add(elapsedTime.ToString());

            // タイマーオフ
            isTimer = false;

            // 経過時間の初期化
            elapsedTime = 0.0f;

            // SEの再生
            SEManager.Instance.Play("SE/PressTheOKButton29");

            // 問題を非表示にする
            questionText.SetActive(false);

            // 0.5秒後に矢印を非表示にする
            DOVirtual.DelayedCall(.5f, () =>
            {
                // The arrows hide 0.5 s after the click, at the same moment the jump or fall
                // animation starts.
                leftArrow.SetActive(false);
                rightArrow.SetActive(false);
            });

            // 矢印オブジェクトの名前がRightArrowだった場合
            if (gameObject.name == "RightArrow")
            {
                // ログに残す
                logs.Add("Right");
                // Times in this branch, counted from the click: jump and walking SE at 0.5 s, SE
                // stop at 2.8 s, the avatar turns +90° about Y until 3.0 s, the chest opens at 3.0
                // s, and the correct panel shows from 4.5 s to 5.5 s.
                logs.Add("Correct");

                // 右の矢印オブジェクトの色の変更
                rightArrow.GetComponent<Renderer>().material.color = Color.red;

                // 0.5秒後に処理
                DOVirtual.DelayedCall(.5f, () =>
                {
                    // トリガー「toJump」を引いてアニメーション再生
                    avatraAnimator.SetTrigger("toJump");

                    // SEの再生
                    SEManager.Instance.Play("SE/WalkingOnAsphalt2");

                    // 2.3秒後にSE停止
                    DOVirtual.DelayedCall(2.3f, () =>
                    {
                        SEManager.Instance.Stop("SE/WalkingOnAsphalt2");
                    });

                    // アバターを90度回転させる
                    avatar.transform.DORotate(new Vector3(startTransform.eulerAngles.x, startTransform.eulerAngles.y + 90, startTransform.eulerAngles.z), 2.5f, RotateMode.Fast).SetEase(Ease.InOutCubic);

                    // 2.5秒後に処理
                    DOVirtual.DelayedCall(2.5f, () =>
                    {
                        // 宝箱を開くアニメーション再生
                        treasureChestAnimator.SetTrigger("open");
                    }, false);

                    DOVirtual.DelayedCall(4f, () =>
                    {
                        // 正解パネルを表示
                        correctPanel.SetActive(true);

                        // SEの再生
                        SEManager.Instance.Play("SE/maou_se_system24");
                    }, false);

                    DOVirtual.DelayedCall(5f, () =>
                    {
                        // 正解パネルを非表示
                        correctPanel.SetActive(false);
                    }, false);
                }, false);

            }
            else
            {
                // ログに残す
                logs.Add("Left");
                // Any pressed object not named RightArrow lands here and is logged as Left and
                // Incorrect; the avatar falls and turns −90° about Y, ending 3.0 s after the
                // click.
                logs.Add("Incorrect");

                // 左の矢印オブジェクトの色の変更
                leftArrow.GetComponent<Renderer>().material.color = Color.red;

                // 0.5秒後に処理
                DOVirtual.DelayedCall(.5f, () =>
                {
                    // トリガー「toFall」を引いてアニメーション再生
                    avatraAnimator.SetTrigger("toFall");

                    // SEの再生
                    SEManager.Instance.Play("SE/WalkingOnAsphalt2");

                    // 2.3秒後にSE停止
                    DOVirtual.DelayedCall(2.3f, () =>
                    {
                        SEManager.Instance.Stop("SE/WalkingOnAsphalt2");
                    });

                    // アバターを90度回転させる
                    avatar.transform.DORotate(new Vector3(startTransform.eulerAngles.x, startTransform.eulerAngles.y - 90, startTransform.eulerAngles.z), 2.5f, RotateMode.Fast).SetEase(Ease.InOutCubic);
                }, false);
            }

            // ログを保存
            SaveLogs();
        }

        /// <summary>
        /// ログを保存する処理
        /// </summary>
        private void SaveLogs()
        {
            // csvファイルへ保存するパスを作る
            string dirPath = logPath + "/Stage1";

            // csvファイルへ追記
            CSVManager csvManager = new CSVManager();
            // PointerDown calls this at once, before any delayed animation runs, so the row
            // already holds all six values; clearing the list leaves it empty for any later row.
            var csvList = new List<string[]>();
            csvList.Add(logs.ToArray());
            csvManager.CSVWrite(csvList, dirPath + "/" + logFileName, true);

            // Listの初期化
            logs.Clear();
        }

        /// <summary>
        /// アバターの落下アニメーションが終わった際
        /// </summary>
        public void OnFallEnded()
        {
            // 失敗パネルを表示
            failtPanel.SetActive(true);

            // SEの再生
            SEManager.Instance.Play("SE/Cheen1");
        }

        /// <summary>
        /// ジャンプアニメーションが終わった際
        /// </summary>
        public void OnJumpEnded()
        {
            // クリアパネルを表示
            clearPanel.SetActive(true);

            // SEの再生
            SEManager.Instance.Play("SE/CheersAndApplause");
        }
        /// <summary>
        /// ボタンが押された時の処理
        /// </summary>
        /// <param name="button"> 押されたボタン </param>
        public void OnButtonClicked (Button button)
        {
            // SEの再生
            SEManager.Instance.Play("SE/PressTheOKButton29");

            // The button's name picks the action; an unknown name only plays the click SE.
            switch (button.name)
            {
                case "ReturnToTitleButton":
                    // タイトルに戻る
                    FadeManager.Instance.LoadScene("Title", 1.0f);
                    break;

                case "RetryButton":
                    // Integer Random.Range excludes its upper bound, so the index is 0 or 1 and
                    // each stage has an equal chance.
                    var stageNames = new string [] { "Challenge3L", "Challenge3R" };
                    // もう一度プレイしに戻る
                    FadeManager.Instance.LoadScene(stageNames[UnityEngine.Random.Range(0, 2)], 1.0f);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// シーンが切り替わる際のイベント
        /// </summary>
        /// <param name="next"> 次のシーン </param>
        /// <param name="mode"> ロードモード </param>
        void SceneLoaded(Scene next, LoadSceneMode mode)
        {
            // 次のシーンがタイトルならログパスを渡す
            if (next.name == "Title")
            {
                // Unity raises sceneLoaded after the new scene's objects are enabled but before
                // their Start, so these values arrive before the next director checks userName.
                // Find needs an active object with exactly this name.
                var director = GameObject.Find("TitleDirector").GetComponent<TitleDirector>();
                director.userName = userName;
                director.logPath = logPath;
            }

            // 次のシーンがチャレンジ3ならログパスを渡す
            if (next.name == "Challenge3R")
            {
                var director = GameObject.Find("GameDirector").GetComponent<GameDirector>();
                director.userName = userName;
                director.logPath = logPath;
            }

            // 次のシーンがチャレンジ3ならログパスを渡す
            if (next.name == "Challenge3L")
            {
                // The Challenge3L scene's director is of that namespace's GameDirector type, so
                // the component is fetched by its full name.
                var director = GameObject.Find("GameDirector").GetComponent<Challenge3L.GameDirector>();
                director.userName = userName;
                director.logPath = logPath;
            }

            // Removing the handler here keeps this director from reacting to any later scene load.
            SceneManager.sceneLoaded -= SceneLoaded;
        }
    }
}
