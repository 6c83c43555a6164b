/*
 * Forwards three public calls to this namespace's GameDirector: the wait-question call starts the
 * question sequence, and the fall and jump calls show the fail or clear panel.
 */
using UnityEngine;

namespace Challenge3R
{
    public class AvatarController : MonoBehaviour
    {
        [SerializeField]
        private GameDirector gameDirector;

        public void OnWaitQuestion()
        {
            gameDirector.OnWaitQuestionEnded();
        }

        public void OnFallEnd()
        {
            gameDirector.OnFallEnded();
        }

        public void OnJumpEnd()
        {
            gameDirector.OnJumpEnded();
        }
    }
}
