/*
 * A ScriptableObject asset that holds the player's health variables and a relic manager. Its
 * methods change current and maximum health with relic effects applied, and copy health values
 * into Dialogue System Lua variables.
 */
using PixelCrushers.DialogueSystem;
using Relics;
using UnityEngine;

namespace Scenarios
{
    public class DialogueScriptableObjectInteractions : ScriptableObject
    {
        public RelicManager relicManager;
        public FloatVariable playerHealth;
        public FloatVariable playerMaxHealth; 

        public void PopulateDialogueHealthVars()
        {
            // halfMaxHealth is rounded down, so a maximum of 45 gives 22.
            DialogueLua.SetVariable("currentHealth", playerHealth.Value);
            DialogueLua.SetVariable("maxHealth", playerMaxHealth.Value);
            DialogueLua.SetVariable("halfMaxHealth", Mathf.FloorToInt(playerMaxHealth.Value / 2f));
        }

        public void HealPlayer(float heal)
        {
            playerHealth.Add(heal);
        }

        public void IncreaseMaxHealth(float health)
        {
            // A successful relic use adds one point, so a gain of 5 raises both maximum and
            // current health by 6.
            if (relicManager.AttemptUseRelic(RelicEffect.INCREASE_MAX_HP_GAIN))
            {
                health++;
            }
            playerMaxHealth.Add(health);
            playerHealth.Add(health);
        }

        public void ReduceMaxHealth(float health)
        {
            playerMaxHealth.Subtract(health);
            playerHealth.Add(0);
        }

        public void ReduceMaxHealthByHalf()
        {
            // Removes the floored half, so a maximum of 45 loses 22 and becomes 23.
            playerMaxHealth.Subtract(Mathf.FloorToInt(playerMaxHealth.Value / 2f));
            playerHealth.Add(0);
        }

        public void DamagePlayer(float damage)
        {
            // IMMORTAL cancels the damage entirely; otherwise REDUCE_LOST_HEALTH takes one point
            // off, so 5 damage becomes 4.
            if (relicManager.AttemptUseRelic(RelicEffect.IMMORTAL)) return;
            if (relicManager.AttemptUseRelic(RelicEffect.REDUCE_LOST_HEALTH))
            {
                damage--;
            }
            playerHealth.Subtract(damage);
        }

        public void DamagePlayerByDialogueVar(string damageVar)
        {
            // The named Lua variable is read as a float and then goes through the same relic
            // checks.
            DamagePlayer(DialogueLua.GetVariable(damageVar).asFloat);
        }
    }
}
