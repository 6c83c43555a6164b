/*
 * Plays the five-question Challenge1 and Challenge2 quizzes, picking right or wrong answers from
 * the question on screen. It checks the counters, the lives, the result texts and effects, and the
 * CSV log each play writes under the Stage1 folder. Answer ties the button choice to the question
 * side, so the tests do not depend on the order of the questions.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>Challenge1 and Challenge2.</summary>
    public class QuizTests : Play
    {
        /// <summary>Answers the question on screen, right or wrong; returns the button clicked.</summary>
        static string Answer(bool right)
        {
            // A question starting with 左 counts as a left question. A right answer clicks the
            // button on the same side, and a wrong one clicks the other side. For example, a left
            // question answered wrongly clicks RightButton.
            bool left = Text("QuestionText").StartsWith("左");
            var button = left == right ? "LeftButton" : "RightButton";
            Run("click " + button);
            return button;
        }

        [Fact]
        public void Challenge1_five_right_answers_log_a_row_each_and_give_full_marks()
        {
            Start("Challenge1");
            // The first question is answered only after this 4.6 second wait, and the opening
            // sound line must have been printed by then.
            Run("wait 4.6");
            Assert.True(Printed("SE SE/CursorMovement1+12"));
            for (int i = 0; i < 5; i++)
            {
                // The remaining counter runs from 5問 down to 1問. The ruby on the side matching the
                // question must show that hand's reading.
                Assert.Equal($"{5 - i}問", Text("RemainingNumOfQuestionText"));
                Assert.Equal(Text("QuestionText") == "左手" ? "ひだりて" : "みぎて", Text(Text("QuestionText") == "左手" ? "LeftRuby" : "RightRuby"));
                Answer(true);
                Run("wait 3");
            }
            Run("wait 8");
            Assert.Equal("5  問", Text("NumberOfCorrectText"));
            Assert.True(Shown("CongratulationsText"));
            Assert.False(Shown("RegrettableText"));
            Assert.NotNull(Find("ConfettiParticles"));
            Assert.NotNull(Find("RetryButton"));
            var log = Log("Stage1", "Challenge1");
            // A header plus one row per question gives six lines. In each row the number runs from
            // 1 to 5, the maximum is 5, and the answer equals the reference because every answer
            // is right.
            Assert.Equal("QuestionNumber,MaxNumOfQuestion,Refference,ResponseTime,Answer,Correctness", log[0]);
            Assert.Equal(6, log.Length);
            for (int i = 1; i <= 5; i++)
            {
                var row = log[i].Split(',');
                Assert.Equal(new[] { i.ToString(), "5" }, row.Take(2));
                Assert.Equal(row[2], row[4]);
                Assert.Equal("Correct", row[5]);
            }
        }

        [Fact]
        public void Challenge1_a_miss_goes_through_the_check_panel_and_four_right_gives_the_regret_text()
        {
            Start("Challenge1");
            Run("wait 4.6");
            // Read before answering, so the expected check panel matches the question that is
            // missed.
            var reference = Text("QuestionText") == "左手" ? "CheckLPanel" : "CheckRPanel";
            Answer(false);
            Run("wait 1");
            Assert.NotNull(Find("IncorrectPanel"));
            // A single miss leaves two children under Lives.
            Assert.Equal(2, Find("Lives").transform.childCount);
            Run("click CheckButton", "wait 1");
            Assert.NotNull(Find(reference));
            Run("click BackToTheGameButton", "wait 0.6");
            for (int i = 0; i < 4; i++)
            {
                Answer(true);
                Run("wait 3");
            }
            Run("wait 8");
            Assert.Equal("4  問", Text("NumberOfCorrectText"));
            Assert.True(Shown("RegrettableText"));
            Assert.False(Shown("CongratulationsText"));
            Assert.Null(Find("ConfettiParticles"));
            var log = Log("Stage1", "Challenge1");
            // The miss is logged as the first row, and four right answers follow it, again making
            // six lines.
            Assert.EndsWith("Incorrect", log[1]);
            Assert.Equal(6, log.Length);
        }

        [Fact]
        public void Challenge1_the_third_miss_ends_the_game()
        {
            Start("Challenge1");
            Run("wait 4.6");
            for (int i = 0; i < 3; i++)
            {
                Answer(false);
                Run("wait 1.5");
                // After the first two misses the check panel is opened and left. The third miss
                // must go straight to game over, with no incorrect panel and no lives left.
                if (i < 2) Run("click CheckButton", "wait 1", "click BackToTheGameButton", "wait 0.6");
            }
            Assert.NotNull(Find("GameoverPanel"));
            Assert.Null(Find("IncorrectPanel"));
            Assert.Equal(0, Find("Lives").transform.childCount);
            Assert.True(Printed("SE SE/Cheen1"));
            // Header plus the three missed questions.
            Assert.Equal(4, Log("Stage1", "Challenge1").Length);
        }

        [Fact]
        public void Challenge2_five_answers_pop_the_matching_items_and_log_a_row_each()
        {
            Start("Challenge2");
            Run("wait 4.6");
            for (int i = 0; i < 5; i++)
            {
                // A left question pops a StarItem and any other pops a DiaItem. The item must
                // exist right after the click, before any wait.
                var item = Text("QuestionText") == "左" ? "StarItem" : "DiaItem";
                Assert.Null(Find(item));
                Answer(true);
                Assert.NotNull(Find(item));
                Run("wait 2");
            }
            Run("wait 7");
            Assert.Equal("5  問", Text("NumberOfCorrectText"));
            Assert.True(Shown("CongratulationsText"));
            Assert.NotNull(Find("StarItem"));
            Assert.NotNull(Find("DiaItem"));
            var log = Log("Stage1", "Challenge2");
            Assert.Equal(6, log.Length);
            Assert.All(log.Skip(1), row => Assert.EndsWith("Correct", row));
        }

        [Fact]
        public void Challenge2_a_click_after_the_last_question_adds_no_row()
        {
            Start("Challenge2");
            Run("wait 4.6");
            for (int i = 0; i < 5; i++)
            {
                // Only the first answer is wrong, so the result is four right and the regret text.
                Answer(i != 0);
                Run("wait 2");
            }
            // An extra click after the fifth question must not add a row, so the log stays at
            // header plus five.
            Run("click LeftButton", "wait 8");
            Assert.Equal(6, Log("Stage1", "Challenge2").Length);
            Assert.True(Shown("RegrettableText"));
        }
    }
}
