/*
 * Deactivates the Animator's GameObject whenever the attached animation state exits.
 */
using UnityEngine;
public class scoutactive : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.gameObject.SetActive(false);
    }
}
