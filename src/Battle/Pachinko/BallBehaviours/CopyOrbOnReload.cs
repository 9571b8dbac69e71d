using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	/// <summary>
	/// Component with no members; it adds only its own type to an object.
	/// </summary>
	public class CopyOrbOnReload : MonoBehaviour
	{
	}
}
