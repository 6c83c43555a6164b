/*
 * Plays the isCuteEmote trigger on the Animator cached in Start when OnArrivaled is called.
 */
using UnityEngine;

namespace School
{

    public class FriendController : MonoBehaviour
    {
        private Animator animator;

        private void Start()
        {
            animator = GetComponent<Animator>();
        }

        public void OnArrivaled()
        {
            animator.SetTrigger("isCuteEmote");
        }
    }
}
