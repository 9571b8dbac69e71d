/*
 * Keeps one background-music player that lasts across scene loads. It switches between a map
 * source and a battle source, and can play a one-off jingle over them. The first instance becomes
 * the shared `instance` and subscribes to the victory and shop-exit events. Any later instance
 * passes its own track to the shared one and then destroys itself. SetMapAudio and SetBattleAudio
 * pause the other source and set `_audioQueuedUp`, and CrossFade checks that flag after a jingle
 * to decide whether to resume the map source.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class BGMController : MonoBehaviour
{
    [Tooltip("This was an experiment that didn't work out too well. Maybe it just needs some work but hiding behind flag for now.")]
    public bool pauseAndResumeMapTracks = true;
    public bool pauseAndResumeBattleTracks = false;
    public bool forceOverride = false;
    public static BGMController instance;
    public AudioClip track;
    public AudioClip victoryTrack;
    public AudioClip shopExitJingle;
    public bool isBattleMusic = false;

    [SerializeField]
    private AudioMixer _bgmMixer;
    [SerializeField]
    private AudioMixer _sfxMixer;

    // should really be in variables scriptable object, but AudioMixer objects don't serialize well
    // in built-in unity scripting. values should still save since they're stored in mixer asset
    private float _bgmVol = 0.4f;
    private float _sfxVol = 0.4f;

    public float bgmVol
    {
        get { return _bgmVol; }
        // The slider value is turned into decibels, e.g. 0.4 gives log10(0.4) × 24 ≈ -9.6 dB and 1
        // gives 0 dB; the SFX setter uses 20 instead, so 0.4 gives about -8 dB.
        set { _bgmVol = value; _bgmMixer.SetFloat("BGMVolume", Mathf.Log10(_bgmVol) * 24); }
    }
    public float sfxVol
    {
        get { return _sfxVol; }
        set { _sfxVol = value; _sfxMixer.SetFloat("SFXVolume", Mathf.Log10(_sfxVol) * 20); }
    }

    public AudioSource mapAudioSource;
    public AudioSource battleAudioSource;

    public AudioSource oneTimeJingleAudioSource;

    private bool _audioQueuedUp = false;

    private void Awake()
    {
        // A later copy in a newly loaded scene only delivers its track to the surviving instance.
        // The flag is cleared first, but the Set call below sets it again.
        if (instance != null && instance != this)
        {
            instance._audioQueuedUp = false;
            // When `dataToLoad` is null the `?.` yields null, so the scene's own `track` is used.
            AudioClip specifiedMusic = StaticGameData.dataToLoad?.GetMusicOverride();
            if (specifiedMusic == null || forceOverride) specifiedMusic = track;

            if (isBattleMusic)
                instance.SetBattleAudio(specifiedMusic); //UI battle screen has bgm scripts too
            else
                instance.SetMapAudio(specifiedMusic);

            Destroy(gameObject);
        }
        else if (instance == null)
        {
            instance = this;
            // These lambdas start the coroutine on the surviving object, so the jingle outlives
            // scene changes.
            BattleController.OnVictory += () => { StartCoroutine(instance.SetVictoryAudio(victoryTrack)); };
            Scenarios.Shop.ShopManager.OnExitShopClicked += () => { StartCoroutine(instance.SetVictoryAudio(shopExitJingle)); };
            DontDestroyOnLoad(gameObject);
        }
    }

    private void Start()
    {
        // The saved preferences go through the properties so the mixers get the stored levels at
        // startup.
        bgmVol = PlayerPrefs.GetFloat("BGMVol", _bgmVol);
        sfxVol = PlayerPrefs.GetFloat("SFXVol", _sfxVol);

        mapAudioSource.clip = track;
        mapAudioSource.Play();
    }

    public void SetMapAudio(AudioClip newTrack)
    {
        isBattleMusic = false;
        battleAudioSource.Pause();
        _audioQueuedUp = true;
        // With this flag on, a null clip or the clip already loaded resumes from where it paused.
        // With it off, the code always restarts, even with a null clip.
        if (pauseAndResumeMapTracks)
            if (newTrack == null || (newTrack == mapAudioSource.clip))
            {
                mapAudioSource.UnPause();
                return;
            }

        battleAudioSource.Stop();
        mapAudioSource.clip = newTrack;
        mapAudioSource.Play();
    }

    public void SetBattleAudio(AudioClip newTrack)
    {
        isBattleMusic = true;
        _audioQueuedUp = true;
        mapAudioSource.Pause();
        // This is the same resume rule as the map source, but it is guarded by the battle flag,
        // which defaults to off.
        if (pauseAndResumeBattleTracks)
            if (newTrack == null || (newTrack == battleAudioSource.clip))
            {
                battleAudioSource.UnPause();
                return;
            }

        battleAudioSource.Stop();
        battleAudioSource.clip = newTrack;
        battleAudioSource.Play();
    }

    private IEnumerator SetVictoryAudio(AudioClip newTrack)
    {
        if (battleAudioSource.isPlaying)
            StartCoroutine(FadeOut(battleAudioSource, 0.5f, 0f));
        // The wait uses real time, so it runs even when timeScale is 0. It always lasts 0.5 s,
        // even if nothing was fading.
        yield return new WaitForSecondsRealtime(0.5f);

        oneTimeJingleAudioSource.clip = newTrack;
        oneTimeJingleAudioSource.Play();
        // After the jingle's length, CrossFade decides whether the map source resumes.
        StartCoroutine(CrossFade(oneTimeJingleAudioSource, mapAudioSource, newTrack.length));
    }

    private IEnumerator SetOneshotAudio(AudioClip newTrack, AudioSource fromSource, AudioSource toSource)
    {
        if (fromSource.isPlaying)
            StartCoroutine(FadeOut(fromSource, 0.5f, 0f));
        yield return new WaitForSecondsRealtime(0.5f);

        oneTimeJingleAudioSource.clip = newTrack;
        oneTimeJingleAudioSource.Play();
        StartCoroutine(CrossFade(fromSource, toSource, newTrack.length));
    }

    private IEnumerator CrossFade(AudioSource from, AudioSource to, float time)
    {
        yield return new WaitForSecondsRealtime(time);
        // A track set since the flag was last cleared wins: the map source stays as it is and the
        // flag is reset instead.
        if(!_audioQueuedUp)
            to.UnPause();
        else
            _audioQueuedUp = false;
    }

    public IEnumerator FadeOut(AudioSource source, float duration, float targetVolume) 
    {
        float currentTime = 0;
        float start = source.volume;             

        while (currentTime < duration) 
        {
            // Each frame advances by the fixed step rather than the real frame time. With a step
            // of 0.02 and a duration of 0.5, the fade lasts 25 frames whatever the frame rate.
            currentTime += Time.fixedDeltaTime;
            source.volume = Mathf.Lerp(start, targetVolume, currentTime / duration);
            yield return null;
        }
        // The source is paused and its volume restored, so a later UnPause plays at full volume.
        source.Pause();
        source.volume = start;
    }
}
