/*
 * Loads a gif from an address or a local path, decodes each frame into a Texture2D with its delay,
 * and cycles them on the first Renderer under the object. SetGifFromUrlCoroutine fetches the
 * bytes, and Decode refills the shared frames and delays lists. Show puts the current frame on the
 * material and sets when the next is due, and Update advances once that time passes. A
 * single-frame gif is shown but never advanced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Plays an animated gif on the object's renderer. The file is read from a path or an address,
/// decoded with StbImageSharp, and its frames shown in turn with their own delays.
/// </summary>
public class GifImage : MonoBehaviour
{
    public string gifUrl = "";
    public bool LoadOnStart { get; set; }
    public string LoadOnStartURL { get; set; }

    /// <summary>
    /// Null until a gif with at least one frame is decoded, and again after a failed decode.
    /// </summary>
    public Texture2D FirstTexture { get { return frames.Count > 0 ? frames[0] : null; } }

    private readonly List<Texture2D> frames = new List<Texture2D>();
    private readonly List<float> delays = new List<float>();
    private int current;
    private float nextFrameTime;

    // **************************************************
    void Start()
    {
        // Both properties must be set before Start for the gif to load by itself.
        if (LoadOnStart && !string.IsNullOrEmpty(LoadOnStartURL))
            SetGifFromUrl(LoadOnStartURL);
    }

    // **************************************************
    void Update()
    {
        if (frames.Count < 2 || Time.time < nextFrameTime)
            return;

        // Wraps to frame 0 after the last, e.g. with 3 frames, 2 becomes 0. At most one frame
        // advances per Update.
        current = (current + 1) % frames.Count;
        Show();
    }

    // **************************************************
    public void SetGifFromUrl(string _url)
    {
        StartCoroutine(SetGifFromUrlCoroutine(_url, null));
    }

    // **************************************************
    /// <summary>Loads and decodes the gif; the callback tells whether it has at least one frame.</summary>
    public IEnumerator SetGifFromUrlCoroutine(string _url, Action<bool> _callback)
    {
        gifUrl = _url;
        // Text without "://" is taken as a file path, made absolute and turned into a file URI for
        // UnityWebRequest.
        string url = _url.Contains("://") ? _url : new Uri(Path.GetFullPath(_url)).AbsoluteUri;

        using (UnityWebRequest uwr = UnityWebRequest.Get(url))
        {
            yield return uwr.SendWebRequest();

            // Decode runs only on a successful request, so a failed request keeps the previous
            // frames.
            bool ok = uwr.result == UnityWebRequest.Result.Success && Decode(uwr.downloadHandler.data);
            if (ok)
            {
                current = 0;
                Show();
            }
            _callback?.Invoke(ok);
        }
    }

    // **************************************************
    private bool Decode(byte[] _bytes)
    {
        frames.Clear();
        delays.Clear();
        try
        {
            using (MemoryStream stream = new MemoryStream(_bytes))
            {
                foreach (StbImageSharp.AnimatedFrameResult frame in StbImageSharp.ImageResult.AnimatedGifFramesFromStream(stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha))
                {
                    Texture2D tex = new Texture2D(frame.Width, frame.Height);
                    Color32[] pixels = new Color32[frame.Width * frame.Height];
                    // Gif rows run top to bottom, texture rows bottom to top.
                    for (int y = 0; y < frame.Height; y++)
                        for (int x = 0; x < frame.Width; x++)
                        {
                            int i = (y * frame.Width + x) * 4;
                            // Source index i is RGBA in gif row order. Row y lands in texture row
                            // Height-1-y, so with Height 4, row 0 becomes row 3.
                            pixels[(frame.Height - 1 - y) * frame.Width + x] = new Color32(frame.Data[i], frame.Data[i + 1], frame.Data[i + 2], frame.Data[i + 3]);
                        }
                    tex.SetPixels32(pixels);
                    tex.Apply();
                    frames.Add(tex);
                    // Delays are floored at 20 ms and stored in seconds: 0 ms gives 0.02 s and 100
                    // ms gives 0.1 s.
                    delays.Add(Mathf.Max(frame.DelayInMs, 20) / 1000f);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Gif not decoded: " + e.Message);
            // Frames decoded before the error are dropped, so Decode reports failure.
            frames.Clear();
        }
        return frames.Count > 0;
    }

    // **************************************************
    private void Show()
    {
        Renderer rend = GetComponentInChildren<Renderer>(true);
        if (rend != null)
            rend.material.mainTexture = frames[current];
        nextFrameTime = Time.time + delays[current];
    }
}
