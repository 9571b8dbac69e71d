/*
 * Deactivates its own object once the Animator's base layer enters a state named SetInvis,
 * checking every frame.
 */
using UnityEngine;

public class HideAfterAnim : MonoBehaviour
{
    private Animator _anim;

    private void Start()
    {
        _anim = GetComponent<Animator>();
    }

    private void Update()
    {
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName("SetInvis"))
        {
            transform.gameObject.SetActive(false);
        }
    }
}
