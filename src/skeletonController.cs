/*
 * Animator state behaviour; Unity calls OnStateUpdate each frame while the state runs.
 */
using UnityEngine;

public class skeletonController : StateMachineBehaviour {
    public skeletonController()
    {
    }
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
