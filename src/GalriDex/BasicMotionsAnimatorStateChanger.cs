/*
 * On every update of its animator state, asks the BasicMotionsCharacterController on the
 * animator's parent object to change to the configured state.
 */
using UnityEngine;

namespace GalriDex { 
    public class BasicMotionsAnimatorStateChanger : StateMachineBehaviour
    {
        [SerializeField] private CharacterState newState;

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.transform.parent.GetComponent<BasicMotionsCharacterController>().ChangeState(newState);
        }
    }
}
