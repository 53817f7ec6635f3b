/*
 * Records what the camera renders while still passing every frame to the screen unchanged. Once
 * Setup supplies a recorder, each rendered frame goes to it, first run through the material when
 * one is given. Destroy frees the intermediate texture and removes the component.
 */
using UnityEngine;
using easyar;

namespace VideoRecording
{
    public class CameraRecorder : MonoBehaviour
    {
        private VideoRecorder videoRecorder;
        private Material externalMaterial;
        private RenderTexture rt;

        public void OnRenderImage (RenderTexture source, RenderTexture destination)
        {
            // The frame reaches the screen whether or not recording is active.
            Graphics.Blit (source, destination);

            if (videoRecorder)
            {
                if (externalMaterial)
                {
                    if (rt)
                    {
                        // The intermediate texture is recreated whenever the source size changes,
                        // so the recorded frame always matches the rendered size.
                        if (rt.width != source.width || rt.height != source.height)
                        {
                            DestroyImmediate (rt);
                        }
                    }
                    if (!rt)
                    {
                        rt = new RenderTexture (source.width, source.height, 0);
                    }

                    Graphics.Blit (source, rt, externalMaterial);
                    videoRecorder.RecordFrame (rt);
                }
                else
                {
                    videoRecorder.RecordFrame (source);
                }

            }
        }

        public void Setup (VideoRecorder recorder, Material material)
        {
            videoRecorder = recorder;
            externalMaterial = material;
        }

        public void Destroy ()
        {
            if (rt)
            {
                Destroy (rt);
            }

            Destroy (this);
        }
    }
}
