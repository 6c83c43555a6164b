/*
 * Plays the School and Sea maze scenes, where the route is a chain of MapChip corners and the
 * player turns left or right at each. Route reads the chips' positions and directions through
 * dynamic access, and Steps turns a compass index into a 10-unit move. Together they let the tests
 * predict where the mover stands at each corner, which button is right, and how consecutive chips
 * must join. Until polls in 0.1 second waits because the turn buttons appear when movement reaches
 * a corner, not after a fixed delay. Each test passes a seed to Start along with the scene.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>School and Sea mazes and the maze maker they rest on.</summary>
    public class MazeTests : Play
    {
        /// <summary>
        /// Sea places its chips under RocksContainer, School under WallsContainer.
        /// </summary>
        static string Container(string scene) => scene == "Sea" ? "RocksContainer" : "WallsContainer";

        /// <summary>The placed chips in route order, with their (in, out) directions.</summary>
        static (Vector3 position, int inDirection, int outDirection)[] Route(string scene) =>
            Find(Container(scene)).transform.Cast<Transform>().Select(t =>
            {
                // MapChip is found by type name and read through dynamic; Single requires exactly
                // one such component per child.
                dynamic chip = t.gameObject.GetComponents<MonoBehaviour>().Single(c => c.GetType().Name == "MapChip");
                return (t.position, (int)chip.inDirection, (int)chip.outDirection);
            }).ToArray();

        /// <summary>One chip toward direction 0 to 3 (N, E, W, S).</summary>
        static readonly Vector3[] Steps = { new Vector3(0, 0, 10), new Vector3(10, 0, 0), new Vector3(-10, 0, 0), new Vector3(0, 0, -10) };

        /// <summary>
        /// Polls in 0.1 second steps up to the limit (20 seconds by default), then asserts, so a
        /// timeout fails the test instead of passing quietly.
        /// </summary>
        static void Until(Func<bool> done, float seconds = 20)
        {
            for (float t = 0; t < seconds && !done(); t += 0.1f) Run("wait 0.1");
            Assert.True(done());
        }

        /// <summary>
        /// outDirection is a turn index of 0 or 1: 0 is answered with the left button, anything
        /// else with the right.
        /// </summary>
        static void Turn(int direction) => Run(direction == 0 ? "click L_Button" : "click R_Button");

        static void StartMaze(string scene, int seed)
        {
            Start(scene, seed);
            // The start arrow is still hidden 0.2 seconds after the map opens and shown by 0.7
            // seconds.
            Run("click ShowMapButton", "wait 0.2");
            Assert.False(Find("StartArrow").GetComponent<Renderer>().enabled);
            Run("wait 0.5");
            Assert.True(Find("StartArrow").GetComponent<Renderer>().enabled);
            Run("click CloseMapButton", "click StartButton");
            // The turn buttons appearing marks the mover's arrival at the first corner.
            Until(() => Find("L_Button") != null);
        }

        [Theory]
        [InlineData("School")]
        [InlineData("Sea")]
        public void Following_the_route_reaches_the_goal_with_a_correct_row_per_corner(string scene)
        {
            StartMaze(scene, 3);
            var route = Route(scene);
            // The remaining-corners label starts at the number of chips on the route.
            Assert.Equal($"のこり\n{route.Length}回", Text("RemainingNumOfCornerText"));
            var mover = Find(scene == "Sea" ? "Boats" : "Avatars").transform;
            foreach (var chip in route)
            {
                Until(() => Find("L_Button") != null || Find("ClearPanel") != null);
                // The buttons show with the mover on the lane into the corner, 0.275 chip (Sea) or 0.1 chip (School) before its centre.
                Assert.InRange((mover.position - chip.position - (scene == "Sea" ? 0.275f : 0.1f) * Steps[chip.inDirection]).magnitude, 0f, 0.5f);
                // The chip's own out direction is the correct turn at every corner.
                Turn(chip.outDirection);
            }
            Until(() => Find("ClearPanel") != null);
            // The mover must end within 3 units of the goal object.
            Assert.InRange((mover.position - Find(scene == "Sea" ? "Island" : "RestRooms").transform.position).magnitude, 0f, 3f);
            Assert.True(Printed("SE SE/CheersAndApplause"));
            Assert.NotNull(Find("ConfettiParticles"));
            if (scene == "School") Assert.Equal("CuteEmote", Find("Friend").GetComponent<Animator>().CurrentState);
            var log = Log("Stage3", scene);
            Assert.Equal("QuestionNumber,MaxNumOfQuestion,CameraDirection,NEWS,Refference,ResponseTime,Answer,Correctness", log[0]);
            Assert.Equal(route.Length + 1, log.Length);
            // Columns 4 and 6, Refference and Answer, agree in every row.
            Assert.All(log.Skip(1), row => Assert.Equal(row.Split(',')[4], row.Split(',')[6]));
            Assert.All(log.Skip(1), row => Assert.EndsWith(",Correct", row));

            Run("click ReturnToSelectionButton", "wait 1.1");
            Assert.NotNull(Find("Stage3Panel"));
        }

        [Theory]
        [InlineData("School")]
        [InlineData("Sea")]
        public void A_wrong_turn_costs_a_life_and_the_third_ends_the_game(string scene)
        {
            StartMaze(scene, 5);
            var first = Route(scene)[0];
            // 1 − out swaps 0 and 1, so this is the wrong button at the first corner. After each
            // miss the buttons are expected back at the same corner, so the same wrong turn costs
            // each life.
            Turn(1 - first.outDirection);
            Until(() => Find("L_Button") != null);
            // One miss leaves two lives; the third miss ends the game.
            Assert.Equal(2, Find("Lives").transform.childCount);
            Assert.True(Printed(scene == "Sea" ? "SE SE/Explosion2" : "がっくり！"));
            Turn(1 - first.outDirection);
            Until(() => Find("L_Button") != null);
            Turn(1 - first.outDirection);
            Until(() => Find("GameoverPanel") != null);
            Assert.True(Printed("SE SE/Cheen1"));
            // Column 7 is Correctness, one Incorrect row per miss.
            Assert.Equal(new[] { "Incorrect", "Incorrect", "Incorrect" }, Log("Stage3", scene).Skip(1).Select(r => r.Split(',')[7]));
            Run("click RetryButton", "wait 1.1");
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
        }

        [Theory]
        [InlineData("School")]
        [InlineData("Sea")]
        public void The_maze_stays_on_the_lattice_fills_each_cell_once_and_its_chips_join(string scene)
        {
            // exits[in, out] gives the compass index (0 N, 1 E, 2 W, 3 S) that a chip entered from
            // side in leaves by after turn out. For example, in 0 with out 0 gives 1, east.
            var exits = new[,] { { 1, 2 }, { 3, 0 }, { 0, 3 }, { 2, 1 } };
            for (int seed = 1; seed <= 30; seed++)
            {
                Start(scene, seed);
                var route = Route(scene);
                Assert.NotEmpty(route);
                // No two chips share an x, z cell.
                Assert.Equal(route.Length, route.Select(c => (c.position.x, c.position.z)).Distinct().Count());
                // Every chip lies within |x| ≤ 15 and |z| ≤ 10.
                Assert.All(route, c => Assert.True(Math.Abs(c.position.x) <= 15 && Math.Abs(c.position.z) <= 10));
                for (int i = 1; i < route.Length; i++)
                {
                    int exit = exits[route[i - 1].inDirection, route[i - 1].outDirection];
                    // The next chip is one 10-unit step toward the exit. It is entered from the
                    // opposite side, because 3 − exit pairs N with S and E with W. For example,
                    // exit 1 adds 10 to x and gives in 2.
                    Assert.Equal(route[i - 1].position + Steps[exit], route[i].position);
                    Assert.Equal(3 - exit, route[i].inDirection);
                }
            }
        }
    }
}
