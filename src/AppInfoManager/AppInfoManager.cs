/*
 * Reads a key=value build info file from streaming assets and shows the app version and build
 * number. On a fresh start it then checks connectivity, fetches the latest version from the server
 * and posts an access log. If the server's build is newer, it fills and shows the update panel and
 * starts a looping arrow tween. Init must run first, because it hides the panel and caches the
 * arrow's start height and the AudioSource that later steps use. Build numbers are yyyyMMddHHmmss
 * stamps, which is what lets them be formatted as dates and compared as numbers.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using DG.Tweening;

namespace AppInfoManager
{
    public class AppInfoManager : MonoBehaviour
    {
        // Assets
        [Header("Assets")]
        [SerializeField] private GameObject      updateCautionPanel = default;
        /// <summary>
        /// Its world Y at Init is the base of the looping arrow animation.
        /// </summary>
        [SerializeField] private GameObject      arrowImage         = default;
        [SerializeField] private TextMeshProUGUI versionNoText      = default;
        [SerializeField] private TextMeshProUGUI buildNoText        = default;
        [SerializeField] private TextMeshProUGUI curVerText         = default;
        [SerializeField] private TextMeshProUGUI newVerText         = default;
        [SerializeField] private AudioClip       audioClip          = default;

        // Parameter
        [Header("Parameter")]
        public string serverURL           = "http://203.0.113.10";
        /// <summary>
        /// Only whether the request succeeds is checked, not the status code or body.
        /// </summary>
        public string connectivityTestURL = "http://clients3.google.com/generate_204";
        /// <summary>
        /// Sent as-is, without URL escaping, in the version query and as the app_name field of the
        /// access log.
        /// </summary>
        public string appName             = "";

        private float       arrowInitPositionY;
        private AudioSource audioSource;

        /// <summary>
        /// 1024 * 1024, used to turn heap bytes into megabytes.
        /// </summary>
        private const uint Mega = 1048576;

        /// <summary>
        /// When isBooted is true, the raw build number is shown and no date formatting or network
        /// work is started.
        /// </summary>
        public void Init(bool isBooted)
        {
            updateCautionPanel.SetActive(false);

            // Must be read before StartArrowAnimation moves the arrow, since the tween target is
            // relative to this value.
            arrowInitPositionY = arrowImage.transform.position.y;

            audioSource = GetComponent<AudioSource>();

            if (File.Exists(Path.Combine(Application.streamingAssetsPath, "BuildInfo.txt")))
            {
                // Do CSV stuff
                CSVManager csvManager = new CSVManager();
                
                // Each row is used as a key at index 0 and a value at index 1, so a row with fewer
                // than two fields throws here.
                List<string[]> csvList = csvManager.CSVRead(Application.streamingAssetsPath, "BuildInfo.txt", "=");

                Dictionary<string, string> buildInfo = new Dictionary<string, string>();

                for (int i = 0; i < csvList.Count; ++i)
                {
                    // Assigning through the indexer lets a duplicate key keep its last value
                    // instead of throwing.
                    buildInfo[csvList[i][0]] = csvList[i][1];
                }

                // Get build info
                string buildNo    = buildInfo["BuildNo"];
                string platform   = buildInfo["Platform"];
                string outputPath = buildInfo["OutputPath"];

                // Output log
                Debug.Log("BuildNo : " + buildNo);
                Debug.Log("Platform : " + platform);
                Debug.Log("OutputPath : " + outputPath);

                // Set text
                versionNoText.text = "Ver " + Application.version;

                // "Unknown" marks a build with no stamp, so formatting and the server checks are
                // skipped for it.
                if (buildNo != "Unknown" && !isBooted)
                {
                    buildNoText.text = "Build No. " + SetBuildNoText(buildNo);

                    // This is the only place the network checks are started.
                    StartCoroutine(CheckInternetConnection(buildNo));
                }
                else
                {
                    buildNoText.text = "Build No. " + buildNo;
                }
            }
            else
            {
                string buildNo = "Unknown";

                Debug.Log("BuildNo : Unknown");
                Debug.Log("Platform : Unknown");
                Debug.Log("OutputPath : Unknown");

                versionNoText.text = "Ver " + Application.version;
                buildNoText.text   = "Build No. " + buildNo;
            }
        }

        /// <summary>
        /// Returns an empty string when parsing fails, so the label then ends after "Build No. ".
        /// </summary>
        private string SetBuildNoText(string buildNo)
        {
            // The stamp must be exactly 14 digits in year, month, day, hour, minute, second order;
            // any other length or character fails.
            if (DateTime.TryParseExact(buildNo, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
            {
                // Get string datetime
                string dateTimeString = parsedDate.ToString("MMM dd, yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                Debug.Log("Formatted Date: " + dateTimeString);

                return dateTimeString;
            }
            else
            {
                Debug.LogError("Invalid date format!");

                return string.Empty;
            }
        }

        /// <summary>
        /// Checks device reachability first, then waits for a short GET before starting the version
        /// fetch and the log send.
        /// </summary>
        private IEnumerator CheckInternetConnection(string buildNo)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.LogError("オフライン: インターネットに接続されていません");
                yield break;
            }

            // Check connectivity to specific URL
            using (UnityWebRequest request = UnityWebRequest.Get(connectivityTestURL))
            {
                // background processで２秒で抜ける
                request.timeout = 2;

                yield return request.SendWebRequest();

                // Handle server error
                if (request.result == UnityWebRequest.Result.Success)
                {
                    Debug.Log("オンライン: バージョン情報を取得します");

                    // サーバからバージョン取得して比較
                    StartCoroutine(GetVersionInfo(buildNo));

                    Debug.Log("オンライン: アクセスログを送信します");

                    StartCoroutine(SendLogStamp(buildNo));
                }
                else
                {
                    Debug.LogError("オフライン: ネットワーク接続を確認してください");
                }
            }
        }

        /// <summary>
        /// Expects JSON with version and build fields. The fixed-width stamp puts the most
        /// significant field first, so a later build is always the larger number.
        /// </summary>
        private IEnumerator GetVersionInfo(string buildNo)
        {
            string url = serverURL + "/api/version?name=" + appName;

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    // APIのレスポンス内容をVersionDataオブジェクトに変換
                    VersionData data = JsonUtility.FromJson<VersionData>(request.downloadHandler.text);

                    Debug.Log("バージョン: " + data.version);
                    Debug.Log("ビルド番号: " + data.build);

                    // long.Parse throws FormatException if either stamp is not numeric, which ends
                    // the coroutine before the panel is touched.
                    Debug.Log("Current: " + long.Parse(buildNo) + ": Latest: " + long.Parse(data.build));

                    // An equal or newer local build counts as current.
                    if (long.Parse(buildNo) >= long.Parse(data.build))
                    {
                        Debug.Log("This app is the latest verison.");
                        updateCautionPanel.SetActive(false);
                    }
                    else
                    {
                        Debug.Log("This app is the old verison.");

                        string curBuildNo = SetBuildNoText(buildNo);
                        curVerText.text = "現在のバージョン " + "Ver " + Application.version + " Build No. " + curBuildNo;

                        string newBuildNo = SetBuildNoText(data.build);
                        newVerText.text = "新しいバージョン " + "Ver " + data.version + " Build No. " + newBuildNo;

                        updateCautionPanel.SetActive(true);

                        StartArrowAnimation();
                    }
                }
                else
                {
                    Debug.LogError("エラー: " + request.responseCode + " - " + request.error);
                }
            }
        }

        private IEnumerator SendLogStamp(string buildNo)
        {
            // アクセスログ送信
            string url = serverURL + "/access_infos";

            var body = new Dictionary<string, string>
            {
                // アプリケーション情報
                { "app_name"    , appName },
                { "app_version" , Application.version},
                { "build_no"    , buildNo},

                // PC情報
                { "user_name"         , Environment.UserName},
                { "width"             , Screen.width.ToString()},
                { "height"            , Screen.height.ToString()},
                { "computer_name"     , Environment.MachineName},
                { "os"                , SystemInfo.operatingSystem},
                { "cpu"               , SystemInfo.processorType},
                { "cpu_architecture"  , Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE")},
                { "gpu"               , SystemInfo.graphicsDeviceName},
                { "gpu_api"           , SystemInfo.graphicsDeviceType.ToString()},
                { "memory"            , string.Format("{0}MB", SystemInfo.systemMemorySize)},
                { "memory_usage"      , string.Format("{0:0.00}MB", UnityEngine.Profiling.Profiler.usedHeapSizeLong / (float)Mega)},
                { "fps"               , GetRefreshRate().ToString()},
            };

            WWWForm form = new WWWForm();

            foreach (var t in body)
            {
                form.AddField(t.Key, t.Value);
            }

            using (UnityWebRequest request = UnityWebRequest.Post(url, form))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("エラー: " + request.error);
                }
                else
                {
                    Debug.Log("送信成功: " + request.downloadHandler.text);
                }
            }
        }

        /// <summary>
        /// Divides the refresh ratio's numerator by its denominator. For example, 60000 / 1001
        /// gives about 59.94 Hz. The float cast avoids integer division, which would give 59.
        /// </summary>
        private float GetRefreshRate()
        {
            Resolution currentResolution = Screen.currentResolution;

            // Calculate refresh rate
            return (float)currentResolution.refreshRateRatio.numerator / currentResolution.refreshRateRatio.denominator;
        }

        /// <summary>
        /// Matches on the button's GameObject name and ignores every other button. The button is
        /// disabled after closing the panel.
        /// </summary>
        public void OnButtonClicked(Button button)
        {
            if (button.name == "OKButton")
            {
                // OKボタンを押した時は警告メッセージを閉じる
                audioSource.PlayOneShot(audioClip);
                updateCautionPanel.SetActive(false);
                button.interactable = false;
            }
        }

        private void StartArrowAnimation()
        {
            // Moves the arrow 100 world units up over one second and loops forever, restarting
            // from the base each time. SetLink kills the tween when the arrow GameObject is
            // destroyed.
            arrowImage.transform.DOMoveY(arrowInitPositionY + 100f, 1f).SetLoops(-1).SetLink(arrowImage);
        }
    }
}
