// Stand-in for Febucci Text Animator (Febucci.UI): the two components the code finds and switches
// off. The letter effects are art, so the components hold nothing else.
using UnityEngine;

namespace Febucci.UI
{
    public class TextAnimator : MonoBehaviour
    {
    }

    public class TextAnimatorPlayer : MonoBehaviour
    {
    }
}
