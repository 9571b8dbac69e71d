/*
 * An empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace PeglinLocalization
{
	public class GlobalLocalizationParams : MonoBehaviour
	{}
}
