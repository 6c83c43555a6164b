/*
 * Drives the menus end to end through the scripted host. A name typed on NameEntry is carried by
 * each scene's director into the title, stage selection, the stage scenes and back again, together
 * with the log folder the title builds from it. Each test starts a scene through Play's Start,
 * feeds click, type, enter, exit and wait commands, and checks the active scene name, which
 * objects exist, director fields and the printed audio lines. Each navigating click is followed by
 * a 1.1 second wait before the next scene's director is looked up.
 */
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Name entry, title hub, stage selection and the pause menu.</summary>
    public class NavigationTests : Play
    {
        [Fact]
        public void A_typed_name_goes_to_the_title_with_its_log_folder()
        {
            Start("NameEntry");
            Run("type NameInputField taro");
            // Printed compares whole output lines, so typing must print exactly this sound effect
            // line.
            Assert.True(Printed("SE SE/CursorMovement2"));
            Run("click GoToTitleButton", "wait 1.1");
            var title = Director<TitleDirector>("TitleDirector");
            Assert.Equal("taro", title.userName);
            // The path must end in Log/<name>_ plus eight and six digits and sit in the Log folder
            // beside Play's fresh data folder. It is therefore built from Application.dataPath.
            Assert.Matches(@"/Log/taro_\d{8}_\d{6}$", title.logPath);
            Assert.StartsWith(dataDir + "/../Log/", title.logPath);
        }

        [Fact]
        public void An_empty_name_shows_the_error_and_exit_asks_first()
        {
            Start("NameEntry");
            // With no name typed, the click must leave the scene on NameEntry and raise the error
            // panel instead.
            Run("click GoToTitleButton", "wait 1.1");
            Assert.NotNull(Find("ErrorPanel"));
            Assert.Equal("NameEntry", SceneManager.GetActiveScene().name);
            Run("click ErrorPanelCloseButton");
            Assert.Null(Find("ErrorPanel"));

            // Exit asks first: No closes the panel without requesting quit, and only Yes sets
            // PlayerLoop.QuitRequested.
            Run("click ExitButton");
            Assert.NotNull(Find("ExitPanel"));
            Run("click ExitNoButton");
            Assert.Null(Find("ExitPanel"));
            Assert.False(PlayerLoop.QuitRequested);
            Run("click ExitButton", "click ExitYesButton");
            Assert.True(PlayerLoop.QuitRequested);
        }

        [Fact]
        public void The_title_opens_each_stage_with_the_name_and_keeps_the_music()
        {
            Start("NameEntry");
            Run("type NameInputField taro", "click GoToTitleButton", "wait 1.1");
            // Kept so later scenes can be checked for the same path rather than a newly built one.
            var logPath = Director<TitleDirector>("TitleDirector").logPath;

            Run("click Stage1Button", "wait 1.1");
            var selection = Director<SelectionDirector>("SelectionDirector");
            // One tuple assertion checks name, path and stage number together. The stage number
            // decides which stage panel appears.
            Assert.Equal(("taro", logPath, 1), (selection.userName, selection.logPath, selection.stageNum));
            Assert.NotNull(Find("Stage1Panel"));
            Assert.Null(Find("Stage3Panel"));

            Run("click ReturnToTitleButton", "wait 1.1", "click Stage3Button", "wait 1.1");
            Assert.NotNull(Find("Stage3Panel"));
            Assert.Null(Find("Stage1Panel"));
            // After two trips through the title, only one music start line has been printed, and
            // the music is still playing. The track is kept rather than restarted.
            Assert.Single(PlayerLoop.Output, line => line.StartsWith("BGM BGM/"));
            Assert.True(AudioManager.BGMManager.Instance.IsPlaying());

            Run("click ReturnToTitleButton", "wait 1.1", "click Stage2Button", "wait 1.1");
            Assert.Equal("Stage2", SceneManager.GetActiveScene().name);
            // Here the Stage2 button loads the Stage2 scene directly, and its GameDirector must
            // get the same log path.
            Assert.Equal(logPath, Director<Stage2.GameDirector>().logPath);
        }

        /// <summary>
        /// Each row gives the selection button, the title stage button that leads to it and the
        /// prefix the loaded scene's name must start with.
        /// </summary>
        [Theory]
        [InlineData("Challenge1Button", 1, "Challenge1")]
        [InlineData("Challenge2Button", 1, "Challenge2")]
        [InlineData("Challenge3Button", 1, "Challenge3")]
        [InlineData("SchoolButton", 3, "School")]
        [InlineData("SeaButton", 3, "Sea")]
        public void Selection_loads_each_stage_with_the_name_and_path(string button, int stage, string scene)
        {
            Start("NameEntry");
            Run("type NameInputField taro", "click GoToTitleButton", "wait 1.1", $"click Stage{stage}Button", "wait 1.1");
            Run("click " + button, "wait 1.1");
            Assert.StartsWith(scene, SceneManager.GetActiveScene().name);
            // Each scene has its own GameDirector class, so the component is matched by type name.
            // userName and logPath are read through dynamic.
            var director = Find("GameDirector").GetComponents<MonoBehaviour>().Single(c => c.GetType().Name == "GameDirector");
            Assert.Equal("taro", (string)((dynamic)director).userName);
            // Loading a stage must create a Stage1 or Stage3 subfolder under the log path, chosen
            // by the stage number.
            Assert.True(Directory.Exists(Path.Combine(((dynamic)director).logPath, stage == 1 ? "Stage1" : "Stage3")));
        }

        [Fact]
        public void Selection_previews_one_stage_and_shows_no_panel_for_other_stage_numbers()
        {
            Start("Selection");
            // enter shows a button's preview video and removes the previous one, and exit removes
            // the current one.
            Run("enter Challenge2Button");
            Assert.NotNull(Find("Challenge2Video"));
            Run("enter Challenge3Button");
            Assert.Null(Find("Challenge2Video"));
            Assert.NotNull(Find("Challenge3Video"));
            Run("exit Challenge3Button");
            Assert.Null(Find("Challenge3Video"));

            // The player is reset and the scenes are registered again so Selection can be loaded
            // directly. Its stageNum is set to 2 before any wait runs. No stage panel should
            // appear for 2, yet the menu music still starts.
            PlayerLoop.Reset();
            Scenes.Register();
            SceneManager.LoadScene("Selection");
            Director<SelectionDirector>("SelectionDirector").stageNum = 2;
            Run("wait 0.1");
            Assert.Null(Find("Stage1Panel"));
            Assert.Null(Find("Stage3Panel"));
            Assert.True(Printed("BGM BGM/maou_bgm_acoustic50"));
        }

        [Fact]
        public void The_pause_menu_stops_time_resumes_and_returns_to_the_title()
        {
            Start("School");
            // School is started without NameEntry, so the name is set by hand. It must reach the
            // title at the end.
            Director<School.GameDirector>().userName = "taro";
            // The map is opened and closed before Start begins play, and the short wait gives the
            // avatars time to move.
            Run("click ShowMapButton", "click CloseMapButton", "click StartButton", "wait 0.5");
            var avatars = Find("Avatars").transform;
            Run("click InterruptionButton");
            Assert.NotNull(Find("InterruptionPanel"));
            // While paused, the avatars must stay put for two seconds. After Restart they must
            // have moved.
            var before = avatars.position;
            Run("wait 2");
            Assert.Equal(before, avatars.position);
            Run("click RestartButton", "wait 0.5");
            Assert.Null(Find("InterruptionPanel"));
            Assert.NotEqual(before, avatars.position);

            Run("click InterruptionButton", "click ReturnToTitleButton");
            // Leaving a paused game for the title must set timeScale back to 1 at once and fade
            // out the stage music.
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Printed("BGM fade out BGM/HighSchoolClassroom"));
            Run("wait 1.1");
            Assert.Equal("taro", Director<TitleDirector>("TitleDirector").userName);
        }
    }
}
