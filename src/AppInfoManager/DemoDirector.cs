/*
 * Hands the current isBooted value to the serialized AppInfoManager's Init on Start, then sets it
 * to true.
 */
using UnityEngine;

namespace AppInfoManager
{
    public class DemoDirector : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private AppInfoManager appInfoManager; 
        
        public bool isBooted;

        void Start()
        {
            appInfoManager.Init(isBooted);
            isBooted = true;
        }
    }
}
