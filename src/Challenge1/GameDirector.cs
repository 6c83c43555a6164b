/*
 * Runs a left/right hand quiz and logs each answer as a CSV row. Start hides the result panels,
 * resolves the log folder and writes the header row. The countdown then calls OnCountDownEnded,
 * and SetQuestion picks a random side and starts the response timer. OnButtonClicked dispatches on
 * button names: an answer records the time, the choice and its correctness, saves one row, and
 * schedules either the correct panel or the loss of a life. The check and back buttons show the
 * avatar's hand and resume play. When the remaining count reaches zero, CheckEnd plays the result
 * sequence; running out of misses shows game over instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using AudioManager;

namespace Challenge1
{
    public class GameDirector : MonoBehaviour
    {
        /// <summary>
        /// Start hides most of these, so each appears only when the answer flow or the result
        /// coroutine turns it on.
        /// </summary>
        [Header("Assets")][SerializeField] private GameObject mainPanel;
        [SerializeField] private GameObject correctPanel;
        [SerializeField] private GameObject incorrectPanel;
        [SerializeField] private GameObject checkLPanel;
        [SerializeField] private GameObject checkRPanel;
        [SerializeField] private GameObject finishedPanel;
        [SerializeField] private GameObject resultPanel;
        [SerializeField] private GameObject gameoverPanel;
        [SerializeField] private GameObject confettiParticles;
        [SerializeField] private GameObject lives;
        [SerializeField] private Button leftButton;
        [SerializeField] private Button rightButton;
        
        [SerializeField] private TextMeshProUGUI leftRuby;
        [SerializeField] private TextMeshProUGUI rightRuby;
        [SerializeField] private TextMeshProUGUI questionText;
        [SerializeField] private TextMeshProUGUI remainingNumOfQuestionText;
        [SerializeField] private TextMeshProUGUI resultText;
        [SerializeField] private TextMeshProUGUI outOf5QuestionText;
        [SerializeField] private TextMeshProUGUI numberOfCorrectText;
        [SerializeField] private TextMeshProUGUI congratulationsText;
        [SerializeField] private TextMeshProUGUI regrettableText;
        
        [SerializeField] private AvatarController avatarController;
        /// <summary>
        /// Shown as the last step of WhenFinished.
        /// </summary>
        [SerializeField] private GameObject reButtons;
        
        [Header("Construction")] 
        [SerializeField] private int MAX_NUMBER_OF_QUESTION = 5;
        /// <summary>
        /// Both arrays are indexed by lrSign, where 0 is left and 1 is right; LR_SIGNS is shown to
        /// the player and LR_SIGNS_FOR_LOGS is written to the CSV.
        /// </summary>
        private readonly string[] LR_SIGNS = {"左手", "右手"};
        private readonly string[] LR_SIGNS_FOR_LOGS = {"Left", "Right"};
        [Header("Parameter")]
        public string userName;
        public string logPath;

        /// <summary>
        /// Cells of the current question's row, filled in header order by SetQuestion,
        /// OnButtonClicked and the correct/incorrect handlers, then written and cleared by
        /// SaveLogs.
        /// </summary>
        private readonly List<string> logs = new List<string>();

        /// <summary>
        /// Side of the current question, 0 or 1, set by SetQuestion and read again by the answer,
        /// check and back-to-game steps.
        /// </summary>
        private int lrSign;
        private int remainingNumOfQuestion;
        private string logFileName;
        private int correctAnswerCount;
        /// <summary>
        /// Lives left; ShowIncorrectPanel lowers it and calls GameOver when it reaches 0, so the
        /// third miss ends the game.
        /// </summary>
        private int missCount = 3;
        /// <summary>
        /// Response time in scaled seconds, counted in Update only while isTimer is true.
        /// </summary>
        private float elapsedTime;
        private bool isTimer;

        private void Start()
        {
            // SceneLoaded removes itself after the first scene load. sceneLoaded fires before the
            // new scene's Start methods, so a reloaded GameDirector already holds the copied
            // userName and skips the default branch below.
            SceneManager.sceneLoaded += SceneLoaded;
            
            correctPanel.SetActive(false);
            incorrectPanel.SetActive(false);
            checkLPanel.SetActive(false);
            checkRPanel.SetActive(false);
            resultPanel.SetActive(false);
            finishedPanel.SetActive(false);
            gameoverPanel.SetActive(false);
            confettiParticles.SetActive(false);
            leftRuby.gameObject.SetActive(false);
            rightRuby.gameObject.SetActive(false);
            reButtons.SetActive(false);

            leftButton.interactable = false;
            rightButton.interactable = false;

            resultText.enabled = false;
            outOf5QuestionText.enabled = false;
            numberOfCorrectText.enabled = false;
            congratulationsText.enabled = false;
            regrettableText.enabled = false;
        
            remainingNumOfQuestion = MAX_NUMBER_OF_QUESTION;

            // Fades out any running BGM so the quiz starts quietly.
            if (BGMManager.Instance.IsPlaying())
            {
                BGMManager.Instance.FadeOut(0.5f);
            }
            
            // 指定したフォルダが存在しない場合には作成(ユーザ名入力～タイトルシーン～スタートの流れができていない場合の対応)
            if (string.IsNullOrEmpty(userName) == true)
            {
                userName = "名無しさん";
                string tmpName = userName + "_Sample";
                // For an empty name, the log folder becomes the default name plus _Sample, inside
                // a Log folder in the parent of Application.dataPath.
                logPath = Application.dataPath + "/../Log/" + tmpName; // ログフォルダのパス
            }
            // 指定したフォルダが存在しない場合には作成
            string dirPath = logPath + "/Stage1";
            if(!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            // The name embeds the local start time to the second, so runs started in different
            // seconds write separate files that SaveLogs keeps appending to.
            logFileName = string.Format("Challenge1_{0:yyyyMMdd_HHmmss}.csv", System.DateTime.Now); // ログファイルの名前

            // CSV書込(ヘッダ記入)
            var tmpLog = new string[]{"QuestionNumber", "MaxNumOfQuestion", "Refference", "ResponseTime", "Answer", "Correctness"};
            // The six header names follow the order in which logs is filled for each question, so
            // every saved row lines up under them.
            CSVManager csvManager = new CSVManager();
            List<string[]> tmpLogs = new List<string[]>();
            tmpLogs.Add(tmpLog);
            // Called with false here and with true in SaveLogs for each answer row, both on the
            // same path.
            csvManager.CSVWrite(tmpLogs, dirPath + "/" + logFileName, false);
        }
        
        private void SetQuestion()
        {
            // OnButtonClicked disables both buttons as its first step, so only this re-enable lets
            // the next answer through.
            leftButton.interactable = true;
            rightButton.interactable = true;

            // The upper bound is exclusive, so lrSign is 0 (left) or 1 (right).
            lrSign = UnityEngine.Random.Range(0, 2);
            questionText.text = LR_SIGNS[lrSign];
            // Shows the count including the current question; it is only decremented after the
            // answer.
            remainingNumOfQuestionText.text = remainingNumOfQuestion.ToString() + "問";
            
            // Question number = MAX − remaining + 1; with MAX 5, remaining 5 gives 1 and remaining
            // 1 gives 5.
            logs.Add((MAX_NUMBER_OF_QUESTION - remainingNumOfQuestion + 1).ToString());
            logs.Add(MAX_NUMBER_OF_QUESTION.ToString());
            logs.Add(LR_SIGNS_FOR_LOGS[lrSign]);

            VisibleQuestions(true);

            // The timer restarts here and is stopped by the answer press, which logs its value.
            elapsedTime = 0;
            isTimer = true;
        }

        /// <summary>
        /// Toggles the prompt and only the ruby for the current side; the other ruby keeps its
        /// state, so a hide must run before SetQuestion changes lrSign to reach the ruby that was
        /// shown.
        /// </summary>
        private void VisibleQuestions(bool value)
        {
            questionText.gameObject.SetActive(value);
            if (lrSign == 0)
            {             
                leftRuby.gameObject.SetActive(value);                
            }
            else
            {
                rightRuby.gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// Records the correctness cell at once, so the SaveLogs call right after in
        /// OnButtonClicked writes a complete row; the panel follows 0.8 s later.
        /// </summary>
        private void OnCorrectProcess()
        {
            
            logs.Add("Correct");

            correctAnswerCount++;
            DOVirtual.DelayedCall(0.8f, () =>
            {
                // The coroutine is started by name, so renaming ShowCorrectPanel breaks this call.
                StartCoroutine("ShowCorrectPanel");
            });
        }

        private void OnIncorrectProcess()
        {
            // Same as the correct path: the cell is logged now and the visible reaction is delayed
            // by 0.8 s.
            logs.Add("Incorrect");
            
            DOVirtual.DelayedCall(0.8f, () =>
            {
                ShowIncorrectPanel();
                
                // Each miss destroys the first child of lives, removing one life icon.
                Destroy(lives.transform.GetChild(0).gameObject);
            });
        }
        
        private void Update()
        {
            if (isTimer)
            {
                // Scaled time, so the response time pauses if Time.timeScale is 0.
                elapsedTime += Time.deltaTime;
            }
        }

        /// <summary>
        /// Single click handler for the scene's buttons, dispatched on the GameObject name; a
        /// renamed button silently does nothing.
        /// </summary>
        public void OnButtonClicked(Button button)
        {
            // SE(左右ボタン)を再生
            AudioManager.SEManager.Instance.Play(
                path: "SE/PressTheOKButton29",
                volume: 1.0f,
                pitch: 0.0f,
                wait: 1.0f,
                loop: false,
                endvaluecallback: null
            );
            
            // Disables answering for every button press, which blocks a second answer before
            // SetQuestion runs again.
            leftButton.interactable = false;
            rightButton.interactable = false;
            
            // Answer presses are handled here and return early; other names fall through to the
            // switch below.
            if (button.name == "LeftButton" || button.name == "RightButton")
            {
                // The ResponseTime cell, logged before the timer stops and is reset.
                logs.Add(elapsedTime.ToString());
                isTimer = false;
                elapsedTime = 0;

                // Guards against an answer arriving after the last question.
                if (remainingNumOfQuestion > 0)
                {
                    
                    switch (button.name)
                    {
                        case "LeftButton":
                            logs.Add(LR_SIGNS_FOR_LOGS[0]);
                            avatarController.ContinuesRaiseHand_L();
                            if (lrSign == 0)
                            {
                                OnCorrectProcess();
                            }
                            else
                            {
                                OnIncorrectProcess();
                            }
                            break;
                        
                        
                        case "RightButton":
                            logs.Add(LR_SIGNS_FOR_LOGS[1]);
                            avatarController.ContinuesRaiseHand_R();
                            if (lrSign == 1)
                            {
                                OnCorrectProcess();
                            }
                            else
                            {
                                OnIncorrectProcess();
                            }
                            break;
                    }

                    // The decrement happens before the 0.8 s delayed panels run, so
                    // ShowCorrectPanel and later steps see the count after this question; for
                    // example, the fifth answer leaves 0.
                    remainingNumOfQuestion--;
                }

                // One CSV row is written per answer, whether it was right or wrong.
                SaveLogs();
                return;
            }
            
            switch (button.name)
            {
                case "CheckButton":
                    // CheckButton is reached from the incorrect panel; it hides that panel and the
                    // main view so the avatar's demonstration can be shown.
                    incorrectPanel.SetActive(false);
                    mainPanel.SetActive(false);

                    VisibleQuestions(false);

                    // The reference side picks both the avatar call and which check panel appears
                    // after 0.8 s.
                    if (lrSign == 0)
                    {
                        avatarController.RaiseHand_L();

                        // 0.8s後にcheckLを表示
                        DOVirtual.DelayedCall(0.8f, () =>
                        {
                            checkLPanel.SetActive(true);
                        });
                    }

                    else
                    {
                        avatarController.RaiseHand_R();
                        
                        // 0.8s後にcheckRを表示
                        DOVirtual.DelayedCall(0.8f, () =>
                        {
                            checkRPanel.SetActive(true);
                        });
                    }
                    break;
                
                
                case "BackToTheGameButton":
                    mainPanel.SetActive(true);
                    checkLPanel.SetActive(false);
                    checkRPanel.SetActive(false);

                    // Lowers the hand that the CheckButton case raised.
                    if (lrSign == 0)
                    {
                        avatarController.BackHand_L();
                    }
                    else
                    {
                        avatarController.BackHand_R();
                    }

                    // After a wrong answer this is the path to the next question, 0.5 s later;
                    // when none remain, CheckEnd below starts the results instead.
                    if (remainingNumOfQuestion != 0)
                    {
                        DOVirtual.DelayedCall(0.5f, () =>
                        {
                            SetQuestion();
                        });
                    }
                    
                    CheckEnd();
                    break;
                
                
                case "ReturnToTitleButton":
                    // Loads the title with a one-second fade; SceneLoaded then passes userName and
                    // logPath to TitleDirector.
                    FadeManager.Instance.LoadScene("Title", 1.0f);
                    break;
                
                
                case "RetryButton":
                    // Reloading this scene gives a fresh GameDirector, which receives userName and
                    // logPath through SceneLoaded.
                    FadeManager.Instance.LoadScene("Challenge1", 1.0f);
                    break;
            }
        }

        /// <summary>
        /// Appends the collected cells as a single row to this run's file, then clears them so the
        /// next question starts an empty row.
        /// </summary>
        private void SaveLogs()
        {
            string dirPath = logPath + "/Stage1";

            // CSV書込
            CSVManager csvManager = new CSVManager();
            List<string[]> tmpLogs = new List<string[]>();
            tmpLogs.Add(logs.ToArray());

            csvManager.CSVWrite(tmpLogs, dirPath + "/" + logFileName, true);

            // 一時保存していたログを消去
            logs.Clear();
        }


        /// <summary>
        /// Called by SignalManager once its countdown ends; it starts the first question.
        /// </summary>
        public void OnCountDownEnded()
        {
            SetQuestion();
        }

        private void CheckEnd()
        {
            // For example, after the fifth of five answers, remaining is 0: the label is forced to
            // 0問 and WhenFinished starts 0.5 s later; otherwise nothing happens.
            if (remainingNumOfQuestion == 0)
            {
                remainingNumOfQuestionText.text = "0問";
                
                DOVirtual.DelayedCall(0.5f, () =>
                {
                    StartCoroutine("WhenFinished");
                });
            }
        }

        /// <summary>
        /// Hides the prompt, shows the correct panel for 1.5 s, then either schedules the next
        /// question or ends the game.
        /// </summary>
        IEnumerator ShowCorrectPanel()
        {
            VisibleQuestions(false);
            
            AudioManager.SEManager.Instance.Play(
                path: "SE/maou_se_system24",
                volume: 1.0f,
                pitch: 0.0f,
                wait: 1.0f,
                loop: false,
                endvaluecallback: null
            );
            
            correctPanel.SetActive(true);
            
            yield return new WaitForSeconds(1.5f);
            
            correctPanel.SetActive(false);
            
            // Matches the back-to-game path: the next question after 0.5 s while questions remain,
            // with CheckEnd covering the last one.
            if (remainingNumOfQuestion != 0)
            {
                DOVirtual.DelayedCall(0.5f, () =>
                {
                    SetQuestion();
                });
            }
            
            CheckEnd();
        }
        
        /// <summary>
        /// Trace with missCount 3: the first miss leaves 2 and the second leaves 1, each showing
        /// the incorrect panel; the third leaves 0 and calls GameOver after 0.5 s without that
        /// panel.
        /// </summary>
        private void ShowIncorrectPanel()
        {
            missCount--;
            
            if (missCount == 0)
            {
                DOVirtual.DelayedCall(0.5f, () =>
                {
                    GameOver();
                });
            }
            else
            {
                AudioManager.SEManager.Instance.Play(
                    path: "SE/maou_se_system08",
                    volume: 1.0f,
                    pitch: 0.0f,
                    wait: 1.0f,
                    loop: false,
                    endvaluecallback: null
                );
                
                incorrectPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Reveals the results in timed steps: whistle and finished panel, then the result panel,
        /// then each line with a click sound one second apart.
        /// </summary>
        IEnumerator WhenFinished()
        {
            if(missCount == 0) yield return null;
            
            finishedPanel.SetActive(true);
            
            AudioManager.SEManager.Instance.Play(
                path: "SE/CopWhistle2",
                volume: 1.0f,
                pitch: 0.0f,
                wait: 1.0f,
                loop: false,
                endvaluecallback: null
            );
            
            yield return new WaitForSeconds(1.5f);
            
            finishedPanel.SetActive(false);
            
            yield return new WaitForSeconds(0.5f);
            
            resultPanel.SetActive(true);
            mainPanel.SetActive(false);
            
            yield return new WaitForSeconds(1f);
            
            resultText.enabled = true;
            
            AudioManager.SEManager.Instance.Play(
                path: "SE/PressTheOKButton44",
                volume: 1.0f,
                pitch: 0.0f,
                wait: 1.0f,
                loop: false,
                endvaluecallback: null
            );
            
            yield return new WaitForSeconds(1f);
            
            outOf5QuestionText.enabled = true;
            
            AudioManager.SEManager.Instance.Play(
                path: "SE/PressTheOKButton44",
                volume: 1.0f,
                pitch: 0.0f,
                wait: 1.0f,
                loop: false,
                endvaluecallback: null
            );
            
            yield return new WaitForSeconds(1f);
            
            // The correct count is written just before it is revealed.
            numberOfCorrectText.text = correctAnswerCount.ToString() + "  問";
            numberOfCorrectText.enabled = true;
            
            AudioManager.SEManager.Instance.Play(
                path: "SE/PressTheOKButton44",
                volume: 1.0f,
                pitch: 0.0f,
                wait: 1.0f,
                loop: false,
                endvaluecallback: null
            );

            // Five correct answers add congratulations, confetti and applause; 3 or 4 add the
            // regrettable line; 0 to 2 add nothing more.
            if (correctAnswerCount == 5)
            {
                yield return new WaitForSeconds(1f);
                
                congratulationsText.enabled = true;
                
                confettiParticles.SetActive(true);
                
                AudioManager.SEManager.Instance.Play(
                    path: "SE/CheersAndApplause",
                    volume: 1.0f,
                    pitch: 0.0f,
                    wait: 1.0f,
                    loop: false,
                    endvaluecallback: null
                );
            }
            else if (correctAnswerCount is 3 or 4)
            {
                yield return new WaitForSeconds(1f);
                
                regrettableText.enabled = true;
            }

            // Reached on every branch, so the end buttons appear last.
            reButtons.SetActive(true);
        }
        
        /// <summary>
        /// Clears any incorrect or finished panel that could still be showing before the game-over
        /// panel appears.
        /// </summary>
        private void GameOver()
        {
            incorrectPanel.SetActive(false);
            finishedPanel.SetActive(false);
            gameoverPanel.SetActive(true);
            
            AudioManager.SEManager.Instance.Play(
                path: "SE/Cheen1",
                volume: 1.0f,
                pitch: 0.0f,
                wait: 1.0f,
                loop: false,
                endvaluecallback: null
            );
        }

        // 次のシーンがロードされた際に呼ばれる処理
        private void SceneLoaded(Scene next, LoadSceneMode mode)
        {
            // 次のシーンがタイトルの場合
            if (next.name == "Title")
            {
                // Looked up by GameObject name and component type, so the Title scene needs an
                // object named TitleDirector carrying that component.
                TitleDirector pageDirector = GameObject.Find("TitleDirector").GetComponent<TitleDirector>();
                pageDirector.userName = userName;
                pageDirector.logPath = logPath;
            }

            // 次のシーンがゲームシーンの場合
            if (next.name == "Challenge1")
            {
                // On a retry, the new scene's GameDirector receives the same user and folder, so
                // its logs go to the same Stage1 folder.
                GameDirector pageDirector = GameObject.Find("GameDirector").GetComponent<GameDirector>();
                pageDirector.userName = userName;
                pageDirector.logPath = logPath;
            }

            // シーン遷移を行った後の不具合(UserNameEnterの入力フィールドにタップができない)を防止するため、イベントを削除する
            SceneManager.sceneLoaded -= SceneLoaded;
        }
    }
}
