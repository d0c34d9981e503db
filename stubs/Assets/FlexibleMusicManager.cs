// Stand-in for the store asset FlexibleMusicManager, an audio player (a device): it loads an MP3,
// takes its length from the MP3's frames with NAudio, and counts the track as playing.
using System.Collections;
using System.IO;
using NAudio.Wave;
using UnityEngine;

public class FlexibleMusicManager : MonoBehaviour
{
    public static FlexibleMusicManager instance;

    public bool nowLoading;
    public bool isPlaying;
    double lengthSeconds;

    void Awake()
    {
        instance = this;
    }

    public IEnumerator LoadFile(string path)
    {
        nowLoading = true;
        yield return null;
        double seconds = 0;
        using (FileStream fs = File.OpenRead(path))
        {
            Mp3Frame frame;
            while ((frame = Mp3Frame.LoadFromStream(fs)) != null)
                seconds += (double)frame.SampleCount / frame.SampleRate;
        }
        lengthSeconds = seconds;
        isPlaying = true;
        nowLoading = false;
    }

    public float LengthInSeconds() => (float)lengthSeconds;

    public void Stop()
    {
        isPlaying = false;
        lengthSeconds = 0;
    }

    public void Pause() => isPlaying = false;
}
