using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Saves clips as 16-bit PCM wav files and trims the silence around a recording.
/// </summary>
public static class AudioRecorder
{
    /// <summary>Writes the clip to the path as a wav file; ".wav" is added when missing.</summary>
    public static bool Save(string _path, AudioClip _clip)
    {
        if (!_path.ToLower().EndsWith(".wav"))
            _path += ".wav";

        Directory.CreateDirectory(Path.GetDirectoryName(_path));

        float[] samples = new float[_clip.samples * _clip.channels];
        _clip.GetData(samples, 0);

        using (BinaryWriter writer = new BinaryWriter(File.Create(_path)))
        {
            int dataSize = samples.Length * 2;
            writer.Write(new char[] { 'R', 'I', 'F', 'F' });
            writer.Write(36 + dataSize);
            writer.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)_clip.channels);
            writer.Write(_clip.frequency);
            writer.Write(_clip.frequency * _clip.channels * 2);
            writer.Write((short)(_clip.channels * 2));
            writer.Write((short)16);
            writer.Write(new char[] { 'd', 'a', 't', 'a' });
            writer.Write(dataSize);
            foreach (float sample in samples)
                writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
        }
        return true;
    }

    /// <summary>
    /// A copy of the clip without the leading and trailing frames whose samples are all at or
    /// below the level _min; the clip itself when nothing is above it.
    /// </summary>
    public static AudioClip TrimSilence(AudioClip _clip, float _min)
    {
        float[] samples = new float[_clip.samples * _clip.channels];
        _clip.GetData(samples, 0);

        int first = -1, last = -1;
        for (int i = 0; i < samples.Length; i++)
        {
            if (Mathf.Abs(samples[i]) > _min)
            {
                if (first < 0)
                    first = i / _clip.channels;
                last = i / _clip.channels;
            }
        }

        if (first < 0)
            return _clip;

        int frames = last - first + 1;
        float[] trimmed = new float[frames * _clip.channels];
        Array.Copy(samples, first * _clip.channels, trimmed, 0, trimmed.Length);

        AudioClip clip = AudioClip.Create(_clip.name, frames, _clip.channels, _clip.frequency, false);
        clip.SetData(trimmed, 0);
        return clip;
    }
}
