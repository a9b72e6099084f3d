/*
 * Fires the peterpan trigger on the Animator assigned in the Inspector.
 */
using UnityEngine;

public class PeterPan : MonoBehaviour {
    #region Inspector
    [SerializeField]
    private Animator animator;
    #endregion

    public void TriggerAnimation() {
        animator.SetTrigger("peterpan");
    }
}
