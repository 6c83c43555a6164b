using UnityEngine;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace AppInfoManager
{
    [Serializable]
    public class VersionData
    {
        public string version;
        public string build;
    }
}
