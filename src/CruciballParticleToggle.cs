/*
 * Plays or stops this object's particle system and toggles its renderer. EnableSystem acts only
 * when the selector reports that the cruciball is active. DisableSystem always stops and hides the
 * system.
 */
using UnityEngine;
using PeglinUI.MainMenu.Cruciball;

public class CruciballParticleToggle : MonoBehaviour
{
    private ParticleSystem _cruciballParticleSystem;
    public CruciballLevelSelector CruciballLevelSelector;

    private void OnEnable()
    {
        _cruciballParticleSystem = GetComponent<ParticleSystem>();
    }

    public void EnableSystem()
    {
        if (CruciballLevelSelector.GetCruciballActive())
        {
            _cruciballParticleSystem.Play();
            _cruciballParticleSystem.GetComponent<Renderer>().enabled = true;
        }
    }
    public void DisableSystem()
    {
        _cruciballParticleSystem.Stop();
        _cruciballParticleSystem.GetComponent<Renderer>().enabled = false;
    }
}
