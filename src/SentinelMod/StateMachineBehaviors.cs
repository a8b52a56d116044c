/*
 * SentinelTurn negates the avatar root's z angle and clears turn_around when its animator state is
 * entered. SentinelTurnWeights sets the weight of the layer after its own to the absolute turn
 * value on every state update, so a turn of -0.5 gives weight 0.5.
 */
using UnityEngine;

namespace SentinelMod
{
    public class SentinelTurn: StateMachineBehaviour
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.avatarRoot.gameObject.transform.eulerAngles = new Vector3(animator.avatarRoot.gameObject.transform.eulerAngles.x, animator.avatarRoot.gameObject.transform.eulerAngles.y, animator.avatarRoot.gameObject.transform.eulerAngles.z * -1f);
            animator.SetBool("turn_around", false);
        }
    }

    public class SentinelTurnWeights: StateMachineBehaviour
    {
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetLayerWeight(layerIndex + 1, Mathf.Abs(animator.GetFloat("turn")));
        }
    }
}
