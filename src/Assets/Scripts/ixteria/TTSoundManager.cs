/*
 * Loads an AudioClip from Resources by path and plays it once at the world origin.
 */
using UnityEngine;

namespace ixteria
{
	public class TTSoundManager
	{
		public static void PlaySoundEffect(string path) {
			AudioClip clip = Resources.Load(path, typeof(AudioClip)) as AudioClip;
			AudioSource.PlayClipAtPoint(clip, Vector3.zero);
		}
	}
}
