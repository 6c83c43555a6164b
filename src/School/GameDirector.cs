/*
 * Runs one round of a corner-turning quiz on a generated maze. At each corner the player picks
 * left or right, the avatar moves on or is sent back, and each answer is appended as a row to a
 * CSV log. Start writes the CSV header and hides every camera. OnCreatedMaze then receives the
 * chips and per-corner directions and places the start arrow, avatar and rest room. StartButton
 * picks a random view direction and starts movement; then, for each corner, OnChoiceLR, an L or R
 * button and OnMoveAfterCorner run in that order to fill one eight-column log row, with stepNumber
 * indexing both the chip list and the direction list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using AudioManager;

namespace School
{
    public class GameDirector : MonoBehaviour
    {
        [SerializeField] private GameObject mainPanel;
        [SerializeField] private GameObject startPanel;
        [SerializeField] private GameObject mapPanel;
        [SerializeField] private GameObject mapToGamePanel;
        [SerializeField] private GameObject gameoverPanel;
        [SerializeField] private GameObject clearPanel;

        [SerializeField] private GameObject mainCamera;
        /// <summary>
        /// Both arrays are indexed by cameraDirection, which Init sets to 0–3 and which is logged
        /// through NEWS, so each needs one camera per value in that order.
        /// </summary>
        [SerializeField] private GameObject[] mainCameras;
        [SerializeField] private GameObject[] mapCameras;

        [SerializeField] private GameObject startArrow;
        [SerializeField] private GameObject restRooms;
        [SerializeField] private GameObject avatars;
        [SerializeField] private AvatarController avatarController;
        [SerializeField] private FriendController friendController;

        [SerializeField] private GameObject lr_Buttons;
        [SerializeField] private TextMeshProUGUI startText;
        [SerializeField] private TextMeshProUGUI goalText;
        [SerializeField] private TextMeshProUGUI remainingNumOfCornerText;

        [SerializeField] private GameObject lives;

        [Header("Parameter")]
        public string userName;
        public string logPath;
        private float mapChipSize = 0f;
        /// <summary>
        /// Indexed in step with directions by stepNumber; element 0 holds the start and the last
        /// element the rest room, and each chip needs a child named "Arrow".
        /// </summary>
        private List<GameObject> mapChipList;
        /// <summary>
        /// Each entry is a pair: index 0 is a side 0–3 read through NEWS, index 1 is the turn, 0
        /// for left and 1 for right as logged through LR_SIGNS_FOR_LOGS.
        /// </summary>
        private List<int[]> directions;

        private readonly float ARROW_BLINK_INTERVAL = 1f;

        private Renderer arrowRenderer = null;
        /// <summary>
        /// Stays -1 until Init picks 0–3; HideOtherCameras and OnChoiceLR both depend on its value.
        /// </summary>
        private int cameraDirection;

        /// <summary>
        /// Index of the current corner, starting at 0 and raised only on a correct answer; after
        /// the last correct answer it equals directions.Count.
        /// </summary>
        private int stepNumber;
        /// <summary>
        /// The index order N, E, W, S matches the 0–3 values in directions and cameraDirection.
        /// </summary>
        private readonly string[] NEWS = { "N", "E", "W", "S" };
        private readonly string[] LR_SIGNS_FOR_LOGS = { "Left", "Right" };
        /// <summary>
        /// Cells of the log row being built: OnChoiceLR adds five, a button adds two and
        /// OnMoveAfterCorner adds one, matching the eight header columns; SaveLogs writes and
        /// clears them.
        /// </summary>
        private readonly List<string> logs = new List<string>();
        private string logFileName;

        /// <summary>
        /// Shared by the arrow blink and the answer timer; OnChoiceLR and the L/R buttons reset it
        /// to zero.
        /// </summary>
        private float elapsedTime = 0f;
        /// <summary>
        /// True from OnChoiceLR until an L or R press, while the response time counts.
        /// </summary>
        private bool isTimer = false;

        private void Start()
        {
            // Add the event when the scene is next loaded
            SceneManager.sceneLoaded += SceneLoaded;

            mapPanel.SetActive(false);
            mapToGamePanel.SetActive(false);
            gameoverPanel.SetActive(false);
            clearPanel.SetActive(false);

            // With -1 no index matches, so the call below deactivates every main and map camera
            // until StartButton turns the chosen pair on.
            cameraDirection = -1;
            HideOtherCameras();

            arrowRenderer = startArrow.GetComponent<Renderer>();

            lr_Buttons.SetActive(false);

            if(BGMManager.Instance.IsPlaying()) BGMManager.Instance.FadeOut(0.5f);
            BGMManager.Instance.Play("BGM/HighSchoolClassroom");

            // Without a name passed in from another scene, a default name is used and logs go to a
            // Log folder beside the project's data folder.
            if(string.IsNullOrEmpty(userName))
            {
                userName = "名無しさん";
                var folderName = userName + "_Sample";
                logPath = Application.dataPath + "/../Log/" + folderName;
            }

            var stageDirectory = logPath + "/Stage3";
            if (!System.IO.Directory.Exists(stageDirectory))
            {
                System.IO.Directory.CreateDirectory(stageDirectory);
            }

            // The name is fixed once per scene load, so every row of this run lands in one file.
            logFileName = string.Format("School_{0:yyyyMMdd_HHmmss}.csv", System.DateTime.Now);

            string[] header = { "QuestionNumber", "MaxNumOfQuestion", "CameraDirection", "NEWS", "Refference", "ResponseTime", "Answer", "Correctness" };
            var csvManager = new CSVManager();
            var rows = new List<string[]>();
            rows.Add(header);
            // The header is written with the last argument false; SaveLogs later writes rows to
            // the same path with true.
            csvManager.CSVWrite(rows, stageDirectory + "/" + logFileName, false);
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so cameraDirection becomes 0,
        /// 1, 2 or 3.
        /// </summary>
        private void Init()
        {
            cameraDirection = Random.Range(0, 4);
        }

        /// <summary>
        /// Takes the maze data, hides every chip's arrow so only the current corner's arrow is
        /// shown later, and places the start and goal objects. The counter text starts at the
        /// number of corners.
        /// </summary>
        public void OnCreatedMaze(float mapChipSize, List<GameObject> mapChipList, List<int[]> directions)
        {
            this.mapChipSize = mapChipSize;
            this.mapChipList = mapChipList;
            this.directions = directions;

            foreach (var mapChip in this.mapChipList)
            {
                mapChip.transform.Find("Arrow").gameObject.SetActive(false);
            }

            SetTargetPoint();

            remainingNumOfCornerText.text = $"のこり\n{directions.Count}回";
        }

        /// <summary>
        /// Places the start arrow and avatar on the first chip and the rest room on the last chip,
        /// each offset from that chip's centre by a fraction of mapChipSize chosen from directions.
        /// </summary>
        private void SetTargetPoint()
        {
            float rotateY = 0f;
            float x = 0f;
            float z = 0f;

            // Create an arrow of initial position.
            switch (directions[0][0])
            {
                // Example for side 0 with mapChipSize 10: the arrow sits 3 units along +z from the
                // first chip's centre with 0 degrees rotation, so it points along +z.
                case 0:
                    rotateY = 0f;
                    x = 0f;
                    z = mapChipSize * 0.3f;
                    break;
                case 1:
                    rotateY = 90f;
                    x = mapChipSize * 0.3f;
                    z = 0f;
                    break;
                case 2:
                    rotateY = -90f;
                    x = -1f * mapChipSize * 0.3f;
                    z = 0f;
                    break;
                case 3:
                    rotateY = 180f;
                    x = 0f;
                    z = -1f * mapChipSize * 0.3f;
                    break;
            }

            startArrow.transform.position = new Vector3
            (
                mapChipList[0].transform.position.x + x,
                mapChipList[0].transform.position.y,
                mapChipList[0].transform.position.z + z       
            );

            startArrow.transform.rotation = Quaternion.Euler(0, rotateY, 0);

            // The label's screen position comes from Camera.main, projected from a point 0.2 chip
            // sizes along +z from the arrow.
            startText.transform.position = Camera.main.WorldToScreenPoint(
                new Vector3(startArrow.transform.position.x, startArrow.transform.position.y, startArrow.transform.position.z + mapChipSize * 0.2f)
                );

            // Create the avatar.
            switch (directions[0][0])
            {
                // The avatar goes 0.4 chip sizes out on the same side as the arrow but turned 180
                // degrees from it, facing the chip centre; for side 0 it stands at +z and looks
                // along -z.
                case 0:
                    rotateY = 180f;
                    x = 0f;
                    z = mapChipSize * 0.4f;
                    break;
                case 1:
                    rotateY = -90f;
                    x = mapChipSize * 0.4f;
                    z = 0f;
                    break;
                case 2:
                    rotateY = 90f;
                    x = -1f * mapChipSize * 0.4f;
                    z = 0f;
                    break;
                case 3:
                    rotateY = 0f;
                    x = 0f;
                    z = -1f * mapChipSize * 0.4f;
                    break;
            }

            avatars.transform.position = new Vector3
            (
                mapChipList[0].transform.position.x + x,
                mapChipList[0].transform.position.y,
                mapChipList[0].transform.position.z + z
            );
            // Position is set on avatars while rotation is set on the avatarController object.
            avatarController.transform.rotation = Quaternion.Euler(0, rotateY, 0);

            // Create a rest room.
            if((directions[directions.Count - 1][0] == 0 && directions[directions.Count - 1][1] == 0) ||
                (directions[directions.Count - 1][0] == 3 && directions[directions.Count - 1][1] == 1))
            {
                // Pairs share a placement: side 0 with turn 0 and side 3 with turn 1 both put the
                // rest room 0.663 chip sizes along +x with no rotation, so opposite sides with
                // opposite turns map to the same spot.
                rotateY = 0f;
                x = mapChipSize * 0.663f;
                z = 0f;

            }else if((directions[directions.Count - 1][0] == 0 && directions[directions.Count - 1][1] == 1) ||
                (directions[directions.Count - 1][0] == 3 && directions[directions.Count - 1][1] == 0))
            {
                rotateY = 180f;
                x = -1f * mapChipSize * 0.663f;
                z = 0f;

            }else if((directions[directions.Count - 1][0] == 1 && directions[directions.Count - 1][1] == 0) ||
                (directions[directions.Count - 1][0] == 2 && directions[directions.Count - 1][1] == 1))
            {
                rotateY = 90f;
                x = 0f;
                z = -1f * mapChipSize * 0.663f;

            }else if((directions[directions.Count - 1][0] == 1 && directions[directions.Count - 1][1] == 1) ||
                (directions[directions.Count - 1][0] == 2 && directions[directions.Count - 1][1] == 0))
            {
                rotateY = -90f;
                x = 0f;
                z = mapChipSize * 0.663f;
            }

            // If the last pair matches no branch above, rotateY, x and z keep the avatar's values.
            restRooms.transform.position = new Vector3
            (
                mapChipList[mapChipList.Count - 1].transform.position.x + x,
                mapChipList[mapChipList.Count - 1].transform.position.y,
                mapChipList[mapChipList.Count - 1].transform.position.z + z
            );
            restRooms.transform.rotation = Quaternion.Euler(0, rotateY, 0);

            // Same projection as the start label, from 0.2 chip sizes along +z of the rest room.
            goalText.transform.position = Camera.main.WorldToScreenPoint(
                new Vector3(restRooms.transform.position.x, restRooms.transform.position.y, restRooms.transform.position.z + mapChipSize * 0.2f)
                );
        }

        private void Update()
        {
            // Blinking arrows
            if(mapPanel.activeSelf)
            {
                elapsedTime += Time.deltaTime;

                // Mathf.Repeat wraps the time into 0 to 1 second, and the arrow renders only in
                // the second half: elapsedTime 1.7 gives t 0.7, at least 0.5, so it is visible.
                float t = Mathf.Repeat(elapsedTime, ARROW_BLINK_INTERVAL);
                arrowRenderer.enabled = t >= ARROW_BLINK_INTERVAL / 2f;
            }

            // While the map panel is open, the blink above already counts the time.
            else if(isTimer) elapsedTime += Time.deltaTime;
        }

        /// <summary>
        /// The game-over and clear panels are left as they are.
        /// </summary>
        private void HideAllPanels()
        {
            mainPanel.SetActive(false);
            startPanel.SetActive(false);
            mapPanel.SetActive(false);
            mapToGamePanel.SetActive(false);
        }

        /// <summary>
        /// Deactivates every main and map camera whose index differs from cameraDirection; the
        /// chosen pair is left untouched, so it has to be activated separately.
        /// </summary>
        private void HideOtherCameras()
        {
            for(int i = 0; i < mainCameras.Length; i++)
            {
                if(i != cameraDirection)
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
        /// Reveals the arrow on the current corner's chip and moves the avatar 0.3 chip sizes along
        /// its facing direction.
        /// </summary>
        public void OnMoveBeforeCorner()
        {
            mapChipList[stepNumber].transform.Find("Arrow").gameObject.SetActive(true);

            Vector3 vec = avatarController.transform.forward.normalized;
            avatarController.MoveLinear(avatarController.transform.position + 0.3f * mapChipSize * vec, 3f, 0);
        }

        /// <summary>
        /// Checks the turn made against directions[stepNumber][1], appends Correct or Incorrect to
        /// the log row and writes the row. Only the values 0 and 1 reach a branch; any other value
        /// skips both, but the row is still saved.
        /// </summary>
        public void OnMoveAfterCorner(int rotDirection)
        {
            if ((directions[stepNumber][1] == 0 && rotDirection == 0) ||
                (directions[stepNumber][1] == 1 && rotDirection == 1))
            {
                Debug.Log("正解");
                logs.Add("Correct");

                Vector3 vec = avatarController.transform.forward.normalized;
                // Before the last corner the next chip's arrow is revealed and the avatar moves
                // 0.8 chip sizes; at the last corner it moves 0.5 chip sizes with last argument 1
                // instead of 0.
                if (stepNumber < directions.Count - 1)
                {
                    mapChipList[stepNumber + 1].transform.Find("Arrow").gameObject.SetActive(true);

                    avatarController.MoveLinear(avatars.transform.position + 0.8f * mapChipSize * vec, 6f, 0);
                }
                else
                {
                    // Goal!!
                    avatarController.MoveLinear(avatars.transform.position + 0.5f * mapChipSize * vec, 4f, 1);
                }

                // Raised after the moves above so they still use the current corner; the counter
                // then shows corners left, so 5 corners after 2 correct answers shows 3.
                stepNumber++;
                remainingNumOfCornerText.text = $"のこり\n{directions.Count - stepNumber}回";
            }
            else if ((directions[stepNumber][1] == 0 && rotDirection != 0) ||
                (directions[stepNumber][1] == 1 && rotDirection != 1))
            {
                Debug.Log("不正解");
                logs.Add("Incorrect");

                Vector3 vec = avatarController.transform.forward.normalized;
                avatarController.MoveLinear(avatars.transform.position + 0.3f * mapChipSize * vec, 2f, 2);
            }

            SaveLogs();
        }

        /// <summary>
        /// Writes the cells gathered in logs as one row to the file created in Start, then clears
        /// them so the next corner starts a fresh row.
        /// </summary>
        private void SaveLogs()
        {
            string stageDirectory = logPath + "/Stage3";
            var csvManager = new CSVManager();
            var rows = new List<string[]>();
            rows.Add(logs.ToArray());
            csvManager.CSVWrite(rows, stageDirectory + "/" + logFileName, true);
            logs.Clear();
        }

        /// <summary>
        /// Shows the L/R buttons and starts a log row: the 1-based question number, total corners,
        /// view direction, corner side and expected turn. It also restarts the response timer.
        /// cameraDirection must already be 0–3 from Init, since it indexes NEWS.
        /// </summary>
        public void OnChoiceLR()
        {
            lr_Buttons.SetActive(true);

            logs.Add((stepNumber + 1).ToString());
            logs.Add(directions.Count.ToString());
            logs.Add(NEWS[cameraDirection]);
            logs.Add(NEWS[directions[stepNumber][0]]);
            logs.Add(LR_SIGNS_FOR_LOGS[directions[stepNumber][1]]);

            elapsedTime = 0f;
            isTimer = true;
        }

        /// <summary>
        /// Takes away one life. The first child of lives blinks and is destroyed, and then the
        /// avatar either returns to the current corner's start spot or the game ends.
        /// </summary>
        public void OnDisappointed()
        {
            Debug.Log("がっくり！");

            // For publication
            var canvasGroup = lives.transform.GetChild(0).GetComponent<CanvasGroup>();
            // Twenty yoyo loops of 0.1 seconds blink the icon for about 2 seconds before it is
            // destroyed; SetLink ties the tween to the icon's object.
            canvasGroup.DOFade(0, 0.1f).SetEase(Ease.Linear).SetLoops(20, LoopType.Yoyo)
                .SetLink(canvasGroup.gameObject)
                .OnComplete(() => 
                {
                    Destroy(lives.transform.GetChild(0).gameObject);
                });

            // The child count is taken before OnComplete destroys the icon, so more than 1 means
            // at least one life remains after this one.
            if (Functions.GetChildren(lives.transform).Length > 1)
            {
                float rotateY = 0f;
                float x = 0f;
                float z = 0f;

                switch (directions[stepNumber][0])
                {
                    case 0:
                        rotateY = 180f;
                        x = 0f;
                        z = mapChipSize * 0.4f;
                        break;
                    case 1:
                        rotateY = -90f;
                        x = mapChipSize * 0.4f;
                        z = 0f;
                        break;
                    case 2:
                        rotateY = 90f;
                        x = -1f * mapChipSize * 0.4f;
                        z = 0f;
                        break;
                    case 3:
                        rotateY = 0f;
                        x = 0f;
                        z = -1f * mapChipSize * 0.4f;
                        break;
                }

                // The offsets and rotation match the avatar placement in SetTargetPoint but use
                // the current corner's chip, so the player retries the same corner.
                avatarController.Reverse(new Vector3(mapChipList[stepNumber].transform.position.x + x, mapChipList[stepNumber].transform.position.y, mapChipList[stepNumber].transform.position.z + z),
                    Quaternion.Euler(0, rotateY, 0));
            }
            else
            {
                // With the last life gone, the game-over panel follows after a 1 second delay.
                avatarController.OnGameOver();
                DOVirtual.DelayedCall(1, () =>
                {
                    GameOver();
                });
            }
        }

        /// <summary>
        /// After a 1 second delay, plays the arrival reactions, turns on the confetti under the
        /// active main camera and shows the clear panel.
        /// </summary>
        public void OnArrivaled()
        {
            Debug.Log("到着！");
            DOVirtual.DelayedCall(1, () => 
            { 
                friendController.OnArrivaled();
                avatarController.OnArrivaled();
                mainCameras[cameraDirection].transform.Find("ConfettiParticles").gameObject.SetActive(true);
                clearPanel.SetActive(true);

                SEManager.Instance.Play("SE/CheersAndApplause");
            });
        }
        
        /// <summary>
        /// Stops the music and shows the game-over panel with a sound effect.
        /// </summary>
        private void GameOver()
        {
            BGMManager.Instance.Stop();
            gameoverPanel.SetActive(true);

            SEManager.Instance.Play("SE/Cheen1");
        }

        /// <summary>
        /// Dispatches on the clicked button's GameObject name; names not listed do nothing.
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
                    // Init must run first, because the camera lookups below index by the newly
                    // chosen cameraDirection.
                    Init();

                    HideAllPanels();
                    mainPanel.SetActive(true);

                    mapCameras[cameraDirection].SetActive(true);
                    mainCameras[cameraDirection].SetActive(true);
                    mainCameras[cameraDirection].transform.Find("ConfettiParticles").gameObject.SetActive(false);

                    // The chosen pair is turned on first, so this call, which skips index
                    // cameraDirection, leaves only that pair active; then the overview camera goes
                    // off.
                    HideOtherCameras();
                    mainCamera.SetActive(false);

                    OnMoveBeforeCorner();

                    break;
                case "L_Button":
                    // Records the response time before clearing it, then the chosen side, giving
                    // the sixth and seventh cells of the row.
                    logs.Add(elapsedTime.ToString());
                    isTimer = false;
                    elapsedTime = 0f;

                    logs.Add(LR_SIGNS_FOR_LOGS[0]);
                    mapChipList[stepNumber].transform.Find("Arrow").gameObject.SetActive(false);
                    avatarController.RotateLR(0, mapChipSize * 0.2f, 0.8f);
                    lr_Buttons.SetActive(false);
                    break;
                case "R_Button":
                    logs.Add(elapsedTime.ToString());
                    isTimer = false;
                    elapsedTime = 0f;

                    logs.Add(LR_SIGNS_FOR_LOGS[1]);
                    mapChipList[stepNumber].transform.Find("Arrow").gameObject.SetActive(false);
                    avatarController.RotateLR(1, mapChipSize * 0.2f, 0.8f);
                    lr_Buttons.SetActive(false);
                    break;
                case "ReturnToSelectionButton":
                    if(BGMManager.Instance.IsPlaying()) BGMManager.Instance.FadeOut(0.5f);
                    FadeManager.Instance.LoadScene("Selection", 1.0f);
                    break;
                case "ReturnToTitleButton":
                    if(BGMManager.Instance.IsPlaying()) BGMManager.Instance.FadeOut(0.5f);
                    FadeManager.Instance.LoadScene("Title", 1.0f);
                    break;
                case "RetryButton":
                    FadeManager.Instance.LoadScene("School", 1.0f);
                    break;
                default:
                    break;
            }
        }

        // Execute events after next scene loaded
        private void SceneLoaded(Scene next, LoadSceneMode mode)
        {
            // Runs once after the next scene loads, since the handler unsubscribes itself below.
            // It hands the player name and log path to that scene's director, found by name.
            // RetryButton reloads School, so the new GameDirector keeps the same name and path but
            // opens a new CSV file.
            if(next.name == "Title")
            {
                var titleDirector = GameObject.Find("TitleDirector").GetComponent<TitleDirector>();
                titleDirector.userName = this.userName;
                titleDirector.logPath = this.logPath;
            }

            if(next.name == "School")
            {
                var gameDirector = GameObject.Find("GameDirector").GetComponent<GameDirector>();
                gameDirector.userName = this.userName;
                gameDirector.logPath = this.logPath;
            }

            if(next.name == "Selection")
            {
                var selectionDirector = GameObject.Find("SelectionDirector").GetComponent<SelectionDirector>();
                selectionDirector.userName = this.userName;
                selectionDirector.logPath = this.logPath;
                // Selection is told this was stage 3, matching the Stage3 log folder.
                selectionDirector.stageNum = 3;
            }

            // Delete events
            SceneManager.sceneLoaded -= SceneLoaded;
        }
    }
}
