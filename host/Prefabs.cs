// The start's prefab table: what Resources.Load names, with just the parts the code looks up.
using com.pelvania.arvr;
using com.pelvania.common.data;
using com.pelvania.common.utils;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

namespace Player
{
    static partial class Build
    {
        public static void Prefabs()
        {
            Resources.Table["Elements/Image"] = () => Element<ImageDataHandler>("Image", PrimitiveType.Quad);
            Resources.Table["Elements/Gif"] = () =>
            {
                var gif = Element<GifDataHandler>("Gif", PrimitiveType.Quad);
                gif.AddComponent<GifImage>();
                return gif;
            };
            Resources.Table["Elements/Audio"] = () =>
            {
                var audio = Element<AudioDataHandler>("Audio", PrimitiveType.Quad, typeof(AudioSource));
                audio.GetComponent<AudioSource>().playOnAwake = false;
                return audio;
            };
            Resources.Table["Elements/Video"] = () => Element<VideoDataHandler>("Video", PrimitiveType.Quad, typeof(VideoPlayer));
            Resources.Table["Elements/Model"] = () => Obj("Model", null, typeof(ModelDataHandler));
            Resources.Table["Elements/Avatar"] = () => Obj("Avatar", null, typeof(AvatarDataHandler));
            Resources.Table["Elements/Text"] = () =>
            {
                // The text is on the root (a RectTransform, as TextMeshPro has it): Scene3DHandler.LoadText
                // looks it up while the copy is inactive, TextColliderHandler sizes the collider from it.
                var text = Ui("Text", null, typeof(TextMeshPro), typeof(TextDataHandler), typeof(TextColliderHandler), typeof(BoxCollider));
                var tmp = text.GetComponent<TextMeshPro>();
                tmp.fontSize = 10;
                tmp.color = Color.black;
                return text;
            };
            Resources.Table["Elements/ShadowPlane"] = () => Shape("ShadowPlane", PrimitiveType.Plane);
            Resources.Table["Elements/TargetVR"] = () =>
            {
                var target = Obj("TargetVR", null, typeof(BoxCollider));
                foreach (var node in new[] { "far", "close" })
                    Obj(node, target.transform, typeof(ContentsHandler)).SetActive(false);
                Shape("concept", PrimitiveType.Quad).transform.SetParent(target.transform, false);
                target.AddComponent<TargetsVRSimulator>();
                return target;
            };
            Resources.Table["Data/Avatar Configurations/Avatar Configuration Medium"] = () => ScriptableObject.CreateInstance<ReadyPlayerMe.AvatarConfig>();
        }

        /// <summary>A mesh object of a primitive's shape with a renderer (and a collider for taps).</summary>
        static GameObject Shape(string name, PrimitiveType type)
        {
            var go = Obj(name, null, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
            go.GetComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"));
            go.GetComponent<BoxCollider>().size = go.GetComponent<MeshFilter>().sharedMesh.bounds.size;
            return go;
        }

        /// <summary>A placed element: its shape and its data handler.</summary>
        static GameObject Element<T>(string name, PrimitiveType type, params System.Type[] components) where T : Component
        {
            var go = Shape(name, type);
            foreach (var c in components) go.AddComponent(c);
            go.AddComponent<T>();
            return go;
        }
    }
}
