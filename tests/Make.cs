// Test data: pictures, QR codes and projects stored through the app's own FilesHelper and Data,
// as the project editor leaves them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;

namespace Tests
{
    static class Make
    {
        /// <summary>The test files folder, beside the player's data folder.</summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(Play.DataPath, "..", "player-tests-files-" + System.Environment.ProcessId));

        /// <summary>A file of the test files folder with those bytes; its full path.</summary>
        public static string File(string name, byte[] bytes)
        {
            string path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>A small PNG of one colour in the test folder.</summary>
        public static string Picture(string name, byte shade = 90)
        {
            var tex = new Texture2D(64, 48);
            tex.SetPixels(Enumerable.Repeat((Color)new Color32(shade, 120, 200, 255), 64 * 48).ToArray());
            return File(name + ".png", tex.EncodeToPNG());
        }

        /// <summary>A small .glb: one triangle, 1 wide and 2 high, on a node named Body.</summary>
        public static string Glb(string name)
        {
            string json = "{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"nodes\":[0]}],\"nodes\":[{\"mesh\":0,\"name\":\"Body\"}],"
                + "\"meshes\":[{\"primitives\":[{\"attributes\":{\"POSITION\":0},\"indices\":1}]}],\"buffers\":[{\"byteLength\":44}],"
                + "\"bufferViews\":[{\"buffer\":0,\"byteOffset\":0,\"byteLength\":36},{\"buffer\":0,\"byteOffset\":36,\"byteLength\":6}],"
                + "\"accessors\":[{\"bufferView\":0,\"componentType\":5126,\"count\":3,\"type\":\"VEC3\",\"min\":[0,0,0],\"max\":[1,2,0]},"
                + "{\"bufferView\":1,\"componentType\":5123,\"count\":3,\"type\":\"SCALAR\"}]}";
            while (json.Length % 4 != 0) json += " ";
            var bin = new MemoryStream();
            var w = new BinaryWriter(bin);
            foreach (var f in new float[] { 0, 0, 0, 1, 0, 0, 0, 2, 0 }) w.Write(f);
            foreach (var i in new ushort[] { 0, 1, 2, 0 }) w.Write(i);
            var glb = new MemoryStream();
            var g = new BinaryWriter(glb);
            g.Write(0x46546C67); g.Write(2); g.Write(12 + 8 + json.Length + 8 + (int)bin.Length);
            g.Write(json.Length); g.Write(0x4E4F534A); g.Write(System.Text.Encoding.ASCII.GetBytes(json));
            g.Write((int)bin.Length); g.Write(0x004E4942); g.Write(bin.ToArray());
            return File(name + ".glb", glb.ToArray());
        }

        /// <summary>A PNG of a QR code holding the text.</summary>
        public static string QR(string text, string name)
        {
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300, Margin = 2 } };
            var data = writer.Write(text);
            var png = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(data.Pixels, data.Width, data.Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return File(name + ".png", png.ToArray());
        }

        /// <summary>A saved project with scenes each holding the given number of concepts, each with an image.</summary>
        public static Project Project(string name, int type, int concepts, int scenes = 1, bool picture = true)
        {
            var project = new Project { id = Data.NextProjectID++, name = name, type = type, tags = new string[0] };
            project.scenes = Enumerable.Range(0, scenes).Select(i => Scene(name + i, concepts)).ToArray();
            Data.CurrentContentType = Data.ContentType.project;
            if (picture) project.thumbnail = FilesHelper.SaveFileToArchive(Utils.local_server_archive + "projects/" + FilesHelper.GetThumbnail(Picture(name + "-thumb")));
            Data.AllProjects.projects = Data.AllProjects.projects.Concat(new[] { project }).ToArray();
            Data.SaveProjects();
            return project;
        }

        /// <summary>A scene as the scene editor saves it: its picture in the archive, its concepts with an image each.</summary>
        public static Scene Scene(string name, int concepts)
        {
            var scene = new Scene { type = (int)Data.SceneType.Simple };
            Data.CurrentContentType = Data.ContentType.scene;
            string scenePicture = Utils.local_server_archive + "scenes/Scene" + Data.NextArchiveContentID + ".jpg";
            System.IO.File.WriteAllBytes(scenePicture, new Texture2D(32, 32).EncodeToJPG());
            scene.id = FilesHelper.SaveFileToArchive(scenePicture);

            var list = new List<Concept>();
            for (int i = 0; i < concepts; i++)
            {
                Data.CurrentContentType = Data.ContentType.concept;
                var concept = new Concept { id = FilesHelper.SaveFileToServer(Picture(name + "-marker" + i, (byte)(40 * i))).id };
                Data.CurrentContentType = Data.ContentType.image;
                concept.farContents = new Contents { imageContents = new[] { new ImageContent { id = FilesHelper.SaveFileToServer(Picture(name + "-image" + i)).id } } };
                concept.closeContents = new Contents();
                list.Add(concept);
            }
            scene.concepts = list.ToArray();
            return scene;
        }
    }
}
