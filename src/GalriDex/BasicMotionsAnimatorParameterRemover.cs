/*
 * On entering its animator state, resets the named parameter to 0 if isInteger is set, otherwise
 * to false, so the flag cannot fire again.
 */
using UnityEngine;

namespace GalriDex { 
    public class BasicMotionsAnimatorParameterRemover : StateMachineBehaviour
    {
        [SerializeField] private string removeParameter = "";
        
        [SerializeField] private bool isInteger;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (isInteger)
            {
                animator.SetInteger(removeParameter, 0);
            }
            else
                animator.SetBool(removeParameter, false);
        }
    }
}
