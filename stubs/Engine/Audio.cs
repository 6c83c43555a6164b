// Stand-in for the audio asset (namespace AudioManager: SingletonMonoBehaviour<T>, BGMManager,
// SEManager) and the scene-fade asset (FadeManager). Nothing is heard: each play prints a line
// such as "SE SE/PressTheOKButton29", and the managers keep what is playing.
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AudioManager
{
    /// <summary>A DontDestroyOnLoad singleton; Instance makes one when none exists.</summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    instance = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }
    }

    public class BGMManager : SingletonMonoBehaviour<BGMManager>
    {
        string playing;
        int playCount;

        public bool IsPlaying() => playing != null;

        public void Play(string audioPath, float volume = 1f)
        {
            playing = audioPath;
            playCount++;
            PlayerLoop.Print("BGM " + audioPath);
        }

        public void Stop()
        {
            playing = null;
            PlayerLoop.Print("BGM stop");
        }

        /// <summary>Stops after the duration, unless another play came in between.</summary>
        public void FadeOut(float duration = 1f)
        {
            PlayerLoop.Print("BGM fade out " + playing);
            var count = playCount;
            DOVirtual.DelayedCall(duration, () => { if (count == playCount && playing != null) Stop(); });
        }
    }

    public class SEManager : SingletonMonoBehaviour<SEManager>
    {
        readonly List<string> playing = new List<string>();

        public void Play(string audioPath, float volume = 1f, float delay = 0f, float pitch = 1f, bool isLoop = false)
        {
            playing.Add(audioPath);
            PlayerLoop.Print("SE " + audioPath);
        }

        public void Play(string path, float volume, float pitch, float wait, bool loop, Action endvaluecallback) =>
            Play(path, volume, 0f, pitch, loop);

        public void Stop(string audioPath)
        {
            if (playing.Remove(audioPath)) PlayerLoop.Print("SE stop " + audioPath);
        }
    }
}

/// <summary>Fades (stand-in: waits) for the interval on unscaled time, then loads the scene.</summary>
public class FadeManager : AudioManager.SingletonMonoBehaviour<FadeManager>
{
    public void LoadScene(string scene, float interval) =>
        DOVirtual.DelayedCall(interval, () => SceneManager.LoadScene(scene), true);
}
