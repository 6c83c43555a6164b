/*
 * Base class for the scene tests. Each test instance gets its own temporary data folder, which
 * Application.dataPath points to and Dispose deletes. Static helpers start a scene with a fixed
 * random seed, run host commands and read back objects, texts, printed lines and CSV logs. Test
 * parallelization is disabled, since Application.dataPath and the player loop are shared statics.
 */
using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Starts a scene in the player with a fresh data folder, and reads what it printed and logged.</summary>
    public abstract class Play : IDisposable
    {
        /// <summary>
        /// The GUID-named parent holds Assets, so the game's ../Log folder also lands inside it and
        /// is deleted with it.
        /// </summary>
        protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"), "Assets");

        protected Play()
        {
            Directory.CreateDirectory(dataDir);
            Application.dataPath = dataDir;
        }

        protected static void Start(string scene, int seed = 1)
        {
            // Seeding before the scene starts makes the random choices the same on every run, with
            // seed 1 unless given.
            UnityEngine.Random.InitState(seed);
            Host.Start(scene);
        }

        protected static void Run(params string[] commands)
        {
            foreach (var command in commands) Host.Execute(command);
        }

        protected static GameObject Find(string name) => GameObject.Find(name);

        protected static bool Printed(string line) => PlayerLoop.Output.Contains(line);

        protected static string Text(string name) => Find(name).GetComponent<TMPro.TMP_Text>().text;

        /// <summary>
        /// Gives false instead of throwing when no object has that name.
        /// </summary>
        protected static bool Shown(string name) => Find(name)?.GetComponent<TMPro.TMP_Text>().enabled == true;

        protected static T Director<T>(string name = "GameDirector") where T : Component => GameObject.Find(name).GetComponent<T>();

        /// <summary>The CSV lines of the one log the play wrote under Log/&lt;folder&gt;/&lt;stage&gt;.</summary>
        protected string[] Log(string stage, string prefix)
        {
            // Searches every folder below Log for prefix_*.csv and keeps only files whose parent
            // folder is the stage name, such as Log/taro_…/Stage1/Challenge1_….csv. Exactly one
            // must match.
            var files = Directory.GetFiles(Path.Combine(dataDir, "..", "Log"), prefix + "_*.csv", SearchOption.AllDirectories)
                .Where(f => Path.GetFileName(Path.GetDirectoryName(f)) == stage).ToArray();
            Assert.Single(files);
            return File.ReadAllLines(files[0]);
        }

        /// <summary>
        /// Deleting the GUID parent removes both Assets and Log.
        /// </summary>
        public virtual void Dispose() => Directory.Delete(Path.GetDirectoryName(dataDir), true);
    }
}
