/*
 * Base for alternate enemy actions: Awake caches the Enemy on this object, and subclasses supply
 * ConditionsMet and a TakeAction coroutine aimed at a target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.EnemyBehaviours
{
	public abstract class AlternateEnemyAction : MonoBehaviour
	{
		protected Enemies.Enemy _enemy;

		public abstract bool ConditionsMet();
		public abstract IEnumerator TakeAction(Vector3 target);

		protected virtual void Awake()
		{
			_enemy = GetComponent<Enemies.Enemy>();
		}
	}
}
