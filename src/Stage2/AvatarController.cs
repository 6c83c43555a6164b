/*
 * Raises and lowers the avatar's left and right hands by setting one Animator bool per hand, and
 * can lower a hand automatically after a delay.
 */
using UnityEngine;
using DG.Tweening;

namespace Stage2
{
    public class AvatarController : MonoBehaviour
    {
        const float DELAY_TIME = 1.5f;
        [SerializeField] Animator raiseHand_L;
        [SerializeField] Animator raiseHand_R;

        /// <summary>
        /// Both fields are replaced by the Animator on this same GameObject, overriding inspector
        /// values, so the hands differ only by parameter name.
        /// </summary>
        void Start()
        {
            raiseHand_L = GetComponent<Animator>();
            raiseHand_R = GetComponent<Animator>();
        }

        // 左手を上げるメソッド
        public void RaiseHand_L()
        {
            raiseHand_L.SetBool("isRaiseHand_L", true);
        }

        // 右手を上げるメソッド
        public void RaiseHand_R()
        {
            raiseHand_R.SetBool("isRaiseHand_R", true);
        }

        // 左手を下げるメソッド
        public void DownHand_L()
        {
            raiseHand_L.SetBool("isRaiseHand_L", false);
        }

        // 右手を下げるメソッド
        public void DownHand_R()
        {
            raiseHand_R.SetBool("isRaiseHand_R", false);
        }

        // 左手を上げ続け、1.5秒後に上げるのをやめるメソッド
        public void ContinuesRaiseHand_L()
        {
            RaiseHand_L();
            // DOTween runs the lowering 1.5 seconds later; each call schedules its own, and a new
            // call does not cancel a pending one.
            DOVirtual.DelayedCall(DELAY_TIME, () =>
            {
                DownHand_L();
            });
        }

        // 右手を上げ続け、1.5秒後に上げるのをやめるメソッド
        public void ContinuesRaiseHand_R()
        {
            RaiseHand_R();
            DOVirtual.DelayedCall(DELAY_TIME, () =>
            {
                DownHand_R();
            });
        }
    }
}
