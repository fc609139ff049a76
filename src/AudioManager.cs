/*
 * Picks a background clip for the current environment once at start, then keeps playback matched
 * to the audio setting every frame. Optotree and Optostation get fixed clips, and every other
 * environment, including unknown values, gets a random entry from MusicAudioClip.
 */
using System;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public AudioSource Source;

    public AudioClip[] MusicAudioClip;
    public AudioClip ForestAudioClip;
    public AudioClip SpaceAudioClip;


    void Start()
    {
        UnityEngine.Random.InitState((int)Time.time);
        switch (Variables.instance.CurrentEnvironment)
        {
            case Variables.Environment.Sphere:
                // Random.Range with int bounds excludes the upper bound, so the index stays in
                // 0..Length-1, and an empty array makes this lookup fail.
                Source.clip = MusicAudioClip[UnityEngine.Random.Range(0, MusicAudioClip.Length)];
                break;
            case Variables.Environment.Barany:
                Source.clip = MusicAudioClip[UnityEngine.Random.Range(0, MusicAudioClip.Length)];
                break;
            case Variables.Environment.Optotree:
                Source.clip = ForestAudioClip;
                break;
            case Variables.Environment.Optospace:
                Source.clip = MusicAudioClip[UnityEngine.Random.Range(0, MusicAudioClip.Length)];
                break;
            case Variables.Environment.Optostation:
                Source.clip = SpaceAudioClip;
                break;
            case Variables.Environment.Planetarium:
                Source.clip = MusicAudioClip[UnityEngine.Random.Range(0, MusicAudioClip.Length)];
                break;
            default:
                Source.clip = MusicAudioClip[UnityEngine.Random.Range(0, MusicAudioClip.Length)];
                break;
        }
    }
    void Update()
    {
        // Acts only when setting and state disagree, so Play is not restarted every frame; Pause
        // keeps the position, so re-enabling resumes the clip.
        if (Variables.instance.AudioIsEnabled != Source.isPlaying)
        {
            if (Variables.instance.AudioIsEnabled) Source.Play();
            else Source.Pause();
        }
    }
}
