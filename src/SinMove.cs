/*
 * Bobs the object up and down around its starting Y along a sine wave, leaving X and Z free each
 * frame.
 */
using UnityEngine;

public class SinMove : MonoBehaviour
{
    public float speed = 1f;
    public float height = 0.3f;
    
    private float _initialY;
    
    private void Start() {
        _initialY = transform.position.y;
    }
    
    private void Update() {
        Vector3 temp = transform.position;
        temp.y = _initialY + height * Mathf.Sin(Time.time * speed);
        transform.position = temp;
    }
}
