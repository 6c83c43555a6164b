/*
 * Runs the version server in-process on a loopback port and points Host.ServerUrl at it. Each test
 * then drives a scene that shows the app's version and build, checks the build against the
 * server's entry for "Program" and posts an access record. Before starting a scene, a test writes
 * BuildInfo.txt into the Play data directory. It then checks the shown texts, the printed output
 * and the server's access_log.jsonl. The constructor must have the server listening before any
 * scene starts, and Dispose stops it and deletes its directory before the base cleanup runs.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Version display, update check and access log, with the version server on a free loopback port.</summary>
    public class AppInfoTests : Play
    {
        /// <summary>
        /// A new directory per test instance, and xUnit builds a new instance for each test, so
        /// versions.json and access_log.jsonl never carry over between tests.
        /// </summary>
        readonly string serverDir = Path.Combine(Path.GetTempPath(), "version-server-" + Guid.NewGuid().ToString("N"));
        readonly WebApplication server;

        public AppInfoTests()
        {
            Directory.CreateDirectory(serverDir);
            // The server knows only the name "Program". Its build is newer than the one the
            // older-build test writes and equal to the one the demo test writes, and that
            // comparison decides whether the update panel appears.
            File.WriteAllText(Path.Combine(serverDir, "versions.json"), "{\"Program\": {\"version\": \"1.1.0\", \"build\": \"20261201120000\"}}");
            // Port 0 lets the OS pick a free port, so the real address is only known once
            // StartAsync has bound it, which is why Urls is read afterwards.
            server = VersionServer.Server.Create(new[] { "--urls", "http://127.0.0.1:0" }, serverDir);
            // Blocks until the server is listening, so the first scene's request cannot race its
            // startup.
            server.StartAsync().GetAwaiter().GetResult();
            Host.ServerUrl = server.Urls.First();
        }

        /// <summary>
        /// Writes the key=value lines the app reads. Only BuildNo varies between tests, and not
        /// calling this is how the no-build-info case is set up.
        /// </summary>
        void BuildInfo(string buildNo)
        {
            Directory.CreateDirectory(Path.Combine(dataDir, "StreamingAssets"));
            File.WriteAllText(Path.Combine(dataDir, "StreamingAssets", "BuildInfo.txt"), $"BuildNo={buildNo}\nPlatform=StandaloneWindows64\nOutputPath=Builds/Program\n");
        }

        /// <summary>
        /// The server creates this file on its first POST to /access_infos, so its absence means no
        /// access record was sent.
        /// </summary>
        string AccessLog => Path.Combine(serverDir, "access_log.jsonl");

        [Fact]
        public void An_older_build_shows_its_version_the_update_panel_and_sends_the_access_log()
        {
            BuildInfo("20261101093000");
            Start("NameEntry");
            Run("wait 0.1");
            Assert.Equal("Ver 1.0.0", Text("VersionNoText"));
            // The fourteen-digit yyyyMMddHHmmss build number is expected back as MMM dd, yyyy
            // HH:mm:ss.
            Assert.Equal("Build No. Nov 01, 2026 09:30:00", Text("BuildNoText"));
            Assert.Equal("現在のバージョン Ver 1.0.0 Build No. Nov 01, 2026 09:30:00", Text("CurVerText"));
            Assert.Equal("新しいバージョン Ver 1.1.0 Build No. Dec 01, 2026 12:00:00", Text("NewVerText"));
            var arrow = Find("ArrowImage").transform;
            Run("wait 0.5");
            // After a further half second the arrow is expected above y 10, so its motion is
            // running.
            Assert.True(arrow.position.y > 10f);

            // Single also asserts that exactly one record was posted.
            var record = File.ReadAllLines(AccessLog).Single();
            Assert.Contains("\"app_name\":\"Program\"", record);
            Assert.Contains("\"build_no\":\"20261101093000\"", record);

            // The button is fetched before the click because the panel is gone afterwards and Find
            // then returns null.
            var ok = Find("OKButton").GetComponent<UnityEngine.UI.Button>();
            Run("click OKButton");
            Assert.True(Printed("SE AppInfoManager/OK"));
            Assert.Null(Find("UpdateCautionPanel"));
            Assert.False(ok.interactable);
        }

        [Fact]
        public void The_demo_with_the_same_build_as_the_server_shows_no_panel()
        {
            BuildInfo("20261201120000");
            Start("AppInfoDemo");
            Run("wait 0.1");
            Assert.True(Printed("This app is the latest verison."));
            Assert.Null(Find("UpdateCautionPanel"));
            // Even with a matching build, exactly one access record is still posted.
            Assert.Single(File.ReadAllLines(AccessLog));
        }

        [Fact]
        public void Without_build_info_or_when_booted_no_request_is_made()
        {
            Start("NameEntry");
            Assert.Equal("Build No. Unknown", Text("BuildNoText"));

            BuildInfo("20261101093000");
            // A fresh player loop and scene registration let the second load start clean with the
            // build info now written. isBooted is set before any wait, so the director runs with
            // it already true.
            PlayerLoop.Reset();
            Scenes.Register();
            SceneManager.LoadScene("AppInfoDemo");
            Director<AppInfoManager.DemoDirector>("DemoDirector").isBooted = true;
            Run("wait 0.5");
            Assert.Equal("Build No. 20261101093000", Text("BuildNoText"));
            Assert.False(File.Exists(AccessLog));
            Assert.Null(Find("UpdateCautionPanel"));
        }

        [Fact]
        public void A_bad_build_number_leaves_the_date_blank()
        {
            // Not fourteen digits, so the date cannot be parsed: the label keeps its prefix with
            // an empty date and an error is printed.
            BuildInfo("2026-11-01");
            Start("NameEntry");
            Assert.Equal("Build No. ", Text("BuildNoText"));
            Assert.True(Printed("[Error] Invalid date format!"));
            Assert.Null(Find("UpdateCautionPanel"));
        }

        [Fact]
        public void With_the_server_down_an_error_is_printed_and_no_panel_shown()
        {
            BuildInfo("20261101093000");
            // Overrides the URL set by the constructor so the version request fails and the
            // offline error path runs.
            Host.ServerUrl = "http://127.0.0.1:9";
            Start("NameEntry");
            Run("wait 0.1");
            Assert.True(Printed("[Error] オフライン: ネットワーク接続を確認してください"));
            Assert.Null(Find("UpdateCautionPanel"));
        }

        public override void Dispose()
        {
            // Stops the server before deleting its directory, so no append to the log is under way
            // during the delete.
            server.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(serverDir, true);
            base.Dispose();
        }
    }
}
