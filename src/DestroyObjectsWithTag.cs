/*
 * At Start, destroys every active GameObject carrying `tagToDestroy`, including this one if it has
 * that tag.
 */
using UnityEngine;

public class DestroyObjectsWithTag : MonoBehaviour
{
    public string tagToDestroy = "";
    void Start()
    {
        var objs = GameObject.FindGameObjectsWithTag(tagToDestroy);
        foreach (var obj in objs)
            Destroy(obj);
    }

}
