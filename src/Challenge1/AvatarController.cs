using UnityEngine;
using DG.Tweening;

namespace Challenge1
{
    /// <summary>
    /// アバターのアニメーションを制御する
    /// </summary>
    public class AvatarController : MonoBehaviour
    {
        [Header("Assets")]

        /// <summary>
        /// 左手アニメーター
        /// </summary>
        [SerializeField] private Animator raiseHand_L;
        /// <summary>
        /// 右手アニメーター
        /// </summary>
        [SerializeField] private Animator raiseHand_R;

        /// <summary>
        /// 定数：遅延時間
        /// </summary>
        private const float DELAY_TIME = 1.5f;

        /// <summary>
        /// Start replaces both serialized Animators with this object's own Animator, so the left
        /// and right fields end up as the same component. Whatever was set in the Inspector is not
        /// used.
        /// </summary>
        private void Start()
        {
            // アニメーション開始点
            raiseHand_L = gameObject.GetComponent<Animator>();
            raiseHand_R = gameObject.GetComponent<Animator>();
        }

        /// <summary>
        /// 左手スタートする
        /// </summary>
        public void RaiseHand_L() =>
            raiseHand_L.SetBool("isRaiseHand_L", true);

        /// <summary>
        /// 右手スタートする
        /// </summary>
        public void RaiseHand_R() =>
            raiseHand_R.SetBool("isRaiseHand_R", true);

        /// <summary>
        /// 左手ストップする
        /// </summary>
        public void BackHand_L() =>
            raiseHand_L.SetBool("isRaiseHand_L", false);

        /// <summary>
        /// 右手ストップする
        /// </summary>
        public void BackHand_R() =>
            raiseHand_R.SetBool("isRaiseHand_R", false);

        /// <summary>
        /// アバターが左手を挙げて降ろす
        /// </summary>
        public void ContinuesRaiseHand_L()
        {
            RaiseHand_L();
            // The arm is lowered after DELAY_TIME of scaled time.
            DOVirtual.DelayedCall(delay: DELAY_TIME, () => { BackHand_L(); }, ignoreTimeScale: false);
        }

        /// <summary>
        /// アバターが右手を挙げて降ろす
        /// </summary>
        public void ContinuesRaiseHand_R()
        {
            RaiseHand_R();
            DOVirtual.DelayedCall(delay: DELAY_TIME, () => { BackHand_R(); }, ignoreTimeScale: false);
        }
    }
}
