using UnityEngine;

/// <summary>
/// Holds a plant's Animator still at a point of its growth animation.
/// </summary>
[RequireComponent(typeof(Animator))]
public class AnimatorAccessor : MonoBehaviour
{
    public void SetProgress(float normalizedTime)
    {
        Animator animator = GetComponent<Animator>();
        animator.speed = 0f;
        // State hash 0 keeps the current state.
        animator.Play(0, 0, normalizedTime);
    }
}
