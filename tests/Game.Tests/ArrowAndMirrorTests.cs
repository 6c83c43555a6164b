/*
 * Plays the Challenge3 arrow scenes and the Stage2 raised-hand game through the Play harness. Each
 * test scripts Run commands (wait, enter, exit, click), then checks found objects, printed sound
 * effects and the CSV rows returned by Log, where row 0 is the header. The arrow tests check hover
 * and click colours, the avatar's final heading, which panel appears and the logged row. The
 * Stage2 tests answer by reading the reference avatar's Animator, then count rows and remaining
 * lives.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Challenge3L, Challenge3R and Stage2.</summary>
    public class ArrowAndMirrorTests : Play
    {
        /// <summary>
        /// Reads the material colour, which the tests expect to be yellow on hover, white after
        /// exit and red after a click.
        /// </summary>
        static Color ArrowColor(string name) => Find(name).GetComponent<Renderer>().material.color;

        [Theory]
        [InlineData("Challenge3L", "LeftArrow", "Left", 300f)]
        [InlineData("Challenge3R", "RightArrow", "Right", 120f)]
        public void The_correct_arrow_jumps_opens_the_chest_and_clears(string scene, string arrow, string side, float heading)
        {
            Start(scene);
            // The avatar starts turned 30 degrees; the answer turns it 90 degrees from there.
            Find("Avatar").transform.rotation = Quaternion.Euler(0, 30, 0);
            // 3.1 seconds brings up the start text, and 1.5 more the question, before an arrow can
            // be entered.
            Run("wait 3.1");
            Assert.NotNull(Find("StartText"));
            Run("wait 1.5");
            Assert.NotNull(Find("QuestionText"));
            Run("enter " + arrow);
            Assert.Equal(Color.yellow, ArrowColor(arrow));
            Run("exit " + arrow);
            Assert.Equal(Color.white, ArrowColor(arrow));

            Run("click " + arrow);
            Assert.Equal(Color.red, ArrowColor(arrow));
            Run("wait 4.6");
            Assert.NotNull(Find("CorrectPanel"));
            Assert.True(Printed("SE SE/Nyu2"));
            Assert.True(Printed("SE SE/OpenTheTreasureChest"));
            // From the 30 degree start, left gives 30 − 90 = −60, read back as 300, and right
            // gives 30 + 90 = 120; both are compared to one decimal place.
            Assert.Equal(heading, Find("Avatar").transform.eulerAngles.y, 1);
            Run("wait 1.5");
            Assert.NotNull(Find("ClearPanel"));
            Assert.Null(Find("FailtPanel"));
            // Column 3 is dropped before comparing, leaving question number, question count, the
            // two side columns and correctness; the dropped value is not checked.
            Assert.Equal(new[] { "1", "1", side, side, "Correct" }, Log("Stage1", scene)[1].Split(',').Where((_, i) => i != 3));
        }

        [Fact]
        public void The_wrong_arrow_falls_and_fails()
        {
            Start("Challenge3L");
            Find("Avatar").transform.rotation = Quaternion.Euler(0, 30, 0);
            Run("wait 4.6", "click RightArrow", "wait 3.6");
            Assert.NotNull(Find("FailtPanel"));
            Assert.Null(Find("ClearPanel"));
            Assert.False(Printed("SE SE/OpenTheTreasureChest"));
            // A wrong click still turns the avatar, here to the right-arrow heading of 120.
            Assert.Equal(120f, Find("Avatar").transform.eulerAngles.y, 1);
            Assert.EndsWith("Right,Incorrect", Log("Stage1", "Challenge3L")[1]);
            Run("click RetryButton", "wait 1.1");
            // Only the Challenge3 prefix is checked, so a retry that lands on either the L or the
            // R scene passes.
            Assert.StartsWith("Challenge3", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Theory]
        [InlineData("Challenge3L", "LeftArrow", "RightArrow")]
        [InlineData("Challenge3R", "RightArrow", "LeftArrow")]
        public void A_second_click_before_the_arrows_hide_is_not_taken(string scene, string arrow, string other)
        {
            Start(scene);
            // The second click comes 0.2 seconds after the first, while the arrows are still
            // shown, and must be ignored.
            Run("wait 4.6", "click " + arrow, "wait 0.2", "click " + other, "wait 7");
            Assert.NotNull(Find("ClearPanel"));
            Assert.Null(Find("FailtPanel"));
            var log = Log("Stage1", scene);
            // One header and one six-field data row show that only the first click was recorded.
            Assert.Equal(2, log.Length);
            Assert.Equal(6, log[1].Split(',').Length);
        }

        /// <summary>Answers the reference avatar's raised hand, right or wrong.</summary>
        static void Answer(bool right)
        {
            bool left = Find("RefAvatar").GetComponent<Animator>().GetBool("isRaiseHand_L");
            // When left equals right, the left button is clicked: a right answer picks the raised
            // hand's side and a wrong one the other side. The 3.6 second wait brings up the next
            // question.
            Run("click " + (left == right ? "LeftButton" : "RightButton"), "wait 3.6");
        }

        [Fact]
        public void Stage2_five_answers_log_a_row_each_and_score()
        {
            Start("Stage2");
            Run("wait 1");
            Assert.Equal("", Text("SignalText"));
            Run("click StartButton");
            Assert.Null(Find("QuestionPanel"));
            Run("wait 4.6");
            Assert.True(Printed("SE SE/CursorMovement1+12"));
            for (int i = 0; i < 5; i++) Answer(true);
            // The extra wait lets the result screen appear after the fifth answer.
            Run("wait 8");
            Assert.Equal("5  問", Text("NumberOfCorrectText"));
            Assert.True(Shown("CongratulationsText"));
            var log = Log("Stage2", "Stage2");
            Assert.Equal(6, log.Length);
            // With every answer right, columns 2 and 4 match in each data row.
            Assert.All(log.Skip(1), row => Assert.Equal(row.Split(',')[2], row.Split(',')[4]));
        }

        [Fact]
        public void Stage2_the_third_miss_ends_the_game()
        {
            Start("Stage2");
            Run("click StartButton", "wait 4.6");
            for (int i = 0; i < 3; i++) Answer(false);
            Assert.NotNull(Find("GameoverPanel"));
            // The third miss leaves the Lives container with no children.
            Assert.Equal(0, Find("Lives").transform.childCount);
            Assert.Null(Find("ResultPanel"));
            // Header plus one row for each of the three answers.
            Assert.Equal(4, Log("Stage2", "Stage2").Length);
        }
    }
}
