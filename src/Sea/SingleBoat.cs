using UnityEngine;
using DG.Tweening;

namespace Sea
{
    /// <summary>
    /// The boat's counterpart of School.AvatarController: moves the boats container and reports
    /// each arrival to the director.
    /// </summary>
    public class SingleBoat : MonoBehaviour
    {
        [SerializeField] private GameDirector gameDirector;

        [SerializeField] private GameObject boats;

        /// <summary>0左、1右</summary>
        private readonly int[] SIGNS = new int[] { -1, 1 };

        /// <summary>曲がり角を回る時間</summary>
        private const float CORNER_TIME = 1.5f;

        /// <summary>
        /// id selects the arrival callback: 0 goes to choosing a turn, 1 to arrival at the island, 2
        /// to the crash.
        /// </summary>
        public void MoveLinear(Vector3 position, float duration, int id)
        {
            boats.transform
            .DOMove(position, duration)
            .SetEase(Ease.Linear)
            .SetLink(boats)
            .OnComplete(() =>
            {
                if (id == 0)
                {
                    gameDirector.OnChoiceLR();
                }
                else if (id == 1)
                {
                    gameDirector.OnArrivaled();
                }
                else if (id == 2)
                {
                    gameDirector.OnExplosioned();
                }
            });
        }

        /// <summary>
        /// Sets the boat back at the corner entry and heading over 2 seconds, then sails on.
        /// </summary>
        public void Reverse(Vector3 position, Quaternion quaternion)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(
                boats.transform
                .DOMove(position, 2)
                .SetLink(boats)
            )
            .Join(
                transform
                .DORotate(quaternion.eulerAngles, 2)
                .SetLink(gameObject)
            )
            .OnComplete(() =>
            {
                gameDirector.OnMoveBeforeCorner();
            })
            .Play();
        }

        /// <summary>
        /// Turns 90 degrees left (0) or right (1) and ends on the new lane's centre line, then tells
        /// the director which way it turned. The boat waits 0.275 chip before the corner's centre
        /// (distance is a quarter chip), so it moves that far along the old heading and the radius
        /// of a quarter circle of length distance to the turning side.
        /// </summary>
        public void RotateLR(int rotDirection, float distance)
        {
            float sign = SIGNS[rotDirection];
            // 四分円の半径：弧の長さ × 2 / π
            float radius = distance * 2f / Mathf.PI;
            Vector3 target = boats.transform.position + 1.1f * distance * transform.forward.normalized + sign * radius * transform.right.normalized;

            Sequence sequence = DOTween.Sequence();
            sequence.Append(
                transform
                .DORotate(new Vector3(0, transform.rotation.eulerAngles.y + 90f * sign, 0), CORNER_TIME)
                .SetEase(Ease.Linear)
                .SetLink(gameObject)
            )
            .Join(
                boats.transform
                .DOMove(target, CORNER_TIME)
                .SetEase(Ease.Linear)
                .SetLink(boats)
            )
            .OnComplete(() =>
            {
                gameDirector.OnMoveAfterCorner(rotDirection);
            })
            .Play();
        }
    }
}
