/*
 * Plays background music and sound effects on a component with two music sources and one effects
 * source. A new track always loads into the inactive music source and is crossfaded in, or
 * switched at once if nothing is playing; FadeComplete then stops the old source and swaps the two
 * roles. Mute state follows player settings until a caller sets it directly. Effect clips load
 * lazily from Resources into SoundBank, and a busy effects source makes extra clips play as
 * one-shots.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Tyrant/Managers/Audio Manager")]
public class AudioManager : GameManager
{
    public AudioSource musicSource;
    public AudioSource musicSource2;
    public AudioSource soundfxSource;

	public float MusicCrossFadeTime = 2.0f;

    public Dictionary<string, AudioClip> SoundBank;
    public AudioClip DefaultSound; // default sound to play when clip name is invalid

    public string BGMusic;
	public string BGCombat;
    public string BGBoss;
    public string BGVictory;
    public string BGDefeat;

    /// <summary>
    /// Once a mute setter runs, these flags stop OnPlayerSettingUpdated from overriding the
    /// caller's choice.
    /// </summary>
    private bool _musicSet = false;
    private bool _soundSet = false;

    public bool MusicMuted
    {
        // Reports muted only when both music sources are muted.
        get { return musicSource.mute && musicSource2.mute; }
        set { 
            _musicSet = true;
            musicSource.mute = value;
            musicSource2.mute = value;
        }
    }

    public bool SoundMuted
    {
        get { return soundfxSource.mute; }
        set { 
            _soundSet = true;
            soundfxSource.mute = value;
        }
    }

	/// <summary>
	/// Active is the source currently heard; inactive receives the next track. FadeComplete swaps
	/// them.
	/// </summary>
	protected AudioSource _activeMusicSource;
	protected AudioSource _inactiveMusicSource;
	/// <summary>
	/// True from resume until the resume tween completes; pause events during that time are
	/// ignored.
	/// </summary>
	protected bool _appResuming;

	public override void Startup()
    {
		_activeMusicSource = musicSource;
		_inactiveMusicSource = musicSource2;

        SoundBank = new Dictionary<string, AudioClip>();
      
        // Must come before OnPlayerSettingUpdated, which returns early unless the status is
        // Started; the sources above must be assigned before PlayDefaultMusic.
        _status = TManagerStatus.Started;

        OnPlayerSettingUpdated();

        PlayDefaultMusic();
    }

    void OnEnable()
    {
        Messenger.AddListener(GameEvent.PLAYER_SETTING_UPDATED, OnPlayerSettingUpdated);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(GameEvent.PLAYER_SETTING_UPDATED, OnPlayerSettingUpdated);
    }

    public override void Shutdown() { _status = TManagerStatus.Shutdown; }

    void OnPlayerSettingUpdated()
    {
        if(_status != TManagerStatus.Started)
        {
            return;
        }

        // if not explicitly set, sync up with player settings
        if(!_soundSet)
        {
            soundfxSource.mute = (Managers.Player.SoundSetting == false);
        }

        if(!_musicSet)
        {
            musicSource.mute = (Managers.Player.MusicSetting == false);
            musicSource2.mute = (Managers.Player.MusicSetting == false);
        }
    }

	// Silence the music while paused and fade it back in when the app resumes
	void OnApplicationPause(bool paused)
	{
		// Ignores pauses before Startup and while a resume fade is still running.
		if(_appResuming || _activeMusicSource == null)
		{
			return;
		}

		if (paused) 
		{
			_activeMusicSource.volume = 0.0f;
		} 
		else 
		{
			_appResuming = true;
			
			DoResumeFade();
		}
	}

	void DoResumeFade()
	{
		if(_activeMusicSource == null)
		{
			_appResuming = false;
			return;
		}

		_activeMusicSource.volume = 0.0f;
		
		Hashtable args = new Hashtable();
		// The fade runs from 0.1 up to full volume over MusicCrossFadeTime after a 0.1 second
		// delay; this tween is unnamed, so StopByName("MusicCrossFade") in PlayMusic leaves it
		// running.
		args.Add("from", 0.1f);
		args.Add("to", 1.0f);
		args.Add("delay", 0.1f);
		args.Add("time", MusicCrossFadeTime);
		args.Add("onupdate", "FadeResumeCallBack");
		args.Add("oncomplete", "FadeResumeComplete");
		
		iTween.ValueTo(gameObject, args);
	}

	void FadeResumeCallBack(float newValue)
	{
		_activeMusicSource.volume = newValue;
	}

	void FadeResumeComplete()
	{
		_appResuming = false;
	}


	public void MuteAll()
    {
        MusicMuted = true;
        SoundMuted = true;
    }
    
    // music functions
    public void PlayBossMusic()
    {
        PlayMusic(BGBoss);
    }

	public void PlayCombatMusic()
	{
		PlayMusic(BGCombat);
	}

    public void PlayDefaultMusic()
    {
        PlayMusic(BGMusic);
    }

    public IEnumerator PlayDefaultMusicWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Stopping first leaves the active source idle, so PlayMusic switches to the default track
        // instantly instead of crossfading.
        StopMusic();
        PlayDefaultMusic();
    }

    public void PlayMusic(string clipname)
    {
        // Music clips load from Resources under Audio/Music, unlike effects, which load under
        // Audio.
        PlayMusic(Resources.Load("Audio/Music/" + clipname) as AudioClip);
    }

    public void PlayMusic(AudioClip clip)
    {
        if (musicSource == null)
        {
            Debug.LogError("music source not set");
            return;
        }

		//if already playing don't do anything.
		if((_activeMusicSource.clip == clip && _activeMusicSource.isPlaying) ||
		   (_inactiveMusicSource.clip == clip && _inactiveMusicSource.isPlaying))
		{
			Debug.Log("Cannot play music " + clip.name + " because it is already playing.");
			return;
		}

		// A playing inactive source means a crossfade is still running; finish it at once.
		if(_inactiveMusicSource.isPlaying)
		{
			// Finishing early stops the outgoing source and swaps, so the half-faded track becomes
			// active and the freed source can take the new clip.
			iTween.StopByName(gameObject, "MusicCrossFade");
			FadeComplete();
		}

		_inactiveMusicSource.clip = clip;
		_inactiveMusicSource.Play();

		if(_activeMusicSource.isPlaying)
		{
			// need to be able to handle a case where music switches while another music clip is transitioning
			DoFade();
		}
		else
		{
			// have problem when music starts muted, so we scale up the music manually
			FadeCallBack(1.0f);
			FadeComplete();
		}
    }

	public void DoFade()
	{
		Debug.Log ("Fading music out");
		_inactiveMusicSource.volume = 0.0f;
		
		Hashtable args = new Hashtable();
		args.Add("from", 0.1f);
		args.Add("to", 1.0f);
		args.Add("time", MusicCrossFadeTime);
		// The name lets PlayMusic stop this tween if another track is requested mid-fade.
		args.Add("name", "MusicCrossFade");
		args.Add("onupdate", "FadeCallBack");
		args.Add("oncomplete", "FadeComplete");
		
		iTween.ValueTo(gameObject, args);
	}

	void FadeCallBack(float newValue)
	{
		_inactiveMusicSource.volume = newValue;
		// The two volumes always sum to one; at 0.1 the new track is at 0.1 and the old at 0.9.
		_activeMusicSource.volume = (1.0f - newValue);
	}

	void FadeComplete()
	{
		//turn off the old source
		_activeMusicSource.Stop();

		//swap the sources
		AudioSource temp = _inactiveMusicSource;
		_inactiveMusicSource = _activeMusicSource;
		_activeMusicSource = temp;
	}

    public void StopMusic()
    {
        _activeMusicSource.Stop();
    }

    public IEnumerator StopMusicAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        _activeMusicSource.Stop();
    }

    public void PauseMusic()
    {
        _activeMusicSource.Pause();
    }

    public void ResumeMusic()
    {
        _activeMusicSource.Play();
    }

	// sound effect functions
    public void PlaySound(AudioClip clip)
    {
        PlaySound(clip, true);
    }

    public void PlaySound(AudioClip clip, bool playDefault)
    {
        // Overflow clips play on a separate temporary source that ignores soundfxSource.mute, so
        // this early return is what silences them.
        if (SoundMuted) { return; }

        if (clip == null)
        {
            // can substitute null clip with default sound
            if (playDefault)
            {
                PlaySoundDefault();
            }
        }

        if (soundfxSource != null && !soundfxSource.isPlaying)
        {
            soundfxSource.clip = clip;
            soundfxSource.Play();
        }
        else
        {
            // support multiple clips at the same time
            if(clip != null)
            {
                // Plays at the effects source's position and volume so overlapping clips sound
                // like the main one.
                AudioSource.PlayClipAtPoint(clip, soundfxSource.transform.position, soundfxSource.volume);
            }
        }
    }

    public void PlaySound(string clipName)
    {
        PlaySound(clipName, true);
    }

    public void PlaySound(string clipName, bool playDefault)
    {
        AudioClip clip = GetSound(clipName);
        if (clip != null) 
        { 
            PlaySound(clip);
        }
        else
        {
            if (playDefault)
            {
                PlaySoundDefault();
            }
        }
    }

    public IEnumerator PlaySoundWithDelay(string clipName, bool playDefault, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlaySound(clipName, playDefault);
    }

    // returns null when missing sound
    public AudioClip GetSound(string clipName)
    {
        // Returns null before Startup has created SoundBank.
        if (clipName == string.Empty || SoundBank == null) { return null; }

        AudioClip soundAudioClip = null;

        if (SoundBank.ContainsKey(clipName))
        {
            soundAudioClip = SoundBank[clipName];
        }
        else
        {
            AudioClip resourceClip = Resources.Load<AudioClip>("Audio/" + clipName);
            if (resourceClip == null)
            {
                Debug.Log("Missing sound: " + clipName);
                return null;
            }
            // The cache stores a copy of the loaded clip, so later calls for the same name return
            // that same instance without touching Resources.
            soundAudioClip = (AudioClip)GameObject.Instantiate(resourceClip);
            SoundBank[clipName] = soundAudioClip;
        }

        return soundAudioClip;
    }

    public bool isPreLoaded(string clipName)
    {
        return SoundBank != null && SoundBank.ContainsKey(clipName);
    }

    public IEnumerator PreLoadSFX(string clipName)
    {
        GetSound(clipName);
        // Loading is synchronous; the coroutine finishes in the same frame it starts.
        yield break;
    }

    public void PlaySoundDefault()
    {
        if (DefaultSound == null) { return; }
        PlaySound(DefaultSound);
    }

    public void StopSound(string clipName)
    {
        if (!soundfxSource.isPlaying) { return; }

        // Only the dedicated effects source can be stopped, and only while it plays the cached
        // clip for this name; overflow one-shots keep playing.
        if (SoundBank.ContainsKey(clipName) && soundfxSource.clip == SoundBank[clipName])
        {
            soundfxSource.Stop();
        }
    }

    public string RandomizeClip(string clipName, int range)
    {
        string fullClipName = string.Empty;

        if (clipName != null)
        {
            // The integer overload of Random.Range excludes its maximum, so clipName "hit" with
            // range 4 yields hit_1, hit_2 or hit_3.
            fullClipName = clipName + "_" + UnityEngine.Random.Range(1, range);
        }

        return fullClipName;
    }
}
