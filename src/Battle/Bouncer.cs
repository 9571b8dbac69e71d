/*
 * An empty MonoBehaviour component with no fields or behavior.
 */
using Battle.Enemies;
using Battle.Pachinko;
using Relics;
using UnityEngine;
namespace Battle
{
    public class Bouncer : MonoBehaviour
    {

    }
}
