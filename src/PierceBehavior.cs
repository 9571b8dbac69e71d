/*
 * Base for ball components that let a PachinkoBall pass through pegs by switching its physics
 * layer. The ball starts on the layer from GetStartingLayer and moves to the collision layer when
 * HandleCriticalHit runs. PierceStart handles a peg that is entered and PierceEnd one that is
 * left, and only PierceEnd ends the pierce for a LongPeg. RestartPierceForSimulation re-enables
 * pegs disabled by a dummy ball and restores its layer.
 */
using System.Collections.Generic;
using Battle;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

public abstract class PierceBehavior : MonoBehaviour
{
    protected PachinkoBall _ball;
    public bool CanPierce;
    public bool ShouldPierceOnRestart;

    /// <summary>
    /// Physics layer indices; they must match the project's layer settings.
    /// </summary>
    protected const int PACHINKO_COLLISION_LAYER = 13;
    protected const int PACHINKO_TRIGGER_LAYER = 18;
    protected const int PACHINKO_SPECIAL_COLLISION_LAYER = 21;

    protected virtual void OnEnable()
    {
        _ball = GetComponent<PachinkoBall>();
        // Runs on every enable, so a re-enabled ball goes back to its starting layer.
        gameObject.layer = GetStartingLayer();
    }

    protected virtual int GetStartingLayer()
    {
        return PACHINKO_TRIGGER_LAYER;
    }
    protected void PierceStart(Peg peg)
    {
        // Only an active, non-LongPeg peg that reports ShouldEndPierce ends the pierce on entry.
        if (peg != null 
            && !peg.IsDisabled() 
            && peg.ShouldEndPierce() 
            && peg as LongPeg == null
        )
        {
            HandleCriticalHit();
            // Only a dummy ball disables the peg's collider, so the simulated ball passes through
            // it on later steps.
            if (_ball.IsDummy)
            {
                Collider2D pegCollider = peg.gameObject.GetComponent<Collider2D>();
                pegCollider.enabled = false; 
                if (!piercedPegs.Contains(pegCollider))
                {
                    piercedPegs.Add(pegCollider);
                }
            }
        }
    }

    protected void PierceEnd(Peg peg)
    {
        if (peg == null 
            || !peg.ShouldEndPierce()) 
        {
            return;
        }

        LongPeg longPeg = peg as LongPeg;
        if (longPeg != null)
        {
            HandleCriticalHit();
            longPeg.EndPierce();
        }
    }

    protected virtual void HandleCriticalHit()
    {
        gameObject.layer = PACHINKO_COLLISION_LAYER; 
    }

    public virtual void RestartPierceForSimulation()
    {
        if (_ball.IsDummy)
        {
            if (ShouldPierceOnRestart)
            {
                CanPierce = true;
            }
            gameObject.layer = GetStartingLayer();
            foreach (Collider2D pegCollider in piercedPegs)
            {
                // Skips colliders that have been destroyed since they were recorded.
                if (pegCollider != null)
                {
                    pegCollider.enabled = true;
                }
            }
            piercedPegs.Clear(); 
        }
    }

    protected List<Collider2D> piercedPegs = new List<Collider2D>();
}
