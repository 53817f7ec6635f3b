// Plain stand-in for the EasyAR Sense plug-in (namespace easyar), written for this project from the
// calls its scripts make. This file: CameraImageRenderer (hands out the camera image, which is the
// picture named by CameraImageRenderer.FrameFile, the start's `camera FILE`, else a blank frame) and
// VideoRecorder (counts the frames it is given and writes a short text file in place of a video).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace easyar
{
    /// <summary>
    /// Renders the camera image into a RenderTexture for whoever asks. Each request is answered
    /// once, on the next frame this component updates, with the camera and the texture; everyone
    /// asking is answered again when the texture is made anew (the picture's size changed). The
    /// texture's pixels follow FrameFile every frame.
    /// </summary>
    public class CameraImageRenderer : MonoBehaviour
    {
        /// <summary>The picture file the camera sees (set by the start); null for a blank frame.</summary>
        public static string FrameFile;

        const int BlankWidth = 640, BlankHeight = 480;

        readonly List<Action<Camera, RenderTexture>> handlers = new List<Action<Camera, RenderTexture>>();
        readonly List<Action<Camera, RenderTexture>> unanswered = new List<Action<Camera, RenderTexture>>();
        RenderTexture target;
        static Texture2D frame, blank;
        static string frameSource, missingWarned;
        static DateTime frameStamp;

        public void RequestTargetTexture(Action<Camera, RenderTexture> targetTextureEventHandler)
        {
            if (targetTextureEventHandler == null) return;
            if (!handlers.Contains(targetTextureEventHandler)) handlers.Add(targetTextureEventHandler);
            if (!unanswered.Contains(targetTextureEventHandler)) unanswered.Add(targetTextureEventHandler);
        }

        public void DropTargetTexture(Action<Camera, RenderTexture> targetTextureEventHandler)
        {
            handlers.Remove(targetTextureEventHandler);
            unanswered.Remove(targetTextureEventHandler);
        }

        void Update()
        {
            if (handlers.Count == 0) return;
            var picture = CurrentFrame();
            bool made = false;
            if (target == null || target.width != picture.width || target.height != picture.height)
            {
                target = new RenderTexture(picture.width, picture.height, 0);
                made = true;
            }
            Graphics.Blit(picture, target);

            var answer = made ? handlers.ToList() : unanswered.ToList();
            unanswered.Clear();
            var camera = GetComponent<Camera>() ?? Camera.main;
            foreach (var handler in answer) handler(camera, target);
        }

        /// <summary>The picture in FrameFile (read again when the file or its time changes), else a blank frame.</summary>
        internal static Texture2D CurrentFrame()
        {
            string file = FrameFile;
            if (!string.IsNullOrEmpty(file))
            {
                if (File.Exists(file))
                {
                    var stamp = File.GetLastWriteTimeUtc(file);
                    if (frame == null || frameSource != file || frameStamp != stamp)
                    {
                        frame = new Texture2D(2, 2);
                        if (!frame.LoadImage(File.ReadAllBytes(file)))
                            Debug.LogWarning("easyar: the camera frame '" + file + "' is not a picture");
                        frameSource = file;
                        frameStamp = stamp;
                    }
                    return frame;
                }
                if (missingWarned != file)
                {
                    Debug.LogWarning("easyar: no camera frame file '" + file + "'; the camera gives a blank frame");
                    missingWarned = file;
                }
            }
            if (blank == null) blank = new Texture2D(BlankWidth, BlankHeight, TextureFormat.RGBA32, false);
            return blank;
        }
    }

    public enum RecordStatus { OnStarted, OnStopped, FailedToStart, FileSucceeded, FileFailed, LogInfo, LogError }

    /// <summary>
    /// A recorder that encodes nothing: it counts the frames it is given between StartRecording and
    /// StopRecording, then writes a short text file saying so at FilePath (as the caller gives it,
    /// absolute or relative to the working folder).
    /// </summary>
    public class VideoRecorder : MonoBehaviour
    {
        public event Action<RecordStatus, string> StatusUpdate;

        public bool IsReady { get { return enabled; } }
        public string FilePath { get; set; } = "";
        public bool IsRecording { get; private set; }
        /// <summary>Frames given to RecordFrame in the current or last recording.</summary>
        public int FrameCount { get; private set; }

        public bool StartRecording()
        {
            if (!IsReady) { Status(RecordStatus.FailedToStart, "the recorder is not ready"); return false; }
            if (IsRecording) { Status(RecordStatus.FailedToStart, "already recording"); return false; }
            string folder = string.IsNullOrEmpty(FilePath) ? null : Path.GetDirectoryName(Path.GetFullPath(FilePath));
            if (folder == null || !Directory.Exists(folder))
            {
                Status(RecordStatus.FileFailed, "cannot write '" + FilePath + "'");
                return false;
            }
            IsRecording = true;
            FrameCount = 0;
            Status(RecordStatus.OnStarted, FilePath);
            return true;
        }

        public bool RecordFrame(RenderTexture texture)
        {
            if (!IsRecording || texture == null) return false;
            FrameCount++;
            return true;
        }

        public bool StopRecording()
        {
            if (!IsRecording) return false;
            IsRecording = false;
            try
            {
                File.WriteAllText(FilePath, "Recording of " + FrameCount + " frames by the EasyAR VideoRecorder stand-in (no video is encoded).\n");
            }
            catch (Exception e)
            {
                Status(RecordStatus.FileFailed, e.Message);
                return false;
            }
            Status(RecordStatus.FileSucceeded, FilePath);
            Status(RecordStatus.OnStopped, FilePath);
            return true;
        }

        void Status(RecordStatus status, string message)
        {
            StatusUpdate?.Invoke(status, message);
        }
    }
}
