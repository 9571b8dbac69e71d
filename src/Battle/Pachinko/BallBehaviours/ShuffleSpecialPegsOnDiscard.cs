using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	/// <summary>
	/// Marker component with no behaviour of its own.
	/// </summary>
	public class ShuffleSpecialPegsOnDiscard : MonoBehaviour
	{
		
	}
}
