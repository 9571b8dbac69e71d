using UnityEngine;

public class FlipOnAnim : MonoBehaviour
{
    private Animator _anim;
    private SpriteRenderer _rend;

    private bool _didFlip = false;
    
    // Start is called before the first frame update
    void Start()
    {
        _anim = GetComponent<Animator>();
        _rend = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // Flips once on entering the Flip state; the flag resets when the state is left, so each
        // entry flips exactly once.
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName("Flip"))
        {
            if (!_didFlip)
            {
                _rend.flipX = !_rend.flipX;
                _didFlip = true;
            }
        }
        else
            _didFlip = false;
    }
}
