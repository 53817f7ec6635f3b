// The start's prefab table: what Resources.Load names, with just the parts the code looks up.
using System.Collections.Generic;
using com.pelvania.arvr;
using com.pelvania.blackboard.code;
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
                // The player canvas the scene editor switches on when it places the audio.
                Ui("Player", audio.transform, typeof(Canvas)).SetActive(false);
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
            CodePrefabs();
        }

        /// <summary>The code blocks CodeHandler (and the palette) use, by name.</summary>
        public static readonly string[] CodeBlocks = { "OnMarkerDetection", "OnPlaneDetection", "Far", "Close", "Separated", "Together", "OnTimer", "OnTouch", "Show", "KeepVisible", "HideOnNext" };

        /// <summary>
        /// Each block: Image, CanvasGroup, Drag (its type and the types it may stand beside), a label
        /// named after its key, and, for blocks that hold others, a child "container" with the Drop
        /// (the types it takes), DropSizeFitter and VerticalLayoutGroup. Start blocks (markers, plane)
        /// hold groups, triggers and Show blocks; groups hold triggers and Show blocks; a Show block
        /// holds one visibility block.
        /// </summary>
        static void CodePrefabs()
        {
            var start = DragAndDropHandler.TYPES.Start;
            var group = DragAndDropHandler.TYPES.Base;
            var trigger = DragAndDropHandler.TYPES.Up_Down;
            var show = DragAndDropHandler.TYPES.Middle;
            var visibility = DragAndDropHandler.TYPES.Child;
            var content = new[] { trigger, show };
            foreach (var marker in new[] { ("OnMarkerDetection", "on_marker_detection"), ("OnPlaneDetection", "on_plane_detection") })
                Resources.Table["Code/" + marker.Item1] = () =>
                {
                    var block = Block(marker.Item1, marker.Item2, start, new[] { start });
                    ConceptButton(block, "ConceptButton");
                    Container(block, new[] { group, trigger, show });
                    return block;
                };
            foreach (var name in new[] { "Far", "Close", "Separated", "Together" })
                Resources.Table["Code/" + name] = () => Container(Block(name, name.ToLower(), group, new[] { group }), content);
            Resources.Table["Code/OnTimer"] = () =>
            {
                var block = Block("OnTimer", "on_timer", trigger, content);
                Input("TimerInput", block.transform).text = "0";
                Text("seconds", block.transform);
                return block;
            };
            Resources.Table["Code/OnTouch"] = () => Block("OnTouch", "on_touch", trigger, content);
            Resources.Table["Code/Show"] = () =>
            {
                var block = Block("Show", "show", show, content);
                var dropdown = Ui("TypeDropdown", block.transform, typeof(UnityEngine.UI.Image)).AddComponent<TMPro.TMP_Dropdown>();
                dropdown.captionText = Text("Caption", dropdown.transform);
                ConceptButton(block, "ElementButton");
                return Container(block, new[] { visibility }, 1);
            };
            Resources.Table["Code/KeepVisible"] = () => Block("KeepVisible", "keep_visible", visibility, new DragAndDropHandler.TYPES[0]);
            Resources.Table["Code/HideOnNext"] = () => Block("HideOnNext", "hide_on_next", visibility, new DragAndDropHandler.TYPES[0]);
        }

        static GameObject Block(string name, string label, DragAndDropHandler.TYPES type, DragAndDropHandler.TYPES[] siblings)
        {
            var block = Ui(name, null, typeof(UnityEngine.UI.Image), typeof(CanvasGroup));
            ((RectTransform)block.transform).sizeDelta = new Vector2(300, 80);
            var drag = block.AddComponent<Drag>();
            drag.type = type;
            drag.conditions.siblings = new List<DragAndDropHandler.TYPES>(siblings);
            Text(label, block.transform);
            block.AddComponent<CodeSizeFitter>();
            return block;
        }

        /// <summary>The button that names the block's marker or element (its label is set by CodeHandler).</summary>
        static void ConceptButton(GameObject block, string name)
        {
            var button = Ui(name, block.transform, typeof(UnityEngine.UI.Image)).AddComponent<UnityEngine.UI.Button>();
            Text("Name", button.transform);
        }

        static GameObject Container(GameObject block, DragAndDropHandler.TYPES[] children, int limit = 0)
        {
            var container = Ui("container", block.transform, typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.VerticalLayoutGroup));
            ((RectTransform)container.transform).sizeDelta = new Vector2(260, 60);
            var drop = container.AddComponent<Drop>();
            drop.conditions.children = new List<DragAndDropHandler.TYPES>(children);
            drop.conditions.childLimit = limit;
            container.AddComponent<DropSizeFitter>();
            return block;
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
