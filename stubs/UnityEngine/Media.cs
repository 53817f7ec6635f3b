// Stand-in for Unity's audio, video and animation types, written for this project: an AudioClip
// holds real samples; playback only keeps time (a clip plays for its length in player time); the
// microphone records the sound file that the player names (mic FILE), else silence; a video has
// no frames of its own (its first frame is blank).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0 : (float)samples / frequency; } }
        public AudioDataLoadState loadState { get; internal set; } = AudioDataLoadState.Loaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }
        public bool GetData(float[] target, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, target, 0, Math.Max(0, Math.Min(target.Length, data.Length - offsetSamples * channels)));
            return true;
        }
        public bool SetData(float[] source, int offsetSamples)
        {
            Array.Copy(source, 0, data, offsetSamples * channels, Math.Max(0, Math.Min(source.Length, data.Length - offsetSamples * channels)));
            return true;
        }

        /// <summary>Reads a PCM wav file (8, 16, 24 or 32-bit integer, or 32-bit float); null when it is not one.</summary>
        internal static AudioClip FromWav(byte[] bytes, string name)
        {
            try
            {
                using (var r = new BinaryReader(new MemoryStream(bytes)))
                {
                    if (new string(r.ReadChars(4)) != "RIFF") return null;
                    r.ReadInt32();
                    if (new string(r.ReadChars(4)) != "WAVE") return null;
                    int format = 1, ch = 1, rate = 44100, bits = 16;
                    while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
                    {
                        string id = new string(r.ReadChars(4));
                        int size = r.ReadInt32();
                        if (id == "fmt ")
                        {
                            format = r.ReadInt16(); ch = r.ReadInt16(); rate = r.ReadInt32(); r.ReadInt32(); r.ReadInt16(); bits = r.ReadInt16();
                            r.BaseStream.Position += size - 16;
                        }
                        else if (id == "data")
                        {
                            int bytesPer = bits / 8, count = Math.Min(size, (int)(r.BaseStream.Length - r.BaseStream.Position)) / bytesPer;
                            var samples = new float[count];
                            for (int i = 0; i < count; i++)
                                samples[i] = format == 3 ? r.ReadSingle()
                                    : bits == 8 ? (r.ReadByte() - 128) / 128f
                                    : bits == 16 ? r.ReadInt16() / 32768f
                                    : bits == 24 ? ((r.ReadByte() | r.ReadByte() << 8 | (sbyte)r.ReadByte() << 16) / 8388608f)
                                    : r.ReadInt32() / 2147483648f;
                            var clip = Create(name, count / ch, ch, rate, false);
                            clip.SetData(samples, 0);
                            return clip;
                        }
                        else r.BaseStream.Position += size;
                    }
                }
            }
            catch (EndOfStreamException) { }
            return null;
        }
    }

    public class AudioSource : Behaviour
    {
        float startedAt = -1;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        /// <summary>Playing for the clip's length in player time, or forever when looping.</summary>
        public bool isPlaying { get { return startedAt >= 0 && clip != null && (loop || Time.time - startedAt < clip.length); } }
        public void Play() { startedAt = Time.time; }
        public void Stop() { startedAt = -1; }
    }

    public class AudioListener : Behaviour { }

    /// <summary>Records from the sound file that the player names (mic FILE), else silence.</summary>
    public static class Microphone
    {
        /// <summary>Set by the start's mic command.</summary>
        public static string SourceFile;
        static AudioClip recording;
        static float startedAt;
        /// <summary>
        /// Always this one name, unlike Unity, which lists the recording devices the machine has.
        /// </summary>
        public static string[] devices { get { return new[] { "Microphone" }; } }
        /// <summary>
        /// deviceName and loop are ignored here, so the recording is filled once from the file and
        /// never wraps, unlike Unity, where a looping recording keeps overwriting the clip from its
        /// start.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            if (SourceFile != null && File.Exists(SourceFile))
            {
                var source = AudioClip.FromWav(File.ReadAllBytes(SourceFile), "mic");
                if (source != null)
                {
                    var data = new float[source.samples * source.channels];
                    source.GetData(data, 0);
                    // Resampled to the frequency asked (nearest sample), first channel only.
                    var mono = new float[Math.Min((int)((long)source.samples * frequency / source.frequency), recording.samples)];
                    for (int i = 0; i < mono.Length; i++) mono[i] = data[(int)((long)i * source.frequency / frequency) * source.channels];
                    recording.SetData(mono, 0);
                }
            }
            startedAt = Time.time;
            return recording;
        }
        public static void End(string deviceName) { recording = null; }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1;
    }
    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float length { get { return clip.length; } }
    }
    /// <summary>Legacy animation: clips play for their length in player time.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        float endsAt = -1;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get { return endsAt >= 0 && (wrapMode == WrapMode.Loop || Time.time < endsAt); } }
        public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
        public bool Play(string name) { var s = this[name]; if (s == null) return false; endsAt = Time.time + s.length; return true; }
        public IEnumerator GetEnumerator() { return states.GetEnumerator(); }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
    public class Avatar : Object { }
    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        internal string stateName;
    }
    /// <summary>Plays a state of its controller for the clip's length in player time.</summary>
    public class Animator : Behaviour
    {
        string state;
        float startedAt;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public void Play(string stateName) { Play(stateName, 0, 0); }
        /// <summary>
        /// layer and normalizedTime are ignored and the state is timed from this call, unlike
        /// Unity, which starts the state at the normalized time given.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; startedAt = Time.time; }
        public void Rebind() { state = null; }
        /// <summary>
        /// Empty here, unlike Unity, where it advances the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        /// <summary>
        /// Always false, unlike Unity, which reports true while a transition on the layer runs.
        /// </summary>
        public bool IsInTransition(int layer) { return false; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            var clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c.name == state);
            float len = clip?.length ?? 1;
            return new AnimatorStateInfo { stateName = state, length = len, normalizedTime = (Time.time - startedAt) / len };
        }
    }
}

namespace UnityEngine.Animations { }
namespace UnityEngine.Playables { }

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    /// <summary>Plays for time only; a prepared video has one blank frame of its own size (640x360).</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;
        string address;
        /// <summary>A new address on an active player that plays on awake starts it (it prepares at the next frame).</summary>
        public string url
        {
            get { return address; }
            set { address = value; if (playOnAwake && isActiveAndEnabled && !string.IsNullOrEmpty(value)) Runtime.NextFrame(() => { if (this && address == value) Play(); }); }
        }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPrepared { get; private set; }
        float startedAt = -1;
        /// <summary>Playing for the video's length in player time, or forever when looping.</summary>
        public bool isPlaying { get { return startedAt >= 0 && (isLooping || Time.time - startedAt < length); } }
        public Texture texture { get; private set; }
        public double time { get; set; }
        public long frame { get; set; }
        /// <summary>
        /// Fixed at one second, unlike Unity, which gives the length of the clip or url.
        /// </summary>
        public double length { get { return 1; } }

        /// <summary>
        /// Runs at once and raises prepareCompleted or errorReceived before returning, unlike
        /// Unity, where preparation finishes later.
        /// </summary>
        public void Prepare()
        {
            string path = url;
            if (path != null && path.StartsWith("file://")) path = Uri.UnescapeDataString(new Uri(path).LocalPath);
            if (string.IsNullOrEmpty(path) || !path.Contains("://") && !File.Exists(path))
            {
                errorReceived?.Invoke(this, "Cannot read file " + url);
                return;
            }
            var tex = new Texture2D(640, 360);
            texture = tex;
            if (targetTexture != null) Graphics.Blit(tex, targetTexture);
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }
        public void Play() { if (!isPrepared) Prepare(); if (!isPrepared) return; startedAt = Time.time; }
        /// <summary>
        /// Forgets the start time, so a later Play starts over, unlike Unity, which resumes from
        /// where it paused.
        /// </summary>
        public void Pause() { startedAt = -1; }
        public void Stop() { startedAt = -1; isPrepared = false; time = 0; }
    }
}
