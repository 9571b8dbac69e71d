/*
 * Pulls a firing orb toward nearby destructible pegs. FixedUpdate drives the live physics scene,
 * and DoUpdate lets a simulation run the same attraction in its own scene. Force on each peg
 * follows an inverse square of distance normalised to MAGNET_DISTANCE. It stays at full strength
 * until _fullStrTime, then fades linearly over _weakeningTime, after which a real ball stops
 * attracting.
 */
using System.Globalization;
using I2.Loc;
using NaughtyAttributes;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	[RequireComponent(typeof(PachinkoBall))]
	[RequireComponent(typeof(Rigidbody2D))]
	public class MagnetBehavior : MonoBehaviour, IUpdateableBySimulation
	{
		public const float MAGNET_MIN_FORCE_THRESHOLD = 0.05f;
		public const float MAGNET_DISTANCE = 2.5f;
		public const float MAGNET_REGULAR_FORCE = 1.1f;
		public const float MAGNET_LONG_FORCE = 0.9f;
		public const float MAGNET_SPECIAL_PEG_FORCE = 6.0f;
		public const float MAGNET_FULL_STR_TIME = 4.0f;
		public const float MAGNET_WEAKENING_TIME = 8.0f;
		
		/// <summary>
		/// Layer names combined into the mask in OnEnable.
		/// </summary>
		[SerializeField] protected string[] _pegLayers = { "PegCollider", "Bombs" };

		private PachinkoBall _pachinko;
		/// <summary>
		/// Reused overlap buffer; if more than 30 colliders are in range, the extras are not seen.
		/// </summary>
		private Collider2D[] _nearbyPegs = new Collider2D[30];
		private Rigidbody2D _rigid;

		public float defaultFullStrengthDuration;
		public float defaultFadingDuration;

		private float _fullStrTime;
		private float _weakeningTime;
		private LayerMask _circleCastLayer;

		/// <summary>
		/// Until this runs both durations are zero, so a real ball's attraction ends at once.
		/// </summary>
		public void Initialize(float addedFullStrengthTime, float addedWeakeningTime)
		{
			_fullStrTime = defaultFullStrengthDuration + addedFullStrengthTime;
			_weakeningTime = defaultFadingDuration + addedWeakeningTime;
		}

		private void OnEnable()
		{
			_pachinko = GetComponent<PachinkoBall>();
			_rigid = GetComponent<Rigidbody2D>();
			_circleCastLayer = LayerMask.GetMask(_pegLayers);
		}

		/// <summary>
		/// Real-time path, limited to real balls in flight; simulated balls come through DoUpdate.
		/// </summary>
		private void FixedUpdate()
		{
			if (_pachinko.CurrentState == PachinkoBall.FireballState.FIRING && !_pachinko.IsDummy)
			{
				DoMagnetAttraction(Physics2D.defaultPhysicsScene);
			}
		}

		private void DoMagnetAttraction(PhysicsScene2D physicsScene2D)
		{
			// The time cutoff applies only to real balls; for a dummy the lerp below clamps force
			// to zero once fading is complete.
			if (!_pachinko.IsDummy && _pachinko.shotTime >= _fullStrTime + _weakeningTime) return;
			
			// With full 4 and weakening 8 at shotTime 8, weakenMod is 0.5 and force is halved;
			// with no weakening time the force stays full until the cutoff.
			float weakenMod = _weakeningTime > 0 ? (_pachinko.shotTime - _fullStrTime) / _weakeningTime : 0.0f;
			float strMod = _pachinko.shotTime <= _fullStrTime ? 0.0f : weakenMod;

			int numNearbyPegs = physicsScene2D.OverlapCircle(transform.position, MAGNET_DISTANCE, _nearbyPegs, _circleCastLayer);
			for (int i = 0; i < numNearbyPegs; i++)
			{
				Collider2D col = _nearbyPegs[i];
				if (col == null) continue;

				Peg peg = col.GetComponent<Peg>();
				// Disabled and indestructible pegs exert no pull.
				if (peg == null || peg.IsDisabled() || Peg.PegTypeIndestructible(peg.pegType)) continue;

				AddMagnetForce(peg.GetCenterOfPeg(), peg.GetMagnetForce(), strMod);
			}
		}

		private void AddMagnetForce(Vector3 centerOfPeg, float force, float forceMod)
		{
			Vector2 gravDir = centerOfPeg - transform.position;
			// A peg 1.25 units away gives 0.5; with force 1.1 at full strength the push is 1.1 /
			// 0.25 = 4.4.
			float normalizedDist = gravDir.magnitude / MAGNET_DISTANCE;

			// Below 5 percent of the radius, 0.125 units, no force is applied, keeping the inverse
			// square from blowing up.
			if (normalizedDist > MAGNET_MIN_FORCE_THRESHOLD)
			{
				float lerpForce = Mathf.Lerp(force, 0.0f, forceMod);
				_rigid.AddForce(gravDir.normalized * (lerpForce / (normalizedDist * normalizedDist)));
			}
		}

		private void OnValidate()
		{
			LocalizationParamsManager locManager = GetComponent<LocalizationParamsManager>();
			if (locManager != null)
			{
				locManager.SetParameterValue("MAGNET_ORB_FULL", defaultFullStrengthDuration.ToString(CultureInfo.InvariantCulture));
				locManager.SetParameterValue("MAGNET_ORB_WEAK", defaultFadingDuration.ToString(CultureInfo.InvariantCulture));
			}
		}

		public void DoUpdate(PhysicsScene2D physicsScene2D)
		{
			DoMagnetAttraction(physicsScene2D);
		}

		public void Disable(){}
	}
}
