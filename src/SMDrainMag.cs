/*
 * Animator state behaviour that decrements the Magazine integer on entering its state, and on exit
 * calls fc.FinishReload only while the count stays above zero.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SMDrainMag : StateMachineBehaviour {
    public fixedCannon fc;

    int MagHash;

    private void Awake() {
        MagHash = Animator.StringToHash("Magazine");
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        animator.SetInteger(MagHash, animator.GetInteger(MagHash) - 1);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateExit(animator, stateInfo, layerIndex);
        if (animator.GetInteger(MagHash) > 0) {
            fc.FinishReload();
        }
    }
}
