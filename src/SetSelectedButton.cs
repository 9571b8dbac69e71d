/*
 * Each time this component is enabled, makes _objectToSet (or this object, if none is set) the
 * selected UI object and records it as ControllerMenuHookup.LastSelected, both found on the
 * "InputSystem"-tagged object.
 */
using System.Collections;
using PeglinUI.ControllerSupport;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SetSelectedButton : MonoBehaviour
{
    public GameObject _objectToSet;

    private void OnEnable()
    {
        StartCoroutine(SetSelected());
    }

    private IEnumerator SetSelected()
    {
        // Selection runs one frame after OnEnable rather than during it.
        yield return null;

        if (_objectToSet == null)
        {
            _objectToSet = gameObject;
        }

        GameObject gObj = GameObject.FindGameObjectWithTag("InputSystem");

        RewiredEventSystem eventSystem = gObj.GetComponent<RewiredEventSystem>();
        ControllerMenuHookup hookupScript = gObj.GetComponent<ControllerMenuHookup>();

        if (_objectToSet != null && eventSystem != null)
        {
            eventSystem.SetSelectedGameObject(_objectToSet);

            hookupScript.LastSelected = _objectToSet;
        }
    }
}
