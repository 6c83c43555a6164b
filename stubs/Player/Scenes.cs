// Part of the player stand-in: one builder per scene, in place of the Unity scene files. Each
// makes the objects that the scene's scripts look up by name or hold in serialized fields, and
// wires clicks to the director's OnButtonClicked(button) as the scene's buttons do.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Player.Build;

namespace Player
{
    public static class Scenes
    {
        public static readonly string[] Names =
        {
            "NameEntry", "Title", "Selection", "Challenge1", "Challenge2", "Challenge3L", "Challenge3R",
            "Stage2", "School", "Sea", "AppInfoDemo", "BarSliderDemo",
        };

        public static void Register()
        {
            SceneManager.RegisterBuilder("NameEntry", NameEntry);
            SceneManager.RegisterBuilder("Title", Title);
            SceneManager.RegisterBuilder("Selection", Selection);
            SceneManager.RegisterBuilder("Challenge1", Challenge1);
            SceneManager.RegisterBuilder("Challenge2", Challenge2);
            SceneManager.RegisterBuilder("Challenge3L", () => Challenge3(typeof(Challenge3L.GameDirector), typeof(Challenge3L.AvatarController), "ひだり"));
            SceneManager.RegisterBuilder("Challenge3R", () => Challenge3(typeof(Challenge3R.GameDirector), typeof(Challenge3R.AvatarController), "みぎ"));
            SceneManager.RegisterBuilder("Stage2", Stage2);
            SceneManager.RegisterBuilder("School", () => Maze(false));
            SceneManager.RegisterBuilder("Sea", () => Maze(true));
            SceneManager.RegisterBuilder("AppInfoDemo", AppInfoDemo);
            SceneManager.RegisterBuilder("BarSliderDemo", BarSliderDemo);
        }

        /// <summary>Sets serialized fields from name/value pairs.</summary>
        static void Fill(object target, params object[] fields)
        {
            for (int i = 0; i < fields.Length; i += 2) Set(target, (string)fields[i], fields[i + 1]);
        }

        static GameObject Child(GameObject parent, string name) => parent.transform.Find(name).gameObject;

        static AppInfoManager.AppInfoManager AppInfo(GameObject canvas)
        {
            var go = Go("AppInfoManager");
            go.With<AudioSource>();
            var manager = go.With<AppInfoManager.AppInfoManager>();
            var panel = Panel("UpdateCautionPanel", canvas, "あたらしい バージョンが あります");
            Fill(manager,
                "updateCautionPanel", panel,
                "arrowImage", Ui("ArrowImage", panel),
                "versionNoText", Text("VersionNoText", canvas),
                "buildNoText", Text("BuildNoText", canvas),
                "curVerText", Text("CurVerText", panel),
                "newVerText", Text("NewVerText", panel),
                "audioClip", new AudioClip { name = "AppInfoManager/OK" });
            Button("OKButton", panel, manager.OnButtonClicked);
            manager.serverURL = Host.ServerUrl;
            manager.connectivityTestURL = Host.ServerUrl + "/generate_204";
            manager.appName = "Program";
            return manager;
        }

        static void NameEntry()
        {
            var director = Go("NameEntryDirector").With<NameEntryDirector>();
            var canvas = Ui("Canvas");
            Text("TitleText", canvas, "なまえを いれてね");
            var input = Ui("NameInputField", canvas).With<TMP_InputField>();
            input.onValueChanged.AddListener(_ => director.OnInputFieldValueChanged());
            Button("GoToTitleButton", canvas, director.OnButtonClicked);
            Button("ExitButton", canvas, director.OnButtonClicked);
            var error = Panel("ErrorPanel", canvas, "なまえを いれてください");
            Button("ErrorPanelCloseButton", error, director.OnButtonClicked);
            var exit = Panel("ExitPanel", canvas, "おわりますか？");
            Button("ExitYesButton", exit, director.OnButtonClicked);
            Button("ExitNoButton", exit, director.OnButtonClicked);
            Fill(director, "nameInputField", input, "errorPanel", error, "exitPanel", exit, "appInfoManager", AppInfo(canvas));
        }

        static void Title()
        {
            var director = Go("TitleDirector").With<TitleDirector>();
            var canvas = Ui("Canvas");
            Text("TitleText", canvas, "ひだり・みぎ トレーニング");
            Button("Stage1Button", canvas, director.OnButtonClicked);
            Button("Stage2Button", canvas, director.OnButtonClicked);
            Button("Stage3Button", canvas, director.OnButtonClicked);
        }

        static void Selection()
        {
            var director = Go("SelectionDirector").With<SelectionDirector>();
            var canvas = Ui("Canvas");
            var fields = new[] { "challenge1Video", "challenge2Video", "challenge3Video", "schoolVideo", "seaVideo" };
            var videos = fields.Select(f => (object)Ui(char.ToUpper(f[0]) + f.Substring(1), canvas)).ToArray();
            var stage1 = Panel("Stage1Panel", canvas, "ステージ1");
            var stage3 = Panel("Stage3Panel", canvas, "ステージ3");
            var buttons = new[] { ("Challenge1Button", stage1), ("Challenge2Button", stage1), ("Challenge3Button", stage1), ("SchoolButton", stage3), ("SeaButton", stage3) };
            foreach (var (name, panel) in buttons)
            {
                var preview = Button(name, panel, director.OnButtonClicked).gameObject.With<SelectionButtons>();
                for (int i = 0; i < fields.Length; i++) Set(preview, fields[i], videos[i]);
            }
            Button("ReturnToTitleButton", canvas, director.OnButtonClicked);
            Fill(director, "stage1Panel", stage1, "stage3Panel", stage3);
        }

        /// <summary>The objects that Challenge1, Challenge2 and Stage2 share; returns the main panel.</summary>
        static GameObject Quiz(MonoBehaviour director, Action<Button> click)
        {
            var canvas = Ui("Canvas");
            var main = Panel("MainPanel", canvas);
            var result = Panel("ResultPanel", canvas);
            var reButtons = Ui("ReButtons", result);
            var gameover = Panel("GameoverPanel", canvas, "ゲームオーバー");
            foreach (var parent in new[] { reButtons, gameover })
            {
                Button("RetryButton", parent, click);
                Button("ReturnToTitleButton", parent, click);
            }
            Fill(director,
                "mainPanel", main,
                "remainingNumOfQuestionText", Text("RemainingNumOfQuestionText", main),
                "leftButton", Button("LeftButton", main, click),
                "rightButton", Button("RightButton", main, click),
                "lives", Lives(main, false),
                "correctPanel", Panel("CorrectPanel", canvas, "せいかい！"),
                "incorrectPanel", Panel("IncorrectPanel", canvas, "ざんねん"),
                "finishedPanel", Panel("FinishedPanel", canvas, "おしまい！"),
                "resultPanel", result,
                "resultText", Text("ResultText", result, "けっか"),
                "outOf5QuestionText", Text("OutOf5QuestionText", result, "5もん ちゅう"),
                "numberOfCorrectText", Text("NumberOfCorrectText", result),
                "congratulationsText", Text("CongratulationsText", result, "ぜんもん せいかい！"),
                "regrettableText", Text("RegrettableText", result, "おしい！"),
                "reButtons", reButtons,
                "gameoverPanel", gameover,
                "confettiParticles", Go("ConfettiParticles"));
            return main;
        }

        static void Challenge1()
        {
            var director = Go("GameDirector").With<Challenge1.GameDirector>();
            var main = Quiz(director, director.OnButtonClicked);
            var canvas = main.transform.parent.gameObject;
            Button("CheckButton", Child(canvas, "IncorrectPanel"), director.OnButtonClicked);
            var checkL = Panel("CheckLPanel", canvas, "ひだりては こっち");
            var checkR = Panel("CheckRPanel", canvas, "みぎては こっち");
            Button("BackToTheGameButton", checkL, director.OnButtonClicked);
            Button("BackToTheGameButton", checkR, director.OnButtonClicked);
            var avatar = Go("Avatar");
            avatar.With<Animator>();
            Fill(director,
                "checkLPanel", checkL,
                "checkRPanel", checkR,
                "questionText", Text("QuestionText", main),
                "leftRuby", Text("LeftRuby", main, "ひだりて"),
                "rightRuby", Text("RightRuby", main, "みぎて"),
                "avatarController", avatar.With<Challenge1.AvatarController>());
            Go("SignalManager").With<Challenge1.SignalManager>("gameDirector", director, "signalText", Text("SignalText", canvas));
        }

        static void Challenge2()
        {
            var director = Go("GameDirector").With<Challenge2.GameDirector>();
            var main = Quiz(director, director.OnButtonClicked);
            var canvas = main.transform.parent.gameObject;
            var items = Go("ItemController").With<Challenge2.ItemController>("starItem", Go("StarItem"), "diaItem", Go("DiaItem"));
            Fill(director,
                "questionText", Text("QuestionText", main),
                "leftRuby", Text("LeftRuby", main, "ひだり"),
                "rightRuby", Text("RightRuby", main, "みぎ"),
                "itemController", items);
            Go("SignalManager").With<Challenge2.SignalManager>("gameDirector", director, "signalText", Text("SignalText", canvas));
        }

        static void Stage2()
        {
            var director = Go("GameDirector").With<Stage2.GameDirector>();
            var main = Quiz(director, director.OnButtonClicked);
            var canvas = main.transform.parent.gameObject;
            var question = Panel("QuestionPanel", canvas, "あいてが あげた ては どっち？");
            Button("StartButton", question, director.OnButtonClicked);
            var refAvatar = Go("RefAvatar");
            refAvatar.With<Animator>();
            refAvatar.With<Stage2.AvatarController>();
            var ownAvatar = Go("OwnAvatar");
            ownAvatar.With<Animator>();
            var signal = Go("SignalManager").With<Stage2.SignalManager>("gameDirector", director, "signalText", Text("SignalText", canvas));
            Fill(director,
                "questionPanel", question,
                "refAvatar", refAvatar,
                "ownAvatarController", ownAvatar.With<Stage2.AvatarController>(),
                "signalManager", signal);
        }

        static void Challenge3(Type directorType, Type avatarType, string side)
        {
            dynamic director = Go("GameDirector").With(directorType);
            Action<Button> click = b => director.OnButtonClicked(b);
            var avatar = Go("Avatar");
            Animator(avatar,
                new[]
                {
                    State("Wait", 3f, "Idle", ("OnWaitQuestion", 3f, 0)), State("Idle"),
                    State("Jump", 5.5f, "Idle", ("OnJumpEnd", 5.5f, 0)), State("Fall", 3f, "Idle", ("OnFallEnd", 3f, 0)),
                },
                OnTrigger("toJump", "Jump"), OnTrigger("toFall", "Fall"));
            avatar.With(avatarType, "gameDirector", (object)director);
            var chest = Go("TreasureChest");
            Animator(chest, new[] { State("Closed"), State("Open", 2f, "Opened", ("OnOpened", 0f, 0), ("OnOpened", 0.5f, 1)), State("Opened") },
                OnTrigger("open", "Open"));
            chest.With<TreasureChestController>();
            var arrows = new[] { Mesh("LeftArrow"), Mesh("RightArrow") };
            foreach (var arrow in arrows)
            {
                var pointer = arrow.With<PointerEvents>();
                pointer.enter = () => director.PointerEntered(arrow);
                pointer.exit = () => director.PointerExit();
                pointer.down = () => director.PointerDown(arrow);
            }
            var canvas = Ui("Canvas");
            var fail = Panel("FailtPanel", canvas, "ざんねん…");
            var clear = Panel("ClearPanel", canvas, "クリア！");
            foreach (var panel in new[] { fail, clear })
            {
                Button("RetryButton", panel, click);
                Button("ReturnToTitleButton", panel, click);
            }
            Fill((object)director,
                "startText", Text("StartText", canvas, $"もし たからばこが {side}に あったら {side}へ すすもう").gameObject,
                "questionText", Text("QuestionText", canvas, "たからばこは どっち？").gameObject,
                "correctPanel", Panel("CorrectPanel", canvas, "せいかい！"),
                "failtPanel", fail,
                "clearPanel", clear,
                "leftArrow", arrows[0],
                "rightArrow", arrows[1],
                "avatar", avatar,
                "treasureChestPrefab", chest);
        }

        static void Maze(bool sea)
        {
            var director = (MonoBehaviour)Go("GameDirector").With(sea ? typeof(Sea.GameDirector) : typeof(School.GameDirector));
            dynamic dynamicDirector = director;
            Action<Button> click = b => dynamicDirector.OnButtonClicked(b);

            // mapChips[i] and [i + 4] share inDirection i, with outDirection 0 and 1.
            var chips = new GameObject[8];
            for (int i = 0; i < chips.Length; i++)
            {
                chips[i] = Mesh("MapChip" + i);
                chips[i].With(sea ? typeof(Sea.MapChip) : typeof(School.MapChip), "inDirection", i % 4, "outDirection", i / 4);
                Mesh("Arrow", chips[i], active: !sea);
                chips[i].MakePrefab();
            }
            Go("MazeCreator").With(sea ? typeof(Sea.MazeCreator) : typeof(School.MazeCreator),
                "gameDirector", director, "mapChipSize", 10f, "latticeSizes", new[] { 4, 3 }, "mapChips", chips);

            var mainCamera = Go("MainCamera");
            mainCamera.tag = "MainCamera";
            mainCamera.With<Camera>();
            mainCamera.transform.position = new Vector3(0, 50, 0);
            mainCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
            var news = new[] { "N", "E", "W", "S" };
            var mainCameras = news.Select(n =>
            {
                var camera = Go("MainCamera" + n);
                camera.With<Camera>();
                Go("ConfettiParticles", camera);
                if (sea) Go("Wheel", camera);
                return camera;
            }).ToArray();
            var mapCameras = news.Select(n =>
            {
                var camera = Go("MapCamera" + n);
                camera.With<Camera>();
                return camera;
            }).ToArray();

            var canvas = Ui("Canvas");
            var start = Panel("StartPanel", canvas, sea ? "ふねで しまを めざそう" : "ともだちの まつ へやへ いこう");
            Button("ShowMapButton", start, click);
            var map = Panel("MapPanel", canvas, "ちず");
            Button("CloseMapButton", map, click);
            var mapToGame = Panel("MapToGamePanel", canvas);
            Button("StartButton", mapToGame, click);
            Button("ShowMapButton", mapToGame, click);
            var main = Panel("MainPanel", canvas, active: false);
            var lrButtons = Ui("LR_Buttons", main);
            Button("L_Button", lrButtons, click);
            Button("R_Button", lrButtons, click);
            var gameover = Panel("GameoverPanel", canvas, "ゲームオーバー");
            var clear = Panel("ClearPanel", canvas, "ゴール！");
            foreach (var panel in new[] { gameover, clear })
            {
                Button("ReturnToSelectionButton", panel, click);
                Button("ReturnToTitleButton", panel, click);
                Button("RetryButton", panel, click);
            }
            Fill(director,
                "mainPanel", main, "startPanel", start, "mapPanel", map, "mapToGamePanel", mapToGame,
                "gameoverPanel", gameover, "clearPanel", clear,
                "mainCamera", mainCamera, "mainCameras", mainCameras, "mapCameras", mapCameras,
                "startArrow", Mesh("StartArrow"), "lr_Buttons", lrButtons,
                "startText", Text("StartText", canvas, "スタート"), "goalText", Text("GoalText", canvas, "ゴール"),
                "remainingNumOfCornerText", Text("RemainingNumOfCornerText", main), "lives", Lives(main, true));

            if (sea)
            {
                var boats = Go("Boats");
                var boat = Mesh("SingleBoat", boats).With<Sea.SingleBoat>("gameDirector", director, "boats", boats);
                Fill(director, "island", Mesh("Island"), "boats", boats, "singleBoat", boat);
            }
            else
            {
                var restRooms = Mesh("RestRooms");
                var friend = Go("Friend", restRooms);
                Animator(friend, new[] { State("Idle"), State("CuteEmote", 2f, "Idle") }, OnTrigger("isCuteEmote", "CuteEmote"));
                var avatars = Go("Avatars");
                var avatar = Go("Avatar", avatars);
                Animator(avatar,
                    new[] { State("Idle"), State("Walk"), State("Disappointed", 2f, "Idle", ("OnDisappointed", 2f, 0)), State("Victory", 2f) },
                    OnTrigger("isDisappointed", "Disappointed"), OnTrigger("isVictory", "Victory"),
                    OnBool("Idle", "isWalk", true, "Walk"), OnBool("Walk", "isWalk", false, "Idle"));
                Fill(director,
                    "restRooms", restRooms, "avatars", avatars,
                    "avatarController", avatar.With<School.AvatarController>("gameDirector", director, "avatars", avatars),
                    "friendController", friend.With<School.FriendController>());
            }

            // 中断メニュー
            var pause = Go("PopInterruption").With<PopInterruption>();
            var pausePanel = Panel("InterruptionPanel", canvas, "ちゅうだん");
            Button("RestartButton", pausePanel, pause.OnButtonClicked);
            Button("ReturnToTitleButton", pausePanel, pause.OnButtonClicked);
            Button("InterruptionButton", canvas, pause.OnButtonClicked);
            Fill(pause, "interruptionPanel", pausePanel);
        }

        static void AppInfoDemo()
        {
            var canvas = Ui("Canvas");
            Go("DemoDirector").With<AppInfoManager.DemoDirector>("appInfoManager", AppInfo(canvas));
        }

        static void BarSliderDemo()
        {
            var demo = Go("DemoDirector").With<BarSlider.DemoDirector>();
            var canvas = Ui("Canvas");
            var button = Button("DwellButton", canvas, demo.OnButtonClicked);
            Ui("Slider", button.gameObject).With<Slider>();
            button.gameObject.With<BarSlider.BarSlider>();
        }
    }
}
