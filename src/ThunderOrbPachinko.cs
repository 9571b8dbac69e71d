/*
 * When a real ball, not a prediction dummy, hits a peg, lightning chains from that peg to nearby
 * pegs. Up to numZaps times, the closest eligible peg within zapDistance of the last chained peg
 * is activated and becomes the next link. The links are drawn on the LineRenderer, which then
 * fades out and disables itself. _hitPegs holds the pegs in the current chain and is cleared at
 * the end of each collision that reaches that point.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ThunderOrbPachinko : MonoBehaviour
{
    public int numZaps = 1;
    public float zapDistance = 2f;
    public float zapFadeTime = 0.2f;
    public LineRenderer _line;
    private List<Peg> _hitPegs = new List<Peg>();
    private PachinkoBall _pachinkoBall;

    void Awake()
    {
        _pachinkoBall = GetComponent<PachinkoBall>();
    }

    void Start()
    {
        _hitPegs.Clear();
        _line.enabled = false;
    }

    private void OnCollisionEnter2D(Collision2D other) 
    {
        // Dummy balls never zap, so aiming predictions do not activate pegs.
        if (_pachinkoBall.IsDummy)
        {
            return;
        }

        if (other.collider.GetComponent<Peg>() is var peg && peg != null)
        {
            // A LongPeg that is already hit starts no chain.
            if (peg as LongPeg is { } lp && lp.hit)
            {
                return;
            }

            if (_hitPegs.Contains(peg)) return;

            _hitPegs.Add(peg);

            Peg currentHitPeg = peg;

            List<Vector3> linePositions = new List<Vector3>();
            for (int i = 0; i < numZaps; i++) 
            {
                // The search circle is centred on the last peg in the chain.
                Collider2D[] hits = Physics2D.OverlapCircleAll(currentHitPeg.GetCenterOfPeg(), zapDistance);
                float closestDistance = float.PositiveInfinity;
                Peg closestPeg = null;

                for (var j = 0; j < hits.Length; j++)
                {
                    var hit = hits[j];
                    // Pegs already in the chain are never picked again.
                    if (hit.TryGetComponent(out Peg p) && !_hitPegs.Contains(p))
                    {
                        if (p as LongPeg is {} nearbyLongPeg && nearbyLongPeg.hit  )
                        {
                            continue;
                        }

                        Battle.PegBehaviour.PegGridObscurer pegGridObscurer = p.GetComponentInParent<Battle.PegBehaviour.PegGridObscurer>();
                        // Pegs under an unrevealed obscurer are skipped.
                        if (pegGridObscurer != null && !pegGridObscurer.isRevealed)
                        {
                            continue;
                        }

                        // && binds tighter than ||, so this skips the first peg, disabled pegs,
                        // and pegs that are both delayed-death and waiting for death.
                        if (p == peg || p.IsDisabled() || p.IsDelayedDeath() && p.IsWaitingForDeath())
                        {
                            continue;
                        }
                        
                        // Distance is measured from the ball, not from currentHitPeg, so the
                        // chosen peg is the one in the circle that is nearest the ball.
                        var distance = Vector2.Distance(p.GetCenterOfPeg(), transform.position);
                        if (distance < closestDistance)
                        {
                            closestPeg = p;
                            closestDistance = distance;
                        }
                    }
                }
                
                // The chain ends early when no eligible peg is found.
                if (closestPeg == null)
                {
                    break;
                }

                closestPeg.PegActivated(true);
                // Two points are added per link. Example: a chain A to B to C yields A, B, B, C.
                linePositions.Add(currentHitPeg.GetCenterOfPeg());
                linePositions.Add(closestPeg.GetCenterOfPeg());

                _hitPegs.Add(closestPeg);
                currentHitPeg = closestPeg;
            }

            if (linePositions.Count > 0)
            {
                _line.enabled = true; 
                _line.positionCount = linePositions.Count;
                _line.SetPositions(linePositions.ToArray());
                // Stops any earlier fade, so a new zap starts fully opaque and fades to 0 over
                // zapFadeTime before the line is disabled.
                _line.material.DOKill();
                _line.material.DOFade(0f, zapFadeTime).From(1f).onComplete += DisableRenderer;
            }
        }

        // Cleared so the next collision builds a fresh chain, and pegs can be zapped again later.
        _hitPegs.Clear(); 
    }

    void DisableRenderer()
    { 
        _line.enabled = false;
    }
}
