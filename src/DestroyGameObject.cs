/*
 * Exposes a public method that destroys this component's own GameObject.
 */
using UnityEngine;

public class DestroyGameObject : MonoBehaviour
{
    public void DestroyThisObject()
    {
        Destroy(gameObject);
    }
}
