/*
 * Runs one round of the sea stage: it places the start arrow, boat and island once the maze
 * reports its map chips and turn list, then moves the boat corner by corner as the player picks
 * left or right. OnCreatedMaze must run before the Start button, since every later step indexes
 * directions and mapChipList by stepNumber. For each corner, OnChoiceLR writes the question fields
 * and starts timing, and the L/R handlers add the response time and answer. OnMoveAfterCorner then
 * adds the correctness and appends the row to the CSV file whose header Start wrote. On a scene
 * change, the user name and log path pass to the next scene's director.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace Sea
{
    public class GameDirector : MonoBehaviour
    {
        /// <summary>
        /// Full blink period in seconds used by Update. The arrow is hidden for the first half of
        /// each period and shown for the second.
        /// </summary>
        readonly float ARROW_BLINK_INTERVAL = 1.0f;
        /// <summary>
        /// Indexed by a direction code 0–3 (north, east, west, south, as in the switch comments),
        /// so west comes before south to match those codes.
        /// </summary>
        readonly string[] NEWS = { "N", "E", "W", "S" };
        /// <summary>
        /// Indexed by a turn code, 0 for left and 1 for right, matching directions[i][1] and the
        /// L/R button handlers.
        /// </summary>
        readonly string[] LR_SIGNS_FOR_LOGS = { "Left", "Right" };
        /// <summary>
        /// Fields of the current CSV row, filled across OnChoiceLR, the L/R click and
        /// OnMoveAfterCorner, then written and cleared by SaveLogs.
        /// </summary>
        readonly List<string> logs = new List<string>();

        //インスペクタから登録する
        [SerializeField]
        GameObject mainPanel;
        [SerializeField]
        GameObject startPanel;
        [SerializeField]
        GameObject mapPanel;
        [SerializeField]
        GameObject mapToGamePanel;
        [SerializeField]
        GameObject gameoverPanel;
        [SerializeField]
        GameObject clearPanel;
        [SerializeField]
        GameObject mainCamera;
        /// <summary>
        /// One camera per direction code, indexed by cameraDirection. Each is searched by name for
        /// "Wheel" and "ConfettiParticles" children.
        /// </summary>
        [SerializeField]
        GameObject[] mainCameras;
        [SerializeField]
        GameObject[] mapCameras;
        [SerializeField]
        GameObject startArrow;
        [SerializeField]
        GameObject island;
        [SerializeField]
        GameObject boats;
        [SerializeField]
        SingleBoat singleBoat;
        [SerializeField]
        GameObject lr_Buttons;
        [SerializeField]
        TextMeshProUGUI startText;
        [SerializeField]
        TextMeshProUGUI goalText;
        [SerializeField]
        TextMeshProUGUI remainingNumOfCornerText;
        [SerializeField]
        GameObject lives;

        [Header("Parameter")]
        public string userName;
        public string logPath;

        /// <summary>
        /// Edge length of one map chip in world units. Every placement and movement offset below is
        /// a fraction of it.
        /// </summary>
        float mapChipSize;
        List<GameObject> mapChipList;
        /// <summary>
        /// One entry per corner: [0] is the direction code the boat enters with, [1] is the correct
        /// turn (0 left, 1 right).
        /// </summary>
        List<int[]> directions;
        Renderer arrowRenderer;
        /// <summary>
        /// Stays -1 until Init picks 0–3 on the Start button.
        /// </summary>
        int cameraDirection;
        Transform wheel;
        /// <summary>
        /// Index of the corner being answered; it advances only on a correct answer.
        /// </summary>
        int stepNumber;
        string logFileName;
        /// <summary>
        /// Shared by the arrow blink and the response timer. OnChoiceLR resets it before each timed
        /// choice.
        /// </summary>
        float elapsedTime;
        /// <summary>
        /// True from OnChoiceLR until an L/R button is clicked.
        /// </summary>
        bool isTimer;

        /// <summary>
        /// Resets panels and cameras, restarts the stage music, creates the Stage3 log folder if
        /// needed and writes a new CSV file holding only the header row. The rows from SaveLogs are
        /// appended to this same file.
        /// </summary>
        void Start()
        {
            //シーンが生成されたタイミングでそのシーンにセットアップするためのメソッドを行う
            SceneManager.sceneLoaded += SceneLoaded;

            mapPanel.SetActive(false);
            mapToGamePanel.SetActive(false);
            gameoverPanel.SetActive(false);
            clearPanel.SetActive(false);

            // With -1 no index matches, so HideOtherCameras turns off every main and map camera
            // until the Start button picks one.
            cameraDirection = -1;
            HideOtherCameras();
            arrowRenderer = startArrow.GetComponent<Renderer>();
            lr_Buttons.SetActive(false);
            if (AudioManager.BGMManager.Instance.IsPlaying())
            {
                AudioManager.BGMManager.Instance.FadeOut(0.5f);
            }
            AudioManager.BGMManager.Instance.Play("BGM/Coast1");

            //名前が入力されていなかったら
            if (string.IsNullOrEmpty(userName))
            {
                userName = "名無しさん";
                string defaultFolder = $"{userName}_Sample";
                // Default path beside the project data folder: Application.dataPath + "/../Log/" +
                // the default name + "_Sample".
                logPath = Application.dataPath + "/../Log/" + defaultFolder;
            }

            string folderPath = logPath + "/Stage3";  //フォルダの絶対パス
            if (!System.IO.Directory.Exists(folderPath))
            {
                //フォルダがない時は新規作成
                System.IO.Directory.CreateDirectory(folderPath);
            }

            // Stamped to the second with yyyyMMdd_HHmmss, so each scene load, including a retry,
            // gets its own file name.
            logFileName = string.Format("Sea_{0:yyyyMMdd_HHmmss}.csv", System.DateTime.Now);   // CSVファイル名

            // Eight columns. OnChoiceLR fills the first five, the L/R handler adds ResponseTime
            // and Answer, and OnMoveAfterCorner adds Correctness.
            string[] headers = { "QuestionNumber", "MaxNumOfQuestion", "CameraDirection", "NEWS", "Refference", "ResponseTime", "Answer", "Correctness" };
            CSVManager csvManager = new CSVManager();
            List<string[]> writeData = new List<string[]>();
            // CSVファイルに書き込むデータ
            writeData.Add(headers);       //エクセルシートの一行目

            csvManager.CSVWrite(writeData, folderPath + "/" + logFileName, false);
        }

        /// <summary>
        /// カメラの向きをランダムで決定
        /// </summary>
        void Init()
        {
            // The int overload of Random.Range excludes the upper bound, so the result is 0–3, a
            // valid index into NEWS and both camera arrays.
            cameraDirection = Random.Range(0, 4);
        }

        /// <summary>
        /// マップの作成が完了したら呼ばれる
        /// </summary>
        /// <param name="mapChipSize"></param>
        /// <param name="mapChipList"></param>
        /// <param name="directions"></param>
        public void OnCreatedMaze(float mapChipSize, List<GameObject> mapChipList, List<int[]> directions)
        {
            this.mapChipSize = mapChipSize;
            this.mapChipList = mapChipList;
            this.directions = directions;

            SetTargetPoint();

            remainingNumOfCornerText.text = $"のこり\n{directions.Count}回";
        }

        /// <summary>
        /// Start,Goal地点を指定
        /// </summary>
        void SetTargetPoint()
        {
            //directions[0][0]:一番目のマップチップの方角
            float y = 0;
            float x = 0;
            float z = 0;

            // The arrow sits 0.3 chip sizes from the first chip's centre on the side of the first
            // entry direction. For example, mapChipSize 4 with code 1 puts it 1.2 units toward +x,
            // rotated 90°.
            switch (directions[0][0])
            {
                case 0:  //北
                    y = 0;
                    x = 0;
                    z = mapChipSize * 0.3f;
                    break;
                case 1:  //東
                    y = 90;
                    x = mapChipSize * 0.3f;
                    z = 0;
                    break;
                case 2:  //西
                    y = -90;
                    x = -1 * mapChipSize * 0.3f;
                    z = 0;
                    break;
                case 3:  //南
                    y = 180;
                    x = 0;
                    z = -1 * mapChipSize * 0.3f;
                    break;
            }
            startArrow.transform.position = new Vector3(mapChipList[0].transform.position.x + x, mapChipList[0].transform.position.y, mapChipList[0].transform.position.z + z);
            startArrow.transform.rotation = Quaternion.Euler(0, y, 0);
            // The label goes at the screen position of a point 0.2 chip sizes toward +z from the
            // arrow, as seen by Camera.main.
            startText.transform.position = Camera.main.WorldToScreenPoint(new Vector3(startArrow.transform.position.x, startArrow.transform.position.y, startArrow.transform.position.z + mapChipSize * 0.2f));

            // The boat goes 0.4 chip sizes out on the same side as the arrow but faces 180° away
            // from it. For example, the north case has the arrow at 0° and the boat at 180°.
            switch (directions[0][0])
            {
                case 0:  //北
                    y = 180;
                    x = 0;
                    z = mapChipSize * 0.4f;
                    break;
                case 1:  //東
                    y = -90;
                    x = mapChipSize * 0.4f;
                    z = 0;
                    break;
                case 2:  //西
                    y = 90;
                    x = -1 * mapChipSize * 0.4f;
                    z = 0;
                    break;
                case 3:  //南
                    y = 0;
                    x = 0;
                    z = -1 * mapChipSize * 0.4f;
                    break;
            }
            boats.transform.position = new Vector3(mapChipList[0].transform.position.x + x, mapChipList[0].transform.position.y, mapChipList[0].transform.position.z + z);
            // Only singleBoat is rotated, while the boats container is the one moved. The movement
            // calls below read singleBoat.transform.forward.
            singleBoat.transform.rotation = Quaternion.Euler(0, y, 0);

            //島は回り込んだ時の船の進行方向によって反転する
            if (directions[directions.Count - 1][0] == 0 && directions[directions.Count - 1][1] == 0 ||
                directions[directions.Count - 1][0] == 3 && directions[directions.Count - 1][1] == 1)
            {
                y = 135;
                x = mapChipSize * 0.5f;
                z = 0;
            }
            else if (directions[directions.Count - 1][0] == 0 && directions[directions.Count - 1][1] == 1 ||
                    directions[directions.Count - 1][0] == 3 && directions[directions.Count - 1][1] == 0)
            {
                y = -45;
                x = -1 * mapChipSize * 0.5f;
                z = 0;
            }
            else if (directions[directions.Count - 1][0] == 1 && directions[directions.Count - 1][1] == 0 ||
                    directions[directions.Count - 1][0] == 2 && directions[directions.Count - 1][1] == 1)
            {
                y = -135;
                x = 0;
                z = -1 * mapChipSize * 0.5f;
            }
            else if (directions[directions.Count - 1][0] == 1 && directions[directions.Count - 1][1] == 1 ||
                    directions[directions.Count - 1][0] == 2 && directions[directions.Count - 1][1] == 0)
            {
                y = 45;
                x = 0;
                z = mapChipSize * 0.5f;
            }

            //島回り込み
            island.transform.position = new Vector3(mapChipList[mapChipList.Count-1].transform.position.x + x, mapChipList[mapChipList.Count - 1].transform.position.y + 0.8f, mapChipList[mapChipList.Count - 1].transform.position.z + z);
            island.transform.rotation = Quaternion.Euler(0, y, 0);
            goalText.transform.position = Camera.main.WorldToScreenPoint(new Vector3(island.transform.position.x, island.transform.position.y, island.transform.position.z + mapChipSize * 0.2f));
        }

        void Update()
        {
            if (mapPanel.activeSelf)
            {
                //経過時間を計測
                elapsedTime += Time.deltaTime;
                // Mathf.Repeat wraps time into 0–1 s. For example, at 2.7 s i is 0.7 and the arrow
                // shows, while at 3.2 s i is 0.2 and it is hidden.
                float i = Mathf.Repeat(elapsedTime, ARROW_BLINK_INTERVAL);  // 0～ARROW_BLINK_INTERVAL間の値
                arrowRenderer.enabled = (i >= ARROW_BLINK_INTERVAL * 0.5f);

            }
            //Arrow押した時から左右の選択を押すまでの時間を計測
            else if (isTimer)
            {
                // While the map is open, the blink above already counts the time.
                elapsedTime += Time.deltaTime;
            }
        }

        void HideAllPanels()
        {
            mainPanel.SetActive(false);
            startPanel.SetActive(false);
            mapPanel.SetActive(false);
            mapToGamePanel.SetActive(false);
        }

        /// <summary>
        /// Deactivates every camera whose index differs from cameraDirection but never activates
        /// one. The Start case turns on the chosen pair itself.
        /// </summary>
        void HideOtherCameras()
        {
            for (int i = 0; i < mainCameras.Length; i++)
            {
                if (i != cameraDirection)
                {
                    mainCameras[i].gameObject.SetActive(false);
                }
            }
            for (int i = 0; i < mapCameras.Length; i++)
            {
                if (i != cameraDirection)
                {
                    mapCameras[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 角に到達する前に呼ばれる
        /// </summary>
        public void OnMoveBeforeCorner()
        {
            // Moves the boat forward an eighth of a chip over 1 second. The third MoveLinear
            // argument is 0 here and on a correct non-final turn, 1 at the last corner and 2 on a
            // wrong turn.
            Vector3 normalized = singleBoat.transform.forward.normalized;
            singleBoat.MoveLinear(singleBoat.transform.position + 0.125f * mapChipSize * normalized, 1.0f, 0);
        }

        /// <summary>
        /// 角に到達した時に呼ばれる
        /// </summary>
        public void OnMoveAfterCorner(int rotDirection)
        {
            //LRどちらを選んだらもういちど角にいくための移動
            if ((directions[stepNumber][1]==0 && rotDirection == 0) || (directions[stepNumber][1] == 1 && rotDirection == 1))
            {
                Debug.Log("正解");
                logs.Add("Correct");
                Vector3 normalized = singleBoat.transform.forward.normalized;
                // Before the last corner the boat travels 0.567 chip sizes over 3 s. At the last
                // corner it moves 0.1 chip sizes over 1 s.
                if (stepNumber < directions.Count-1)
                {
                    singleBoat.MoveLinear(boats.transform.position + 0.567f * mapChipSize * normalized, 3.0f, 0);
                }
                else
                {
                    //ゴール地点に到着
                    singleBoat.MoveLinear(boats.transform.position + 0.1f * mapChipSize * normalized, 1.0f, 1);
                }
                // For example, with 3 corners the counter shows 2 after the first correct answer.
                stepNumber++;
                remainingNumOfCornerText.text = $"のこり\n{directions.Count-stepNumber}回";
            }
            else if ((directions[stepNumber][1] == 0 && rotDirection != 0) || (directions[stepNumber][1] == 1 && rotDirection != 1))
            {
                Debug.Log("不正解");
                logs.Add("Incorrect");
                Vector3 normalized = singleBoat.transform.forward.normalized;
                // stepNumber does not change, so the same corner is asked again once the boat is
                // reset.
                singleBoat.MoveLinear(boats.transform.position + 0.2f * mapChipSize * normalized, 1.0f, 2);
                //残機数減らすのはアニメーションのタイミング
            }
            // Runs on both branches, closing the row that OnChoiceLR opened.
            SaveLogs();
        }

        /// <summary>
        /// Appends the current logs as one row (append flag true) to the file Start created, then
        /// clears logs so the next corner starts an empty row.
        /// </summary>
        void SaveLogs()
        {
            string folderPath = logPath + "/Stage3";  //フォルダの絶対パス
            //内容を書き込む
            CSVManager csvManager = new CSVManager();
            List<string[]> writeData = new List<string[]>();
            writeData.Add(logs.ToArray()); 
            csvManager.CSVWrite(writeData, folderPath + "/" + logFileName, true);
            logs.Clear();
        }

        /// <summary>
        /// 分かれ道にて呼ばれる
        /// 左右どちらに進むか選択
        /// </summary>
        public void OnChoiceLR()
        {
            // Shows the L/R buttons and writes the first five columns. The question number is
            // 1-based, so stepNumber 0 logs "1".
            lr_Buttons.SetActive(true);
            logs.Add((stepNumber+1).ToString());
            logs.Add(directions.Count.ToString());
            logs.Add(NEWS[cameraDirection]);
            logs.Add(NEWS[directions[stepNumber][0]]);
            logs.Add(LR_SIGNS_FOR_LOGS[directions[stepNumber][1]]);
            
            //経過時間をリセット
            elapsedTime = 0.0f;

            //計測開始
            isTimer = true;

        }

        /// <summary>
        /// 船が岩に当たったら呼ばれる
        /// </summary>
        public void OnExplosioned()
        {
            Debug.Log("大爆発！");
            AudioManager.SEManager.Instance.Play("SE/Explosion2");
            //残機減らす
            CanvasGroup cg = lives.transform.GetChild(0).GetComponent<CanvasGroup>();
            // The first life icon fades to 0 and back in 20 loops of 0.1 s (about 2 s), then it is
            // destroyed. SetLink ties the tween's life to the icon.
            cg.DOFade(0f, 0.1f).SetEase(Ease.InOutCubic).SetLoops(20, LoopType.Yoyo).SetLink(cg.gameObject).
                OnComplete(() => {
                    Destroy(lives.transform.GetChild(0).gameObject);
                });

            // The count is read before the icon is destroyed, so more than 1 means a life remains.
            // For example, with 3 icons the boat is reset, and with 1 the game ends after 2 s, the
            // same length as the blink.
            if (Functions.GetChildren(lives.transform).Length > 1)
            {
                float y = 0;
                float x = 0;
                float z = 0;

                // Same offsets and facing as the boat's start placement, but taken from
                // mapChipList[stepNumber] and the current corner's entry direction.
                switch (directions[stepNumber][0])
                {
                    case 0:  //北
                        y = 180;
                        x = 0;
                        z = mapChipSize * 0.4f;
                        break;
                    case 1:  //東
                        y = -90;
                        x = mapChipSize * 0.4f;
                        z = 0;
                        break;
                    case 2:  //西
                        y = 90;
                        x = -1 * mapChipSize * 0.4f;
                        z = 0;
                        break;
                    case 3:  //南
                        y = 0;
                        x = 0;
                        z = -1 * mapChipSize * 0.4f;
                        break;
                }
                singleBoat.Reverse(new Vector3(mapChipList[stepNumber].transform.position.x + x, mapChipList[stepNumber].transform.position.y, mapChipList[stepNumber].transform.position.z + z), Quaternion.Euler(0, y, 0));
            }
            else
            {
                DOVirtual.DelayedCall(2.0f, () =>
                {
                    GameOver();
                });
            }
        }

        /// <summary>
        /// 島に到着したら呼ばれる
        /// </summary>
        public void OnArrivaled()
        {
            Debug.Log("到着！");
            // After 1 s, turns on the confetti under the chosen main camera, shows the clear panel
            // and plays the cheer.
            DOVirtual.DelayedCall(1.0f, () =>
            {
                //パーティクルをアクティブに
                mainCameras[cameraDirection].transform.Find("ConfettiParticles").gameObject.SetActive(true);
                clearPanel.SetActive(true);
                AudioManager.SEManager.Instance.Play("SE/CheersAndApplause");
            });
        }

        /// <summary>
        /// Turns the wheel a full turn over 1.5 s and back again (Yoyo, 2 loops): code 0 goes +360°
        /// on z, code 1 goes −360°, and any other code does nothing. wheel is set only in the Start
        /// case, so a turn needs Start first.
        /// </summary>
        void WheelRotation(int rotDirection)
        {
            // The wheel's local z angle in degrees, the frame that DOLocalRotate turns in.
            float rotationZ = wheel.localRotation.eulerAngles.z;
            switch (rotDirection)
            {
                case 0x00:
                    wheel.DOLocalRotate(new Vector3(0, 0, rotationZ + 360), 1.5f, RotateMode.FastBeyond360).SetEase(Ease.InOutCubic).SetLoops(2, LoopType.Yoyo); break;
                case 0x01:
                    wheel.DOLocalRotate(new Vector3(0, 0, rotationZ - 360), 1.5f, RotateMode.FastBeyond360).SetEase(Ease.InOutCubic).SetLoops(2, LoopType.Yoyo); break;
                default: break;
            }
        }

        void GameOver()
        {
            AudioManager.BGMManager.Instance.Stop();
            gameoverPanel.SetActive(true);
            AudioManager.SEManager.Instance.Play("SE/Cheen1");
        }

        /// <summary>
        /// Dispatches on the clicked button's GameObject name, so a button renamed in the scene no
        /// longer matches any case.
        /// </summary>
        public void OnButtonClicked(Button button)
        {
            switch (button.name)
            {
                case "ShowMapButton":
                    HideAllPanels();
                    mapPanel.SetActive(true);
                    break;

                case "CloseMapButton":
                    HideAllPanels();
                    mapToGamePanel.SetActive(true);
                    break;

                case "StartButton":
                    // Order matters: Init picks cameraDirection before the camera arrays are
                    // indexed, and wheel is found before any L/R click turns it.
                    Init();
                    HideAllPanels();
                    mainPanel.SetActive(true);
                    mapCameras[cameraDirection].SetActive(true);
                    mainCameras[cameraDirection].SetActive(true);
                    mainCameras[cameraDirection].transform.Find("ConfettiParticles").gameObject.SetActive(false);
                    wheel = mainCameras[cameraDirection].transform.Find("Wheel");
                    HideOtherCameras();
                    // The overview camera is switched off once the chosen cameras are on, and the
                    // boat starts its first run toward the corner.
                    mainCamera.SetActive(false);
                    //Start押したら直進してく
                    OnMoveBeforeCorner();
                    break;

                case "L_Button":
                    // Read before the reset, so it holds the seconds since OnChoiceLR.
                    logs.Add(elapsedTime.ToString());
                    isTimer = false;
                    elapsedTime = 0.0f;
                    logs.Add(LR_SIGNS_FOR_LOGS[0]);
                    singleBoat.RotateLR(0, mapChipSize * 0.25f);
                    WheelRotation(0x00);
                    lr_Buttons.SetActive(false);
                    break;

                case "R_Button":
                    logs.Add(elapsedTime.ToString());
                    isTimer = false;
                    elapsedTime = 0.0f;
                    logs.Add(LR_SIGNS_FOR_LOGS[1]);
                    singleBoat.RotateLR(1, mapChipSize * 0.25f);
                    WheelRotation(0x01);
                    lr_Buttons.SetActive(false);
                    break;

                case "ReturnToSelectionButton":
                    if (AudioManager.BGMManager.Instance.IsPlaying())
                    {
                        AudioManager.BGMManager.Instance.FadeOut(0.5f);
                    }
                    // After the load, SceneLoaded passes the user name and log path to the
                    // Selection director.
                    FadeManager.Instance.LoadScene("Selection", 1.0f);
                    break;

                case "ReturnToTitleButton":
                    if (AudioManager.BGMManager.Instance.IsPlaying())
                    {
                        AudioManager.BGMManager.Instance.FadeOut(0.5f);
                    }
                    FadeManager.Instance.LoadScene("Title", 1.0f);
                    break;

                case "RetryButton":
                    // No fade here; the reloaded director's Start fades out the playing music and
                    // restarts it.
                    FadeManager.Instance.LoadScene("Sea", 1.0f);
                    break;
            }
        }

        /// <summary>
        /// ロードした後、シーンのセットアップを行う
        /// </summary>
        /// <param name="next"></param>
        /// <param name="mode"></param>
        void SceneLoaded(Scene next, LoadSceneMode mode)
        {
            // Finds the new scene's director by GameObject name and copies in userName and
            // logPath. Selection also gets stage number 3.
            if (next.name == "Title")
            {
                //再ロードされたシーンのTitleDirectorを取得する
                TitleDirector director = GameObject.Find("TitleDirector").GetComponent<TitleDirector>();

                //再ロードされた変数に代入する
                director.userName = userName;
                director.logPath = logPath;
            }
            if (next.name == "Sea")
            {
                GameDirector director = GameObject.Find("GameDirector").GetComponent<GameDirector>();
                director.userName = userName;
                director.logPath = logPath;
            }
            if (next.name == "Selection")
            {
                SelectionDirector director = GameObject.Find("SelectionDirector").GetComponent<SelectionDirector>();
                director.userName = userName;
                director.logPath = logPath;
                director.stageNum = 3;
            }
            // Unsubscribes after the first scene load, so this handler runs once per subscription.
            SceneManager.sceneLoaded -= SceneLoaded;
        }
    }
}
