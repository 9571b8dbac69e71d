/*
 * Counts destroyed enemies by subscribing to Enemy.OnEnemyDestroyed while enabled;
 * DontDestroyOnLoad keeps the running NumEnemiesKilled total across scene loads.
 */
using Battle;
using Battle.Enemies;
using Battle.StatusEffects;
using PixelCrushers.DialogueSystem;
using Relics;
using UnityEngine;

public class StatsController : MonoBehaviour
{
    public int NumEnemiesKilled;
    
    private void Start() {
        DontDestroyOnLoad(this);
    }

    private void OnEnable()
    {
        Enemy.OnEnemyDestroyed += IncrementKills;
    }

    private void OnDisable()
    {
        Enemy.OnEnemyDestroyed -= IncrementKills;
    }

    private void IncrementKills(Enemy enemy)
    {
        NumEnemiesKilled++;
    }
}
