/*
 * Imports shared project packages and archive content into local storage and updates the project
 * and archive records to match. A download or a local file is decrypted into a zip, which is
 * unpacked into a "shared" staging folder under Utils.local_path, along with any zips nested
 * inside it. Each archive item is then moved into Utils.local_server_archive under a free name,
 * and given a fresh content id that is also written into every matching project reference. Finally
 * the archive and project lists are extended and saved. The public methods are coroutines and
 * report their result through an int callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;

namespace com.pelvania.inventor
{
    /// <summary>
    /// Singleton that runs the import steps. Its two lists record what the current integration has
    /// moved, so a failure can delete those files and folders again.
    /// </summary>
    public class ProjectsImporter : com.pelvania.common.utils.Singleton<ProjectsImporter>
    {
        /// <summary>
        /// Destination folders that CopyFileToServer moved into place during the current
        /// integration; a failed integration deletes each of them recursively.
        /// </summary>
        private List<string> copiedDirectories = new List<string>();
        /// <summary>
        /// Destination files (items and thumbnails) moved during the current integration; a failed
        /// integration deletes each of them.
        /// </summary>
        private List<string> copiedFiles = new List<string>();

        /// <summary>
        /// Downloads a package from a URL read from a QR code and imports it. The callback gets 0
        /// on a failed download, or the project count that the started import reports.
        /// </summary>
        public IEnumerator DownloadProjectFromQR(string _url, System.Action<int> callback)
        {
            // The URL goes through three Utils rewriters in turn; each result is the input to the
            // next.
            _url = Utils.ParseGoogleDriveURL(_url);
            _url = Utils.ParseDropboxURL(_url);
            _url = Utils.ParseOneDriveURL(_url);

            using (UnityWebRequest uwr = UnityWebRequest.Get(_url))
            {
                UnityWebRequestAsyncOperation operation = uwr.SendWebRequest();

                // Polls the request once per frame and shows its progress as a whole percent, so
                // 0.437 is shown as 43%.
                while (!operation.isDone)
                {
                    ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_downloading_archive") + " " + Mathf.FloorToInt(operation.progress * 100).ToString() + "%", "");
                    yield return null;
                }

                // Any result other than Success, such as a connection or HTTP error, ends here
                // with an error window and a count of 0.
                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_qr_invalid"), delegate { });
                    callback(0);
                }
                else
                {
                    // The downloaded bytes are written to Utils.shared_file, which
                    // ImportAClassFile reads and decrypts next.
                    System.IO.File.WriteAllBytes(Utils.shared_file, uwr.downloadHandler.data);
                    // The import runs as a separate coroutine, and its project count is passed on
                    // to this method's callback.
                    StartCoroutine(ImportAClassFile((int count) =>
                    {
                        callback(count);
                    }));
                }
            }
        }
        
        /// <summary>
        /// Imports only archive items, with no projects, from the shared.zip under
        /// Utils.local_path. It does no decryption step, so that zip must already be in place. The
        /// callback gets 1 on success and 0 at the first failed step.
        /// </summary>
        public IEnumerator ImportArchiveFiles(System.Action<int> callback)
        {
            // The percent shown is a random whole number from 11 to 24, not measured progress.
            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_processing_archive") + "  " + Mathf.CeilToInt(UnityEngine.Random.Range(11, 25)).ToString() + "%", "");
            yield return null;

            Archive archive = new Archive();

            bool ok = false;
            // Waits for the nested unzip coroutine to finish; the lambda copies its result into
            // the local flag.
            yield return UnzipAClassFile((bool decompressed) =>
            {
                ok = decompressed;
            });

            if (!ok)
            {
                callback(0);
                yield break;
            }

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_importing"), "");
            yield return null;

            // With null projects, items are moved and re-numbered, but no project references are
            // rewritten.
            archive = IntegrateArchivesIntoExisting(null);
            if (archive == null)
            {
                callback(0);
                yield break;
            }

            // Items are saved only after every one of them has been moved and re-numbered.
            if (!AddAndSaveArchiveFiles(archive))
            {
                callback(0);
                yield break;
            }

            // Set only when every step has succeeded.
            ModalWindowHandler.Instance.Finished = true;
            callback(1);
        }

        /// <summary>
        /// Imports a full package: it decrypts Utils.shared_file, unzips it, reads the project
        /// list, re-numbers the projects and items, and saves both lists. On success the callback
        /// gets the number of imported projects. Each failure path shows its own message and ends
        /// the coroutine.
        /// </summary>
        public IEnumerator ImportAClassFile(System.Action<int> callback)
        {
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_decompressing"));
            yield return null;

            int count = 0;
            // DecryptAClassFile shows its own error window on failure.
            if (!DecryptAClassFile())
            {
                yield break;
            }

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_processing_archive") + "  " + Mathf.CeilToInt(UnityEngine.Random.Range(11, 25)).ToString() + "%", "");
            yield return null;

            Projects projs = new Projects();
            Archive archive = new Archive();

            bool ok = false;
            // The unzip coroutine deletes the staging folder itself on error.
            yield return UnzipAClassFile((bool decompressed) =>
            {
                ok = decompressed;
            });

            if (!ok)
            {
                yield break;
            }

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_importing"), "");
            yield return null;

            try
            {
                // The project list is an encrypted text file inside the staging folder. It is
                // decrypted with the project keys and parsed from JSON.
                projs = JsonUtility.FromJson<Projects>(Encryption.SimpleDecrypt(System.IO.File.ReadAllText(Utils.local_path + "shared/" + Utils.share_proj_json), Utils.encryption_key_projs, Utils.encryption_auth_projs, 0));
                // Imported projects get new ids counting up from Data.NextProjectID. If it is 7
                // and two projects arrive, they become 7 and 8 and the counter ends at 9.
                foreach (Project proj in projs.projects)
                {
                    proj.id = Data.NextProjectID;
                    Data.NextProjectID++;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
                if (System.IO.Directory.Exists(Utils.local_path + "shared"))
                {
                    System.IO.Directory.Delete(Utils.local_path + "shared", true);
                }

                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_importing"), delegate { });
                yield break;
            }

            // This must run before the projects are added to Data, because it rewrites their
            // thumbnail, scene, concept and media ids in place to the new archive ids.
            archive = IntegrateArchivesIntoExisting(projs);
            if (archive == null)
            {
                yield break;
            }

            if (!AddAndSaveArchiveFiles(archive))
            {
                yield break;
            }

            // The archive has already been saved at this point; this block only extends and saves
            // the project list.
            try
            {
                // The stored project array is copied into a list, the imported projects are
                // appended after the existing ones, and the result is stored back as an array.
                List<Project> list = new List<Project>(Data.AllProjects.projects);
                list.AddRange(projs.projects);
                Data.AllProjects.projects = list.ToArray();
                Data.SaveProjects();

                // The count is the number of projects in the package. A package with no projects
                // still succeeds and reports 0.
                count = projs.projects.Length;
                ModalWindowHandler.Instance.Finished = true;
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
                if (System.IO.Directory.Exists(Utils.local_path + "shared"))
                {
                    System.IO.Directory.Delete(Utils.local_path + "shared", true);
                }

                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_importing"), delegate { });
                yield break;
            }

            callback(count);
        }

        /// <summary>
        /// Decrypts Utils.shared_file into shared.zip under Utils.local_path and deletes the
        /// encrypted file. Returns false after showing an error window.
        /// </summary>
        private bool DecryptAClassFile()
        {
            try
            {
                // An existing staging folder is deleted; a missing one is created.
                if (System.IO.Directory.Exists(Utils.local_path + "shared"))
                {
                    System.IO.Directory.Delete(Utils.local_path + "shared", true);
                }
                else
                {
                    System.IO.Directory.CreateDirectory(Utils.local_path + "shared");
                }

                // SimpleDecrypt returns null when the data does not decrypt with the package key,
                // and that case gets its own error message.
                byte[] data = Encryption.SimpleDecrypt(System.IO.File.ReadAllBytes(Utils.shared_file), Utils.encryption_key_aclass, Utils.encryption_auth_aclass, 0);
                if (data == null)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_file_aclass"), delegate { });
                    return false;
                }

                System.IO.File.WriteAllBytes(Utils.local_path + "shared.zip", data);
                // The encrypted source is deleted only after the plain zip has been written.
                System.IO.File.Delete(Utils.shared_file);
                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
                if (System.IO.Directory.Exists(Utils.local_path + "shared"))
                {
                    System.IO.Directory.Delete(Utils.local_path + "shared", true);
                }

                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_importing"), delegate { });
                return false;
            }
        }

        /// <summary>
        /// Unpacks shared.zip into the staging folder with Utils.share_pass, then unpacks each zip
        /// it contains. It deletes shared.zip afterwards and reports true, or false after cleaning
        /// up.
        /// </summary>
        private IEnumerator UnzipAClassFile(System.Action<bool> callback)
        {
            string[] zipFiles;
            try
            {
                lzip.decompress_File(Utils.local_path + "shared.zip", Utils.local_path + "shared/", null, null, null, Utils.share_pass);
                // The list is taken once, right after the outer extraction, so zips that appear
                // later from nested extraction are not unpacked.
                zipFiles = System.IO.Directory.GetFiles(Utils.local_path + "shared/", "*.zip", SearchOption.AllDirectories);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
                if (System.IO.Directory.Exists(Utils.local_path + "shared"))
                {
                    System.IO.Directory.Delete(Utils.local_path + "shared", true);
                }

                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_importing"), delegate { });
                callback(false);
                yield break;
            }

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_processing_archive") + "  " + Mathf.CeilToInt(UnityEngine.Random.Range(25, 30)).ToString() + "%", "");
            yield return null;

            // With no nested zips, the loop is skipped and progress stays at the 25–29 band.
            if (zipFiles.Length > 0)
            {
                int min = 30;
                // The 70-point span is split evenly with integer division. With 3 zips each step
                // is 23, giving bands 30–52, 53–75 and 76–98 (Random.Range excludes its upper
                // bound).
                int max = min + 70 / zipFiles.Length;
                foreach (string f in zipFiles)
                {
                    try
                    {
                        // Each nested zip unpacks, without a password, into a sibling folder named
                        // after it minus its four-character ".zip" ending. For example,
                        // a/models.zip becomes a/models.
                        lzip.decompress_File(f, f.Remove(f.Length - 4, 4), null, null, null, null);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e.Message);
                        if (System.IO.Directory.Exists(Utils.local_path + "shared"))
                        {
                            System.IO.Directory.Delete(Utils.local_path + "shared", true);
                        }

                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_importing"), delegate { });
                        callback(false);
                        yield break;
                    }

                    ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_processing_archive") + "  " + Mathf.CeilToInt(UnityEngine.Random.Range(min, max)).ToString() + "%", "");
                    yield return null;

                    // The next band starts where this one ended.
                    min = max;
                    max += 70 / zipFiles.Length;
                }
            }

            try
            {
                // Only the outer zip is deleted; nested zips remain in the staging folder until it
                // is removed.
                System.IO.File.Delete(Utils.local_path + "shared.zip");
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
                if (System.IO.Directory.Exists(Utils.local_path + "shared"))
                {
                    System.IO.Directory.Delete(Utils.local_path + "shared", true);
                }

                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_importing"), delegate { });
                callback(false);
                yield break;
            }

            callback(true);
        }

        /// <summary>
        /// Reads the encrypted archive JSON from the staging folder and moves each item's file into
        /// place. It gives each item the next free content id and, when projects are given,
        /// rewrites their references from the old id to the new one. It returns the re-numbered
        /// archive, or null after rolling back the moves.
        /// </summary>
        private Archive IntegrateArchivesIntoExisting(Projects _projs)
        {
            try
            {
                Archive archive = JsonUtility.FromJson<Archive>(Encryption.SimpleDecrypt(System.IO.File.ReadAllText(Utils.local_path + "shared/" + Utils.share_archive_json), Utils.encryption_key_archive, Utils.encryption_auth_archive, 0));
                // The lists are reset so a rollback touches only what this call has moved.
                copiedDirectories = new List<string>();
                copiedFiles = new List<string>();
                // New ids start past every id of the package, so a reference moved to a new id
                // never matches a later item's old id: each reference moves once.
                foreach (ArchiveContent content in archive.items)
                {
                    // Example: with the counter at 4 and package ids 3 and 5, the counter is
                    // raised to 6, so item 3 becomes 6 and item 5 becomes 7.
                    Data.NextArchiveContentID = Mathf.Max(Data.NextArchiveContentID, content.id + 1);
                }
                // Items are processed in file order. An item and its references share the id
                // Data.NextArchiveContentID, which only goes up after that item is done.
                foreach (ArchiveContent content in archive.items)
                {
                    // This runs before the id changes, so a scene file is named after the id the
                    // item is about to get.
                    CopyFileToServer(content);
                    // For each project, the item's type picks which references are compared. Every
                    // branch writes the current counter value.
                    if (_projs != null)
                    {
                        foreach (Project proj in _projs.projects)
                        {
                            // For a project item, only the first project whose thumbnail matches
                            // is updated, and the project loop then stops.
                            if (content.type == "project")
                            {
                                if (proj.thumbnail == content.id)
                                {
                                    proj.thumbnail = Data.NextArchiveContentID;
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            foreach (Scene scene in proj.scenes)
                            {
                                // For a scene item, the first matching scene in each project is
                                // re-numbered, and no concepts are visited.
                                if (content.type == "scene")
                                {
                                    if (scene.id == content.id)
                                    {
                                        scene.id = Data.NextArchiveContentID;
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                foreach (Concept concept in scene.concepts)
                                {
                                    // For a concept item, every matching concept in every scene is
                                    // re-numbered, and no media lists are visited.
                                    if (content.type == "concept")
                                    {
                                        if (concept.id == content.id)
                                        {
                                            concept.id = Data.NextArchiveContentID;
                                        }
                                        continue;
                                    }

                                    // Media references are kept in both the far and the close
                                    // content sets of each concept; pass 0 handles far and pass 1
                                    // handles close.
                                    for (int x = 0; x < 2; x++)
                                    {
                                        Contents contents = concept.farContents;
                                        if (x == 1)
                                        {
                                            contents = concept.closeContents;
                                        }

                                        switch (content.type)
                                        {
                                            case "image":
                                                // Image items with a "gif" extension are looked up
                                                // in the gif list; all other images are looked up in
                                                // the image list.
                                                if (content.extension != "gif")
                                                {
                                                    if (contents.imageContents != null)
                                                    {
                                                        for (int i = 0; i < contents.imageContents.Length; i++)
                                                        {
                                                            ImageContent val = contents.imageContents[i];
                                                            if (val.id == content.id)
                                                            {
                                                                val.id = Data.NextArchiveContentID;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (contents.gifContents != null)
                                                    {
                                                        for (int i = 0; i < contents.gifContents.Length; i++)
                                                        {
                                                            GifContent val2 = contents.gifContents[i];
                                                            if (val2.id == content.id)
                                                            {
                                                                val2.id = Data.NextArchiveContentID;
                                                            }
                                                        }
                                                    }
                                                }
                                                break;
                                            case "audio":
                                                if (contents.audioContents != null)
                                                {
                                                    for (int i = 0; i < contents.audioContents.Length; i++)
                                                    {
                                                        AudioContent val3 = contents.audioContents[i];
                                                        if (val3.id == content.id)
                                                        {
                                                            val3.id = Data.NextArchiveContentID;
                                                        }
                                                    }
                                                }
                                                // Audio ids are also used in each avatar's
                                                // talkAudios. Each matching entry is replaced at its
                                                // position, which is tracked by j.
                                                if (contents.avatarContents != null)
                                                {
                                                    for (int i = 0; i < contents.avatarContents.Length; i++)
                                                    {
                                                        AvatarContent val4 = contents.avatarContents[i];
                                                        int j = 0;
                                                        foreach (int id in val4.talkAudios)
                                                        {
                                                            if (id == content.id)
                                                            {
                                                                val4.talkAudios[j] = Data.NextArchiveContentID;
                                                            }
                                                            j++;
                                                        }
                                                    }
                                                }
                                                break;
                                            case "video":
                                                if (contents.videoContents != null)
                                                {
                                                    for (int i = 0; i < contents.videoContents.Length; i++)
                                                    {
                                                        VideoContent val5 = contents.videoContents[i];
                                                        if (val5.id == content.id)
                                                        {
                                                            val5.id = Data.NextArchiveContentID;
                                                        }
                                                    }
                                                }
                                                break;
                                            case "model":
                                                if (contents.modelContents != null)
                                                {
                                                    for (int i = 0; i < contents.modelContents.Length; i++)
                                                    {
                                                        ModelContent val6 = contents.modelContents[i];
                                                        if (val6.id == content.id)
                                                        {
                                                            val6.id = Data.NextArchiveContentID;
                                                        }
                                                    }
                                                }
                                                break;
                                            case "avatar":
                                                if (contents.avatarContents != null)
                                                {
                                                    for (int i = 0; i < contents.avatarContents.Length; i++)
                                                    {
                                                        AvatarContent val7 = contents.avatarContents[i];
                                                        if (val7.id == content.id)
                                                        {
                                                            val7.id = Data.NextArchiveContentID;
                                                        }
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The item takes the same id its references were given, and the counter then
                    // moves past it.
                    content.id = Data.NextArchiveContentID;
                    Data.NextArchiveContentID++;
                }

                return archive;
            }
            catch (System.Exception e)
            {
                // Rollback deletes every file and folder this call moved, then the staging folder.
                // Items moved before the failure are removed from the server archive as well.
                Debug.LogError(e.Message);
                foreach(string file in copiedFiles)
                {
                    System.IO.File.Delete(file);
                }

                foreach(string directory in copiedDirectories)
                {
                    System.IO.Directory.Delete(directory, true);
                }

                if (System.IO.Directory.Exists(Utils.local_path + "shared"))
                {
                    System.IO.Directory.Delete(Utils.local_path + "shared", true);
                }

                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_importing"), delegate { });
                return null;
            }
        }
        
        /// <summary>
        /// Accepts null or empty values, and throws InvalidDataException for anything that is not a
        /// single file-name segment.
        /// </summary>
        private static void RequirePlainName(string _value)
        {
            if (string.IsNullOrEmpty(_value))
            {
                return;
            }

            // Rejects ".", "..", any slash or backslash, characters invalid in file names, and
            // rooted paths, so "../x" and "C:x" both throw.
            if (_value == "." || _value == ".." || _value.IndexOfAny(new[] { '/', '\\' }) >= 0 || _value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Path.IsPathRooted(_value))
            {
                throw new InvalidDataException("Invalid archive entry name: " + _value);
            }
        }

        /// <summary>
        /// Moves one item's file or folder out of the staging folder into
        /// Utils.local_server_archive. If the target name is taken, a number is appended to it. The
        /// item's name, and its thumbnail if it has one, are updated to the names used.
        /// </summary>
        private ArchiveContent CopyFileToServer(ArchiveContent _archiveContent)
        {
            // All four values are used to build paths below, so they are checked before any file
            // is touched. A throw here reaches the caller's rollback.
            RequirePlainName(_archiveContent.name);
            RequirePlainName(_archiveContent.extension);
            RequirePlainName(_archiveContent.type);
            RequirePlainName(_archiveContent.thumbnail);

            string folder;
            string name = _archiveContent.name;
            // Scenes are renamed after their upcoming content id, and their thumbnail is not
            // moved.
            if (_archiveContent.type == "scene")
            {
                name = "Scene" + Data.NextArchiveContentID.ToString();
                // If Scene12.json already exists, Scene120, Scene121 and so on are tried in turn,
                // and the first free one is used.
                if (System.IO.File.Exists(Utils.local_server_archive + "scenes/" + name + "." + _archiveContent.extension))
                {
                    int i = 0;
                    while (System.IO.File.Exists(Utils.local_server_archive + "scenes/" + name + i.ToString() + "." + _archiveContent.extension))
                    {
                        i++;
                    }
                    name += i.ToString();
                }

                if (!System.IO.Directory.Exists(Utils.local_server_archive + "scenes/"))
                {
                    System.IO.Directory.CreateDirectory(Utils.local_server_archive + "scenes/");
                }
                System.IO.File.Move(Utils.shared_folder + "scenes/" + _archiveContent.name + "." + _archiveContent.extension, Utils.local_server_archive + "scenes/" + name + "." + _archiveContent.extension);
                copiedFiles.Add(Utils.local_server_archive + "scenes/" + name + "." + _archiveContent.extension);
            }
            else
            {
                // Model items are folders, not single files, so the move and collision checks work
                // on directories.
                if (_archiveContent.type == "model")
                {
                    folder = "models/" + _archiveContent.extension + "/";
                    // "glb" models share the "gltf" folder.
                    if (_archiveContent.extension == "glb")
                    {
                        folder = "models/gltf/";
                    }

                    // A new model folder gets a thumbnails subfolder with a copy of the gltf
                    // default.png. That source file has to exist, or the copy throws and the
                    // import rolls back.
                    if (!System.IO.Directory.Exists(Utils.local_server_archive + folder))
                    {
                        System.IO.Directory.CreateDirectory(Utils.local_server_archive + folder);
                        System.IO.Directory.CreateDirectory(Utils.local_server_archive + folder + "/thumbnails");
                        System.IO.File.Copy(Utils.local_server_archive + "models/gltf/thumbnails/default.png", Utils.local_server_archive + folder + "/thumbnails/default.png");
                    }

                    // A taken folder name gets the first free number appended: "robot" becomes
                    // "robot0", or "robot1" if that exists too.
                    if (System.IO.Directory.Exists(Utils.local_server_archive + folder + name))
                    {
                        int i = 0;
                        while (System.IO.Directory.Exists(Utils.local_server_archive + folder + name + i.ToString()))
                        {
                            i++;
                        }
                        name += i.ToString();
                    }

                    // The source path uses the item's original name, and the destination uses the
                    // possibly changed one.
                    System.IO.Directory.Move(Utils.shared_folder + folder + _archiveContent.name, Utils.local_server_archive + folder + name);
                    copiedDirectories.Add(Utils.local_server_archive + folder + name);
                }
                else
                {
                    // The folder is the type plus "s", so "image" maps to images/ and "audio" to
                    // audios/.
                    folder = _archiveContent.type + "s/";
                    // Concept files are stored together with images.
                    if (_archiveContent.type == "concept")
                    {
                        folder = "images/";
                    }

                    if (!System.IO.Directory.Exists(Utils.local_server_archive + folder))
                    {
                        System.IO.Directory.CreateDirectory(Utils.local_server_archive + folder);
                    }

                    if (System.IO.File.Exists(Utils.local_server_archive + folder + name + "." + _archiveContent.extension))
                    {
                        int i = 0;
                        while (System.IO.File.Exists(Utils.local_server_archive + folder + name + i.ToString() + "." + _archiveContent.extension))
                        {
                            i++;
                        }
                        name += i.ToString();
                    }

                    System.IO.File.Move(Utils.shared_folder + folder + _archiveContent.name + "." + _archiveContent.extension, Utils.local_server_archive + folder + name + "." + _archiveContent.extension);
                    copiedFiles.Add(Utils.local_server_archive + folder + name + "." + _archiveContent.extension);
                }

                // Empty and "default.png" thumbnails are left as they are; any other thumbnail is
                // moved too.
                if (_archiveContent.thumbnail != "" && _archiveContent.thumbnail != "default.png")
                {
                    string thumb = _archiveContent.thumbnail;
                    // A taken thumbnail name gets a number inserted before its extension: "a.png"
                    // becomes "a0.png", then "a1.png".
                    if (System.IO.File.Exists(Utils.local_server_archive + folder + "thumbnails/" + _archiveContent.thumbnail))
                    {
                        string ext = System.IO.Path.GetExtension(_archiveContent.thumbnail);
                        string wext = System.IO.Path.GetFileNameWithoutExtension(_archiveContent.thumbnail);

                        int i = 0;
                        while (System.IO.File.Exists(Utils.local_server_archive + folder + "thumbnails/" + wext + i.ToString() + ext))
                        {
                            i++;
                        }
                        thumb = wext + i.ToString() + ext;
                    }

                    System.IO.File.Move(Utils.shared_folder + folder + "thumbnails/" + _archiveContent.thumbnail, Utils.local_server_archive + folder + "thumbnails/" + thumb);
                    copiedFiles.Add(Utils.local_server_archive + folder + "thumbnails/" + thumb);

                    // Stored so the saved archive points at the renamed thumbnail.
                    _archiveContent.thumbnail = thumb;
                }
            }

            // Every item type records the name it was stored under; for non-scene items this is
            // the original name unless a collision added a number.
            _archiveContent.name = name;
            return _archiveContent;
        }

        /// <summary>
        /// Appends the re-numbered items to Data.Archive, saves, rebuilds the archive lists and
        /// deletes the staging folder. Returns false after showing an error window.
        /// </summary>
        private bool AddAndSaveArchiveFiles(Archive _archive)
        {
            try
            {
                // Existing items keep their order, and the imported items follow in package order.
                List<ArchiveContent> list = new List<ArchiveContent>(Data.Archive.items);
                list.AddRange(_archive.items);
                Data.Archive.items = list.ToArray();
                Data.SaveArchive();
                Data.FillArchiveLists();
                // The staging folder is deleted on success as well as on failure.
                if (System.IO.Directory.Exists(Utils.local_path + "shared"))
                {
                    System.IO.Directory.Delete(Utils.local_path + "shared", true);
                }

                return true;
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
                if (System.IO.Directory.Exists(Utils.local_path + "shared"))
                {
                    System.IO.Directory.Delete(Utils.local_path + "shared", true);
                }

                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_importing"), delegate { });
                return false;
            }
        }
    }
}
