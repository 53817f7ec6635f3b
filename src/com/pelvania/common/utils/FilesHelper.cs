using System;
using System.IO;
using System.Linq;
using UnityEngine;
using com.pelvania.common.server;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// The archive's files on disk. Under Utils.local_server_archive each item type has its folder,
    /// type + "s/" ("images/" for concepts too), with a "thumbnails/" folder beside the files;
    /// a model is a folder of its own under "models/&lt;extension&gt;/" ("models/gltf/" for glb).
    /// Placed elements are named "&lt;id&gt;_&lt;type&gt;", "&lt;id&gt;.&lt;n&gt;_&lt;type&gt;" for duplicates and
    /// "&lt;shape&gt;_shape".
    /// </summary>
    public static class FilesHelper
    {
        #region Names

        /// <summary>The element's type, after the last '_': "12.1_image" gives "image".</summary>
        public static string GetType(string _name)
        {
            return _name.Substring(_name.LastIndexOf('_') + 1);
        }

        /// <summary>The element's archive id, before the first '.' or '_': "12.1_image" gives 12; -1 when there is none.</summary>
        public static int GetID(string _name)
        {
            int end = _name.IndexOfAny(new char[] { '.', '_' });
            int id;
            if (end > 0 && int.TryParse(_name.Substring(0, end), out id))
                return id;
            return -1;
        }

        public static string GetElementName(int _id)
        {
            ArchiveContent item = Find(_id);
            return item == null ? "" : item.name;
        }

        #endregion

        #region Paths

        /// <summary>The item's folder under the archive, ending in '/'.</summary>
        private static string Folder(string _type, string _extension)
        {
            if (_type == Data.ContentType.model.ToString())
                return "models/" + (_extension == "glb" ? "gltf" : _extension) + "/";
            if (_type == Data.ContentType.concept.ToString())
                return "images/";
            return _type + "s/";
        }

        private static ArchiveContent Find(int _id)
        {
            if (_id < 0 || Data.Archive == null || Data.Archive.items == null)
                return null;
            return Data.Archive.items.FirstOrDefault(item => item.id == _id);
        }

        /// <summary>The item's file relative to the archive, e.g. "images/cat.png"; a model's file inside its folder.</summary>
        public static string GetContentLocalPath(ArchiveContent _item)
        {
            string folder = Folder(_item.type, _item.extension);
            if (_item.type == Data.ContentType.model.ToString())
            {
                string dir = Utils.local_server_archive + folder + _item.name + "/";
                string file = Directory.Exists(dir) ? Directory.GetFiles(dir, "*." + _item.extension, SearchOption.AllDirectories).OrderBy(f => f.Length).FirstOrDefault() : null;
                if (file != null)
                    return folder + _item.name + "/" + file.Substring(dir.Length).Replace("\\", "/");
                return folder + _item.name + "/" + _item.name + "." + _item.extension;
            }
            return folder + _item.name + "." + _item.extension;
        }

        public static string GetContentURL(ArchiveContent _item)
        {
            return Utils.local_server_archive + GetContentLocalPath(_item);
        }

        /// <summary>The thumbnail relative to the archive; "default.png" of the folder when the item has none.</summary>
        public static string GetThumbnailLocalPath(ArchiveContent _item)
        {
            return Folder(_item.type, _item.extension) + "thumbnails/" + (_item.thumbnail == "" ? "default.png" : _item.thumbnail);
        }

        public static string GetThumbnailURL(ArchiveContent _item)
        {
            return Utils.local_server_archive + GetThumbnailLocalPath(_item);
        }

        private static string URL(int _id)
        {
            ArchiveContent item = Find(_id);
            return item == null ? "" : GetContentURL(item);
        }

        public static string GetSceneURL(Scene _scene) { return URL(_scene.id); }
        public static string GetProjectURL(int _thumbnail) { return URL(_thumbnail); }
        public static string GetImageURL(ImageContent _content) { return URL(_content.id); }
        public static string GetGifURL(GifContent _content) { return URL(_content.id); }
        public static string GetAudioURL(AudioContent _content) { return URL(_content.id); }
        public static string GetVideoURL(VideoContent _content) { return URL(_content.id); }
        public static string GetModelURL(ModelContent _content) { return URL(_content.id); }
        public static string getAvatarURL(AvatarContent _content) { return URL(_content.id); }

        #endregion

        #region Storing

        /// <summary>
        /// Copies a file into the folder of Data.CurrentContentType under a free name, adds it to
        /// the archive and saves it. A model's .zip is unpacked into the model's folder; an avatar
        /// keeps its metadata beside it. Failure gives id -1 and path "".
        /// </summary>
        public static Data.ContentInfo SaveFileToServer(string _path, string _thumbnail = "")
        {
            Data.ContentInfo info = new Data.ContentInfo() { id = -1, path = "" };
            try
            {
                string type = Data.CurrentContentType.ToString();
                string extension = Path.GetExtension(_path).TrimStart('.').ToLower();
                string name = Path.GetFileNameWithoutExtension(_path);
                string target;

                if (Data.CurrentContentType == Data.ContentType.model)
                {
                    string unpacked = null;
                    if (extension == "zip")
                    {
                        unpacked = Utils.local_path + "model_zip/";
                        if (Directory.Exists(unpacked))
                            Directory.Delete(unpacked, true);
                        lzip.setEncoding(65001);
                        if (lzip.decompress_File(_path, unpacked, new int[1]) != 1)
                            return info;
                        string model = Directory.GetFiles(unpacked, "*.*", SearchOption.AllDirectories).FirstOrDefault(f => IsModel(f));
                        if (model == null)
                            return info;
                        extension = Path.GetExtension(model).TrimStart('.').ToLower();
                    }

                    string folder = Utils.local_server_archive + Folder(type, extension);
                    Directory.CreateDirectory(folder + "thumbnails/");
                    if (!File.Exists(folder + "thumbnails/default.png") && File.Exists(Utils.local_server_archive + "models/gltf/thumbnails/default.png"))
                        File.Copy(Utils.local_server_archive + "models/gltf/thumbnails/default.png", folder + "thumbnails/default.png");
                    name = FreeName(folder, name, "");
                    if (unpacked != null)
                    {
                        Directory.Move(unpacked, folder + name);
                    }
                    else
                    {
                        Directory.CreateDirectory(folder + name);
                        File.Copy(_path, folder + name + "/" + Path.GetFileName(_path));
                    }
                }
                else
                {
                    string folder = Utils.local_server_archive + Folder(type, extension);
                    Directory.CreateDirectory(folder + "thumbnails/");
                    name = FreeName(folder, name, "." + extension);
                    target = folder + name + "." + extension;
                    File.Copy(_path, target);

                    if (Data.CurrentContentType == Data.ContentType.avatar)
                    {
                        string metadata = File.Exists(Utils.avatar_metadata_path) ? Utils.avatar_metadata_path : Path.ChangeExtension(_path, ".json");
                        if (File.Exists(metadata))
                            File.Copy(metadata, folder + name + ".json", true);
                    }
                }

                ArchiveContent item = new ArchiveContent(Data.NextArchiveContentID, type, name, extension, _thumbnail == "" ? "default.png" : _thumbnail);
                Add(item);
                info.id = item.id;
                info.path = GetContentURL(item);
            }
            catch (Exception e)
            {
                Debug.LogError("File not stored: " + e.Message);
                info.id = -1;
                info.path = "";
            }
            return info;
        }

        /// <summary>Adds a file already in its archive folder to the archive as Data.CurrentContentType; its id, or -1.</summary>
        public static int SaveFileToArchive(string _path, string _thumbnail = "")
        {
            try
            {
                if (!File.Exists(_path))
                    return -1;
                ArchiveContent item = new ArchiveContent(Data.NextArchiveContentID, Data.CurrentContentType.ToString(), Path.GetFileNameWithoutExtension(_path), Path.GetExtension(_path).TrimStart('.'), _thumbnail);
                Add(item);
                return item.id;
            }
            catch (Exception e)
            {
                Debug.LogError("File not archived: " + e.Message);
                return -1;
            }
        }

        /// <summary>Copies a picked picture into the folder of Data.CurrentContentType under a free name; that file name.</summary>
        public static string GetThumbnail(string _path)
        {
            string extension = Path.GetExtension(_path).ToLower();
            string folder = Utils.local_server_archive + Folder(Data.CurrentContentType.ToString(), extension.TrimStart('.'));
            Directory.CreateDirectory(folder);
            string name = FreeName(folder, Path.GetFileNameWithoutExtension(_path), extension) + extension;
            File.Copy(_path, folder + name);
            return name;
        }

        private static void Add(ArchiveContent _item)
        {
            Data.Archive.items = (Data.Archive.items ?? new ArchiveContent[0]).Concat(new ArchiveContent[] { _item }).ToArray();
            Data.NextArchiveContentID = _item.id + 1;
            Data.SaveArchive();
        }

        /// <summary>The name, or the name with the first free number after it, e.g. "cat", "cat0", "cat1".</summary>
        private static string FreeName(string _folder, string _name, string _extension)
        {
            if (!File.Exists(_folder + _name + _extension) && !Directory.Exists(_folder + _name + _extension))
                return _name;
            int i = 0;
            while (File.Exists(_folder + _name + i + _extension) || Directory.Exists(_folder + _name + i + _extension))
                i++;
            return _name + i;
        }

        private static bool IsModel(string _file)
        {
            string[] models = { ".obj", ".fbx", ".stl", ".gltf", ".glb", ".dae", ".3ds", ".ply", ".pdb", ".mol", ".sdf" };
            return models.Contains(Path.GetExtension(_file).ToLower());
        }

        #endregion

        #region Counting

        /// <summary>Number of elements in one Contents, over all its kinds.</summary>
        public static int CalculateFarCloseContents(Contents _contents)
        {
            if (_contents == null)
                return 0;
            return (_contents.imageContents?.Length ?? 0) + (_contents.gifContents?.Length ?? 0) + (_contents.audioContents?.Length ?? 0)
                + (_contents.videoContents?.Length ?? 0) + (_contents.modelContents?.Length ?? 0) + (_contents.textContents?.Length ?? 0)
                + (_contents.shapeContents?.Length ?? 0) + (_contents.avatarContents?.Length ?? 0);
        }

        /// <summary>Elements of every concept of the current scene, far and close.</summary>
        public static int CalculateSceneContents()
        {
            return SceneContents(Data.CurrentScene);
        }

        /// <summary>Elements of every scene of the current project.</summary>
        public static int CalculateTotalContents()
        {
            return Data.CurrentProject?.scenes?.Sum(scene => SceneContents(scene)) ?? 0;
        }

        private static int SceneContents(Scene _scene)
        {
            return _scene?.concepts?.Sum(c => CalculateFarCloseContents(c.farContents) + CalculateFarCloseContents(c.closeContents)) ?? 0;
        }

        #endregion
    }
}
