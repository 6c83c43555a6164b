/*
 * Pops a star item or a diamond item up and back down when an answer is given, then hides it
 * again. Both items start hidden. Each public call shows its item and starts one DOTween
 * up-and-down move, which hides the item when it ends.
 */
using UnityEngine;
using DG.Tweening;

namespace Challenge2
{
    /// <summary>
    /// 解答時に星（左）とダイヤ（右）のアイテムを飛び出させる
    /// </summary>
    public class ItemController : MonoBehaviour
    {
        [Header("Assets")]
        /// <summary>
        /// 星のアイテム
        /// </summary>
        [SerializeField] private GameObject starItem;
        /// <summary>
        /// ダイヤのアイテム
        /// </summary>
        [SerializeField] private GameObject diaItem;

        /// <summary>
        /// 飛び出す高さ
        /// </summary>
        private const float POP_HEIGHT = 1.0f;
        /// <summary>
        /// 短く飛び出す時間
        /// </summary>
        private const float SHORT_TIME = 0.6f;
        /// <summary>
        /// 長く飛び出す時間
        /// </summary>
        private const float LONG_TIME = 2.0f;

        /// <summary>
        /// 起動＆初期化
        /// </summary>
        private void Start()
        {
            starItem.SetActive(false);
            diaItem.SetActive(false);
        }

        /// <summary>
        /// 星を短く飛び出させて隠す
        /// </summary>
        public void PonpingStarShort()
        {
            Ponping(starItem, SHORT_TIME);
        }

        /// <summary>
        /// ダイヤを短く飛び出させて隠す
        /// </summary>
        public void PonpingDiaShort()
        {
            Ponping(diaItem, SHORT_TIME);
        }

        /// <summary>
        /// 全問正解のとき、星とダイヤを長く飛び出させる
        /// </summary>
        public void PopingItemsLong()
        {
            // Both tweens start in the same frame, so the two items rise and fall together.
            Ponping(starItem, LONG_TIME);
            Ponping(diaItem, LONG_TIME);
        }

        /// <summary>
        /// アイテムを表示し、上下に一往復させてから隠す
        /// </summary>
        private void Ponping(GameObject item, float duration)
        {
            item.SetActive(true);
            // Half the duration goes up by POP_HEIGHT and the second loop plays it back down; with
            // LONG_TIME 2.0 that is one second up and one down. SetLink ties the tween to the
            // item, so destroying the item kills the tween.
            item.transform.DOMoveY(item.transform.position.y + POP_HEIGHT, duration / 2)
                .SetLoops(2, LoopType.Yoyo)
                .SetLink(item)
                .OnComplete(() => item.SetActive(false));
        }
    }
}
