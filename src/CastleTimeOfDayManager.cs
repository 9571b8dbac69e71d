/*
 * Switches a castle scene between day, evening and night looks. While this component is enabled,
 * SetDaytime runs each time MapController raises its return event. It turns the integer it
 * receives into one of three modes. It then applies that mode's flat and angled window sprites,
 * its shadow and light tints, and the matching on or off state of the natural light object. Each
 * call overwrites every listed renderer and both tints, so the last index received decides the
 * look.
 */
using Map;
using UnityEngine;

public class CastleTimeOfDayManager : MonoBehaviour
{
    /// <summary>
    /// These values match the integer passed to SetDaytime, which casts it straight to this enum.
    /// </summary>
    public enum CastleTimeOfDay
    {
        DAY = 0,
        EVENING = 1,
        NIGHT = 2,
    }

   
    public Sprite flatWindowDaySprite;
    public Sprite flatWindowEveningSprite;
    public Sprite flatWindowNightSprite;
    
    public Sprite angledWindowDaySprite;
    public Sprite angledWindowEveningSprite;
    public Sprite angledWindowNightSprite;
    
    /// <summary>
    /// Every renderer in an array gets the same sprite. An empty array is simply skipped.
    /// </summary>
    public SpriteRenderer[] flatWindowRenderers;
    public SpriteRenderer[] angledWindowRenderers;

    public GameObject naturalLight;
    
    public Color shadowDayTint;
    public Color shadowEveningTint;
    public Color shadowNightTint;
    public SpriteRenderer shadowRenderer;
    
    public Color lightDayTint;
    public Color lightEveningTint;
    public Color lightNightTint;
    public SpriteRenderer lightRenderer;

    private int internalIndex = 0;
    /// <summary>
    /// Subscribing only while enabled pairs with the unsubscribe in OnDisable, so a disabled or
    /// destroyed castle stops receiving map return events.
    /// </summary>
    private void OnEnable()
    {
        MapController.OnMapReturnEvent += SetDaytime; 
    }

    private void OnDisable()
    {
        MapController.OnMapReturnEvent -= SetDaytime;
    }

    public void SetDaytime(int index)
    {
        // The cast does no checking. Any index outside 0 to 2, such as 5 or -1, falls to the
        // default branch and gets the day look.
        CastleTimeOfDay mode = (CastleTimeOfDay)index;

        Sprite flatSprite;
        Sprite angledSprite;
        Color shadowTint;
        Color lightTint;
        
        switch (mode)
        {
            case CastleTimeOfDay.EVENING:
                flatSprite = flatWindowEveningSprite;
                angledSprite = angledWindowEveningSprite;
                shadowTint = shadowEveningTint;
                lightTint = lightEveningTint;
                // Evening keeps the natural light on. Only night turns it off.
                naturalLight.SetActive(true);
                break;
            case CastleTimeOfDay.NIGHT:
                flatSprite = flatWindowNightSprite;
                angledSprite = angledWindowNightSprite;
                shadowTint = shadowNightTint;
                lightTint = lightNightTint;
                naturalLight.SetActive(false);
                break;
            case CastleTimeOfDay.DAY:
            default:
                flatSprite = flatWindowDaySprite;
                angledSprite = angledWindowDaySprite;
                shadowTint = shadowDayTint;
                lightTint = lightDayTint;
                naturalLight.SetActive(true);
                break;
        }

        foreach (var rend in flatWindowRenderers)
        {
            rend.sprite = flatSprite;
        }

        foreach (var rend in angledWindowRenderers)
        {
            rend.sprite = angledSprite;
        }

        shadowRenderer.color = shadowTint;
        lightRenderer.color = lightTint;
    }

}
