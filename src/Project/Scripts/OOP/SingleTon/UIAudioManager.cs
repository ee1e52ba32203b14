/*
 * Plays UI sound effects through the AudioSource on the UIAudioManager found in the scene. The
 * static PlaySound overloads locate that instance on first use. They pick a clip by array index,
 * by sound type or by button class, and play it as a one-shot. Nothing plays when no manager
 * exists or no sound matches.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
[RequireComponent(typeof(AudioSource))]
public class UIAudioManager : MonoBehaviour
{
	public enum SoundType
	{
		CommonButton = 0,
		ToggleButton = 1,
		TabButton = 2,
		Notice = 4,
		Warning = 5,
	}

	[Serializable]
	public class SoundOption
	{
		public AudioClip clip;
		public float volume;
	}

	public bool refreshAssets;
	public AudioClip[] clips;

	public SoundOption commonButtonSound;
	public SoundOption toggleButtonSound;
	public SoundOption tabButtonSound;
	public SoundOption listItemSound;

	public SoundOption noticeSound;
	public SoundOption warningSound;

	protected static UIAudioManager _instance = null;
	protected static bool _isAvailable { get { return _Instance != null; } }
	protected static UIAudioManager _Instance
	{
		get
		{
			if (_instance == null)
			{
				// The search runs again on each access while nothing is found; once found, the
				// instance is reused.
				_instance = FindObjectOfType(typeof(UIAudioManager)) as UIAudioManager;
			}

			return _instance;
		}
	}

	public static void PlaySound(int audioIndex)
	{
		if (!_isAvailable)
		{
			return;
		}

		UIAudioManager instance = _Instance;
		// Out-of-range indices are ignored, and clips played this way use full volume.
		if (audioIndex >= instance.clips.Length || audioIndex < 0)
		{
			return;
		}

		_PlaySound(instance, new SoundOption() { clip = instance.clips[audioIndex], volume = 1f });
	}

	public static void PlaySound(SoundType soundType)
	{
		if (!_isAvailable)
		{
			return;
		}

		UIAudioManager instance = _Instance;
		SoundOption soundOption = instance._GetSound(soundType);
		if (soundOption == null)
		{
			return;
		}

		_PlaySound(instance, soundOption);
	}

	public static void PlaySound(UIButtonBase button)
	{
		if (!_isAvailable)
		{
			return;
		}

		UIAudioManager instance = _Instance;
		SoundOption soundOption = instance._GetSound(button);
		if (soundOption == null)
		{
			return;
		}

		_PlaySound(instance, soundOption);
	}

	protected static void _PlaySound(UIAudioManager audioManager, SoundOption sound)
	{
		// PlayOneShot lets overlapping clicks play over each other without stopping the current
		// clip.
		audioManager.audio.PlayOneShot(sound.clip, sound.volume);
	}

	public string path = "Sounds/SFX";

	protected void Update()
	{
	}

	protected SoundOption _GetSound(SoundType soundType)
	{
		switch (soundType)
		{
		case SoundType.CommonButton:
			return commonButtonSound;
		case SoundType.ToggleButton:
			return toggleButtonSound;
		case SoundType.TabButton:
			return tabButtonSound;
		case SoundType.Notice:
			return noticeSound;
		case SoundType.Warning:
			return warningSound;
		}

		// Any value without a case, such as 3, yields null and no sound.
		return null;
	}

	protected virtual SoundOption _GetSound(UIButtonBase button)
	{
		// The types are checked in this order, so a button matching more than one test gets the
		// first match's sound.
		if (button is UICommonButton)
		{
			return commonButtonSound;
		}
		else if (button is UITabButton2)
		{
			return tabButtonSound;
		}
		else if (button is UIToggleButton)
		{
			return toggleButtonSound;
		}
		else if (button is UIListItem3)
		{
			return listItemSound;
		}

		return null;
	}
}
