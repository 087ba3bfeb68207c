/*
 * On entering its state, refills the animator's Magazine integer to magSize and calls
 * fc.longReloadStart; on exit, calls fc.FinishReload whatever the count.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SMReload : StateMachineBehaviour {
   
    public fixedCannon fc;

    [SerializeField] int magSize;
    int MagHash;

    private void Awake() {
        MagHash = Animator.StringToHash("Magazine");
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        animator.SetInteger(MagHash, magSize);
        fc.longReloadStart();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateExit(animator, stateInfo, layerIndex);
        fc.FinishReload();
    }

    

}
