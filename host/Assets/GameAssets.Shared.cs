// The assets that the menus, music and helpers around the game share, made anew at each boot as the
// engine would load them: the two audio mixers, the music and jingle clips, the peg sounds, the
// tutorial pages that an orb carries, and the terms of what these parts show (in two languages, so
// that the language switch changes the texts).
using Audio;
using I2.Loc;
using Tutorial;
using UnityEngine;
using UnityEngine.Audio;

namespace Host
{
    public static partial class GameAssets
    {
        private static SharedSet _shared;

        /// <summary>Made on first use after each boot (a boot clears the engine's objects).</summary>
        public static SharedSet Shared
        {
            get
            {
                if (_shared == null)
                {
                    EngineLoop.ResetAll -= ClearShared;
                    EngineLoop.ResetAll += ClearShared;
                    _shared = new SharedSet();
                }
                return _shared;
            }
        }

        // A new start of the program: the assets are loaded again.
        private static void ClearShared() => _shared = null;

        /// <summary>
        /// Gives an orb prefab its tutorial: pages of the terms "Tutorial/" + key + page number, and the
        /// player pref that marks it seen.
        /// </summary>
        private static TutorialElement AddTutorial(GameObject orbPrefab, string key, int pages)
        {
            string[] keys = new string[pages];
            for (int i = 0; i < pages; i++) keys[i] = key + (i + 1);
            return orbPrefab.AddComponent<TutorialElement>()
                .Set("prefSaveKey", "Tutorial_" + key)
                .Set("_tutorialTextLocKey", keys);
        }

        public class SharedSet
        {
            public readonly AudioMixer BgmMixer = new AudioMixer { name = "BGMMixer" };
            public readonly AudioMixer SfxMixer = new AudioMixer { name = "SFXMixer" };

            public readonly AudioClip MenuMusic = Clip("menu_theme", 60f);
            public readonly AudioClip ForestMusic = Clip("forest_map_theme", 60f);
            public readonly AudioClip CastleMusic = Clip("castle_map_theme", 60f);
            public readonly AudioClip BattleMusic = Clip("battle_theme", 60f);
            public readonly AudioClip RoomMusic = Clip("room_theme", 60f);
            public readonly AudioClip GameOverMusic = Clip("game_over_theme", 30f);
            public readonly AudioClip VictoryJingle = Clip("victory_jingle", 2f);
            public readonly AudioClip ShopExitJingle = Clip("shop_exit_jingle", 1.5f);

            public readonly PegSfx PegSounds = ScriptableObject.CreateInstance<PegSfx>()
                .Set("_regularPegClip", Clip("peg_hit", 0.2f))
                .Set("_critPegClip", Clip("crit_peg_hit", 0.3f))
                .Set("_resetPegClip", Clip("refresh_peg_hit", 0.3f))
                .Set("_bouncerPegClip", Clip("bouncer_peg_hit", 0.2f))
                .Set("_coinCollectedClip", Clip("coin_collected", 0.2f));
            public readonly AudioClip WallBounce = Clip("wall_bounce", 0.1f);
            public readonly AudioClip BombExplosion = Clip("bomb_explosion", 0.8f);

            public SharedSet()
            {
                LocalizationManager.LoadCsv(Terms);
                // The cursed orb's tutorial: shown the first time it is drawn.
                GameObject dud = Orb("Dud");
                if (dud != null && dud.GetComponent<TutorialElement>() == null) AddTutorial(dud, "Dud", 3);
            }

            private static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

            private const string Terms =
                "Key,English [en],French [fr]\n" +
                "Menu/Options,Options,Options\n" +
                "Menu/Paused,Paused,Pause\n" +
                "Menu/Resume,Resume,Reprendre\n" +
                "Menu/Restart,Restart,Recommencer\n" +
                "Menu/Abandon,Abandon run,Abandonner la partie\n" +
                "Menu/QuitToMenu,Quit to menu,Retour au menu\n" +
                "Menu/QuitToDesktop,Quit to desktop,Quitter le jeu\n" +
                "Menu/Music,Music,Musique\n" +
                "Menu/Sounds,Sounds,Sons\n" +
                "Menu/Language,Language,Langue\n" +
                "Menu/SpeedupLevel,Speed-up,Accélération\n" +
                "Menu/SpeedupMode,Speed-up button,Bouton d'accélération\n" +
                "Menu/ClickToAim,Click to aim,Cliquer pour viser\n" +
                "Menu/Vignette,Damage vignette,Vignette de dégâts\n" +
                "Menu/Screenshake,Screen shake,Tremblement\n" +
                "Menu/PauseOnFocusLost,Pause when unfocused,Pause hors de la fenêtre\n" +
                "Menu/HowToPlay,How to play,Comment jouer\n" +
                "Menu/Close,Close,Fermer\n" +
                "Options/Off,Off,Non\n" +
                "Options/On,On,Oui\n" +
                "Options/Low,Low,Faible\n" +
                "Options/Full,Full,Complet\n" +
                "Options/Hold,Hold,Maintenir\n" +
                "Options/Toggle,Toggle,Basculer\n" +
                "Options/Speed1_5,1.5x,1.5x\n" +
                "Options/Speed2,2x,2x\n" +
                "Options/Speed3,3x,3x\n" +
                "HowToPlay/Page1,Aim with the pointer and fire your orb into the pegs.,Visez avec le pointeur et tirez votre orbe dans les picots.\n" +
                "HowToPlay/Page2,Every peg hit adds damage; crit pegs make the shot critical.,Chaque picot touché ajoute des dégâts; les picots critiques rendent le tir critique.\n" +
                "HowToPlay/Page3,Refresh pegs bring back the pegs you hit.,Les picots de rafraîchissement ramènent les picots touchés.\n" +
                "Tutorial/Dud1,The cursed orb deals no damage.,L'orbe maudit n'inflige aucun dégât.\n" +
                "Tutorial/Dud2,Fire it or discard it to draw the next orb.,Tirez-le ou défaussez-le pour piocher l'orbe suivant.\n" +
                "Tutorial/Dud3,You will not see this again.,Vous ne reverrez plus ceci.\n";
        }
    }
}
