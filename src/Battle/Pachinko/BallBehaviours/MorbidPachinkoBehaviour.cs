/*
 * On Start, a ball lacking one gets a child trigger named PoppedPegTrigger on layer 19, the same
 * size as its own collider.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	public class MorbidPachinkoBehaviour : MonoBehaviour
	{
		#region EnemyLookingForPooledBallMode

		private void Start()
		{
			if (transform.Find("PoppedPegTrigger")?.gameObject == null)
			{
				GameObject poppedPegTrigger = new GameObject("PoppedPegTrigger")
				{
					transform =
					{
						parent = transform,
						localPosition = Vector3.zero,
						localScale = Vector3.one,
					},
					layer = 19
				};

				CircleCollider2D circleCollider2D = poppedPegTrigger.AddComponent<CircleCollider2D>();
				circleCollider2D.isTrigger = true;
				// Needs a CircleCollider2D on the ball itself.
				circleCollider2D.radius = GetComponent<CircleCollider2D>().radius;
			}
		}
		
		#endregion
		
	}
}
