/*
 * Moves and animates the avatar: MoveLinear, Reverse and RotateLR start DOTween tweens or a
 * coroutine, and their completion callbacks report to GameDirector (OnChoiceLR, OnArrivaled,
 * OnMoveBeforeCorner, OnMoveAfterCorner). Translation is applied to the avatars object and
 * rotation to this object's own transform, and Cornering combines the two in small steps. The
 * walking sound and the isWalk flag are switched on when a move starts and off in most callbacks.
 */
using UnityEngine;
using DG.Tweening;

namespace School
{
    public class AvatarController : MonoBehaviour
    {
        [SerializeField] private GameDirector gameDirector;

        [SerializeField] private GameObject avatars;

        /// <summary>00左、01右</summary>
        private readonly int[] SIGNS = new int[] { -1, 1 };
        /// <summary>
        /// Last value passed to RotateLR, kept so that Cornering can hand it to OnMoveAfterCorner
        /// when the turn ends.
        /// </summary>
        private int rotDirection;

        private Animator animator;

        private void Start()
        {
            animator = GetComponent<Animator>();
        }

        public void MoveLinear(Vector3 position, float duration, int id)
        {
            AudioManager.SEManager.Instance.Play("SE/WalkInSlippers");
            animator.SetBool("isWalk", true);
            animator.speed = 2;

            // The id picks the completion step: 0 calls OnChoiceLR, 1 calls OnArrivaled, and 2
            // fires isDisappointed while isWalk stays true. Any other id starts the sound and the
            // walk animation but creates no tween.
            if (id == 0)
            {
                // SetLink ties the tween to avatars, so DOTween kills it if that object is
                // destroyed, and the callback then never runs.
                avatars.transform
                .DOMove(position, duration)
                .SetEase(Ease.Linear)
                .SetLink(avatars)
                .OnComplete(() =>
                {
                    AudioManager.SEManager.Instance.Stop("SE/WalkInSlippers");
                    animator.SetBool("isWalk", false);
                    gameDirector.OnChoiceLR();
                });
            }
            else if (id == 1)
            {
                avatars.transform
                .DOMove(position, duration)
                .SetEase(Ease.Linear)
                .SetLink(avatars)
                .OnComplete(() =>
                {
                    AudioManager.SEManager.Instance.Stop("SE/WalkInSlippers");
                    animator.SetBool("isWalk", false);
                    gameDirector.OnArrivaled();
                });
            }
            else if (id == 2)
            {
                avatars.transform
                .DOMove(position, duration)
                .SetEase(Ease.Linear)
                .SetLink(avatars)
                .OnComplete(() =>
                {
                    AudioManager.SEManager.Instance.Stop("SE/WalkInSlippers");
                    animator.SetTrigger("isDisappointed");
                });
            }
        }

        public void OnDisappointed()
        {
            gameDirector.OnDisappointed();
        }

        public void OnGameOver()
        {
            animator.SetBool("isWalk", false);
        }

        public void OnArrivaled()
        {
            animator.SetTrigger("isVictory");
        }

        public void Reverse(Vector3 position, Quaternion quaternion)
        {
            // The transform is put at the target at once, so the joined DOMove on it below starts
            // there, while avatars is moved over the 2 seconds.
            transform.position = position;
            animator.SetBool("isWalk", false);
            // All three tweens are joined, so the sequence lasts 2 seconds; OnMoveBeforeCorner and
            // the restarted walk come only after the moves and the rotation have all finished.
            Sequence sequence = DOTween.Sequence();
            sequence.Append(
                avatars.transform
                .DOMove(position, 2)
                .SetLink(avatars)
            )
            .Join(
                transform
                .DOMove(position, 2)
                .SetLink(gameObject)
            )
            .Join(
                transform
                .DORotate(quaternion.eulerAngles, 2)
                .SetLink(gameObject)
            )
            .OnComplete(() =>
            {
                gameDirector.OnMoveBeforeCorner();
                AudioManager.SEManager.Instance.Play("SE/WalkInSlippers");
                animator.SetBool("isWalk", true);
            })
            .Play();
        }

        public void RotateLR(int rotDirection, float distance, float duration)
        {
            animator.SetBool("isWalk", true);
            animator.speed = 2;

            this.rotDirection = rotDirection;
            // rotDirection must be 0 or 1: 0 gives sign -1 and 1 gives sign +1 through SIGNS; any
            // other value throws IndexOutOfRangeException.
            float sign = SIGNS[rotDirection];
            StartCoroutine(Cornering(sign, distance, duration));
        }

        /// <summary>
        /// Turns 1 degree per slice while moving forward, over about 90 slices. For example, a
        /// duration of 0.8 gives 0.8/90 s and distance * 0.8/90 of movement per slice, so the arc
        /// is distance * duration long.
        /// </summary>
        private System.Collections.IEnumerator Cornering(float sign, float distance, float duration)
        {
            float targetDegree = transform.rotation.eulerAngles.y + (90f * sign);
            float divTime = duration / 90f;
            bool rotFlag = true;
            while (rotFlag)
            {
                float targetSignedRotation = targetDegree - transform.rotation.eulerAngles.y;
                // eulerAngles.y stays in [0, 360), so whole multiples of 90 are removed to cope
                // with the wrap. Example: from 300 turning +90 the target is 390; once y wraps to
                // 0 the difference is 390, 390 / 90 = 4, 360 is removed, and 30 degrees remain.
                if (targetSignedRotation > 90f)
                {
                    targetSignedRotation -= 90f * ((int)targetSignedRotation / 90);
                }
                else if (targetSignedRotation < -90f)
                {
                    targetSignedRotation -= 90f * ((int)targetSignedRotation / 90);
                }
                // Within 1 degree of the target the flag is cleared, but the body still runs to
                // its end, so one more 1-degree slice is tweened before the loop exits.
                if ((sign == -1f && targetSignedRotation >= -1f) || (sign == 1f && targetSignedRotation <= 1f))
                {
                    rotFlag = false;
                }

                float lateMove = distance * divTime;

                Sequence sequence = DOTween.Sequence();
                sequence.Append(
                    transform
                    .DORotate(
                        new Vector3(
                            0,
                            transform.rotation.eulerAngles.y + sign,
                            0
                        ),
                        divTime
                    )
                    .SetLink(gameObject)
                )
                .Join(
                    avatars.transform
                    .DOMove(
                        avatars.transform.position + (lateMove * transform.forward.normalized),
                        divTime
                    )
                    .SetLink(avatars)
                )
                .Play();

                yield return new WaitForSeconds(divTime);
            }

            // Snapping to targetDegree removes the drift left by the 1-degree steps before
            // OnMoveAfterCorner is called.
            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, targetDegree, transform.rotation.eulerAngles.z);
            gameDirector.OnMoveAfterCorner(rotDirection);
        }
    }
}
