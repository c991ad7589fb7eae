/*
 * Keeps one music player alive across scene loads and changes its song with a fade-out. Each
 * static call first makes sure an instance exists, creating one with clips loaded from Resources
 * if needed. It then runs a coroutine on that instance which fades the current song out and starts
 * the next one.
 */
using System.Collections;
using UnityEngine;

public class MusicSource : MonoBehaviour {
	#region fields

	private static MusicSource _instance;

	private bool isFirstTime = true;

	private AudioSource source;

	public AudioClip[] songList;

	#endregion

	#region unityMethods

	void Awake()
	{
		// Singleton pattern
		if(_instance != null)
		{
			// Any later copy destroys itself, so only the first instance survives and persists
			// across loads.
			Destroy(this.gameObject);
			return;
		}

		_instance = this;
		DontDestroyOnLoad(this.gameObject);
		source = GetComponent<AudioSource> ();
	}

	#endregion

	#region coroutines

	/// <summary>
	/// Lowers the volume by 1 per second until it reaches zero, so a song at 0.25 fades out in
	/// about a quarter second. The local starts at 0.5, which makes the loop body run at least
	/// once.
	/// </summary>
	IEnumerator FadeOutSong(int index = -1)
	{
		float volume = 0.5f;
		float minVolume = 0f;
		float volGain = 1f;
		while(volume > minVolume)
		{
			source.volume -= Time.deltaTime * volGain;
			volume = source.volume;
			yield return new WaitForEndOfFrame();
		}

		print ("Level loaded: " + Application.loadedLevel);
		// An index of -1 picks the song at the loaded level's index, so songList needs an entry
		// for each level where this overload is used.
		if (index == -1)
			source.clip = songList [Application.loadedLevel];
		else
			source.clip = songList [index];
		source.Play ();
		// Restarts at 0.25 volume with no fade-in.
		source.volume = 0.25f;
	}

	#endregion

	#region methods

	public static void SwitchSong()
	{
		CreateMusicSource ();
		_instance.StartCoroutine (_instance.FadeOutSong ());
	}

	public static void SwitchSong(int index)
	{
		CreateMusicSource ();
		_instance.StartCoroutine (_instance.FadeOutSong (index));
	}

	private static void CreateMusicSource()
	{
		if (_instance == null) {
			GameObject musicSource = new GameObject ("MusicSource");
			// The AudioSource is added before MusicSource so that the new instance's Awake, which
			// runs during AddComponent, finds it.
			musicSource.AddComponent<AudioSource> ();
			_instance = musicSource.AddComponent<MusicSource> ();
			_instance.songList = new AudioClip[5];
			_instance.songList[0] = Resources.Load ("Audio/Music/Welcome to the Show") as AudioClip;
			_instance.songList [1] = Resources.Load ("Audio/Music/Intro-DynamicElectro") as AudioClip;
			_instance.songList [2] = Resources.Load ("Audio/Music/The Whip Theme") as AudioClip;
			_instance.songList [3] = Resources.Load ("Audio/Music/Tafi Maradi") as AudioClip;
			_instance.songList [4] = Resources.Load ("Audio/Music/Bongo Drum Sound 11") as AudioClip;
		}
	}

	public static void StopMusic()
	{
		CreateMusicSource ();
		_instance.source.Stop();
	}
	#endregion
}
