/*
 * Runs the project list screen. It keeps the set of projects picked in the grid, copies the first
 * pick into Data.CurrentProject, and runs actions on that set: delete, export as an encrypted
 * .aclass package, import from a file or from a scanned QR link, and PDF printing. Toggle and
 * button presses find a Project from a GameObject name, update selectedProjs, and pass the new
 * count to viewHandler. Exports go through CompressProjects, which gathers the archive files the
 * projects use, zips and encrypts them, and hands the package path to a callback. That callback
 * opens a save dialog (SaveOnDisk) or a share dialog (ShareOnPlatforms), and those dialogs delete
 * the package when they are done. Deletion removes files, archive entries and project records from
 * the shared Data store and then saves it.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SimpleFileBrowser;
using com.pelvania.common.localization;
using com.pelvania.arvr;
using com.pelvania.common.server;
using com.pelvania.common.utils;

namespace com.pelvania.inventor
{
    /// <summary>
    /// Unity calls its Awake, Start, Update and OnDestroy. The public methods act on selectedProjs
    /// and report the outcome back through viewHandler.
    /// </summary>
    public class IMainHandler : MainHandler
    {
        /// <summary>
        /// View side of the screen: it receives selection counts and is asked to load scenes,
        /// reload the grid and show or hide the QR panel. Its IsMultiple flag decides whether a new
        /// pick is added to the selection or replaces it.
        /// </summary>
        public IViewHandler viewHandler;

        /// <summary>
        /// Projects currently picked, in pick order. Toggle presses copy index 0 into
        /// Data.CurrentProject, EditProject reads index 0, and the first project's name heads an
        /// export package.
        /// </summary>
        private List<Project> selectedProjs;
        private ARVRSceneHandler arvrSceneHandler;
        private QRHandler qrHandler;        

        void Awake()
        {
            selectedProjs = new List<Project>();
            // Looks up the scene handler once by GameObject name. GetComponent throws a
            // NullReferenceException if no active object named "ARVR Scene" exists. The QRHandler
            // must sit on that same object.
            arvrSceneHandler = GameObject.Find("ARVR Scene").GetComponent<ARVRSceneHandler>();
            qrHandler = arvrSceneHandler.GetComponent<QRHandler>();
            // Every decoded QR string from the handler goes to DownloadProjectFromQR until
            // OnDestroy unsubscribes.
            qrHandler.onQRFound.AddListener(DownloadProjectFromQR);
        }

        void OnDestroy()
        {
            // The QR handler lives on the persistent "ARVR Scene": a listener left there would
            // answer the scans of a later screen for this closed one.
            qrHandler.onQRFound.RemoveListener(DownloadProjectFromQR);
        }

        void Start()
        {
            // Holds PDF paths queued for deletion, joined by ";;". Splitting on ';' leaves empty
            // strings between the separators, and File.Exists returns false for those, so they are
            // skipped. Example: "a.pdf;;b.pdf;;" splits into a.pdf, "", b.pdf, "", "".
            string deletes = PlayerPrefs.GetString(Prefs.PPrefs_pdfsToDelete, "");
            if (deletes != "")
            {
                string[] _deleteList = deletes.Split(';',';');
                // The list is rebuilt with only the paths whose deletion throws, so they are
                // retried at the next Start. Paths that no longer exist are dropped. If every
                // deletion succeeds, the pref is set to "" and the next Start skips this block.
                deletes = "";
                foreach (string _pdfPath in _deleteList)
                {
                    if (File.Exists(_pdfPath))
                    {
                        try { File.Delete(_pdfPath); }
                        catch (Exception e) {
                            Debug.LogError(e.Message);
                            deletes += _pdfPath + ";;";
                        }
                    }
                }
                PlayerPrefs.SetString(Prefs.PPrefs_pdfsToDelete, deletes);
            }
        }

        void Update()
        {
            // Escape, which Unity also reports for the Android back key, returns to the login
            // scene.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                viewHandler.LoadScene(ViewHandler.SCENES.Login);
            }
        }

        /// <summary>
        /// The project is found from the name of the toggle's parent GameObject. Switching a toggle
        /// on adds the project; in single mode with one project already picked, it replaces that
        /// project instead. Switching it off removes the project. Example: IsMultiple is false and
        /// the selection is [A]; switching B on gives [B]. A toggle whose state already matches the
        /// list changes nothing.
        /// </summary>
        public void OnTogglePressed(Toggle _toggle)
        {
            Project _proj = SelectProject(_toggle.transform.parent.gameObject);
            if (_proj != null && _toggle.isOn && !selectedProjs.Contains(_proj))
            {
                if (!viewHandler.IsMultiple && selectedProjs.Count == 1)
                {
                    selectedProjs[0] = _proj;
                }
                else
                {
                    selectedProjs.Add(_proj);
                }
            }
            else if (_proj != null && !_toggle.isOn && selectedProjs.Contains(_proj))
            {
                selectedProjs.Remove(_proj);
            }

            // Data.CurrentProject follows index 0. When the list becomes empty, it keeps its last
            // value rather than being cleared.
            if (selectedProjs.Count > 0)
            {
                Data.CurrentProject = selectedProjs[0];
            }

            viewHandler.OnTogglePressed(_toggle, selectedProjs.Count);
        }

        /// <summary>
        /// Here the project comes from the button's own GameObject name, and a press never
        /// deselects. If the project is already picked, nothing changes and Data.CurrentProject is
        /// not updated, even when that project is not at index 0.
        /// </summary>
        public void OnButtonPressed(Button _button)
        {
            Project _proj = SelectProject(_button.gameObject);
            if (_proj != null && !selectedProjs.Contains(_proj))
            {
                // An empty list or multiple mode appends; otherwise the single slot is
                // overwritten. In multiple mode CurrentProject becomes the newest pick, not index
                // 0.
                if (selectedProjs.Count == 0 || viewHandler.IsMultiple)
                {
                    selectedProjs.Add(_proj);
                }
                else
                {
                    selectedProjs[0] = _proj;
                }
                Data.CurrentProject = _proj;
            }

            viewHandler.OnButtonPressed(_button, selectedProjs.Count);
        }

        public void ResetProjects()
        {
            // Replaces the list rather than clearing it, so a foreach still running over the old
            // list is unaffected.
            selectedProjs = new List<Project>();
            Data.CurrentProject = null;

            viewHandler.ResetProjects();
        }

        public void CreateMarkerProject()
        {
            // New unsaved project with type 0 (CreateMarkerLessProject uses type 1). It reaches
            // the Projects scene only through Data.CurrentProject.
            Data.CurrentProject = new Project() { type = 0 };
            viewHandler.LoadScene(ViewHandler.SCENES.Projects);
        }

        public void CreateMarkerLessProject()
        {
            Data.CurrentProject = new Project() { type = 1 };
            viewHandler.LoadScene(ViewHandler.SCENES.Projects);
        }

        public void EditProject()
        {
            // Needs at least one selected project; with an empty list the index throws
            // ArgumentOutOfRangeException.
            Data.CurrentProject = selectedProjs[0];
        }

        public void DeleteProjects()
        {
            // Asks for confirmation first. The message is formatted with the count and an "s"
            // suffix unless the count is 1, so 3 projects give "3" and "s". Cancel replays the
            // view's cancel button, and confirm starts DeleteProjectsCoroutine; both clear the
            // EventSystem selection.
            ModalWindowHandler.Instance.ShowCancelOkWindow(
                        LanguageHandler.Instance.GetString("warning"),
                        string.Format(LanguageHandler.Instance.GetString("message_delete_projects"), selectedProjs.Count.ToString(), selectedProjs.Count == 1 ? "" : "s"),

                        () =>
                        {
                            viewHandler.cancelButton.onClick.Invoke();
                            EventSystem.current.SetSelectedGameObject(null);
                        },
                        () =>
                        {
                            StartCoroutine(DeleteProjectsCoroutine());
                            EventSystem.current.SetSelectedGameObject(null);
                        },
                        LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("delete")
                    );
        }

        public void PrintPDF()
        {
            // Runs the PDF handler's coroutine on this component, so it stops if this object is
            // disabled or destroyed.
            StartCoroutine(PdfHandler.Instance.PrintPdf());
        }

        public void SendProjects(GameObject _panel)
        {
            SaveProjectsCopy();
        }

        public void ShareProjects()
        {
            // The count is read before the coroutine runs and is passed on for the plural in the
            // shared message. A null package name from CompressProjects, after a failure or a
            // declined size warning, ends the flow without a dialog.
            int _projCount = selectedProjs.Count;
            StartCoroutine(CompressProjects(delegate (string shareName)
            {
                if (shareName != null)
                {
                    ShareOnPlatforms(shareName, _projCount);
                }
            }));
        }

        public void SaveProjectsCopy()
        {
            // The copy notice is shown while the pref is 0. Ticking the box stores 1, so later
            // calls go straight to compression. Both paths end in SaveOnDisk, which deletes the
            // package.
            if (PlayerPrefs.GetInt(Prefs.PPrefs_showProjectCopy, 0) == 0)
            {
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton(
                            "",
                            LanguageHandler.Instance.GetString("message_project_copy"),

                            delegate (bool dontShow)
                            {
                                if (dontShow)
                                {
                                    PlayerPrefs.SetInt(Prefs.PPrefs_showProjectCopy, 1);
                                }
                                StartCoroutine(CompressProjects(delegate (string shareName)
                                {
                                    if (shareName != null)
                                    {
                                        SaveOnDisk(shareName);
                                    }
                                }));
                            }
                        );
            } else
            {
                StartCoroutine(CompressProjects(delegate (string shareName)
                {
                    if (shareName != null)
                    {
                        SaveOnDisk(shareName);
                    }
                }));
            }
        }

        public void ImportProjects()
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter("PelvaNia", ".aclass"));
            FileBrowser.SetDefaultFilter(".aclass");

            // Only .aclass files are offered and multi-selection is off, so path[0] is the whole
            // selection.
            FileBrowser.ShowLoadDialog((string[] path) => { ImportFromDisk(path[0]); },
                                   () => { Debug.Log("Canceled"); },
                                   FileBrowser.PickMode.Files, false, null, null,
                                   LanguageHandler.Instance.GetString("select_project"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"),
                                   LanguageHandler.Instance.GetString("pick_folder"));
        }

        public void StartQRScanner()
        {
            // The camera view is set up and the QR panel shown before scanning starts.
            // StopQRScanner undoes the same three steps.
            arvrSceneHandler.ShowCameraForPictureOnBB();
            viewHandler.ShowQRPanel();
            qrHandler.StartScanning();
        }

        public void StopQRScanner()
        {
            arvrSceneHandler.ResetARScene();
            qrHandler.StopScanning();
            viewHandler.HideQRPanel();
        }

        Project SelectProject(GameObject _proj)
        {
            // Grid items are named with the project id. If the name is not an integer, TryParse
            // leaves _id at 0, so a project with id 0 would be returned. This is a linear search
            // that returns null when no id matches, and callers then change nothing.
            Int32.TryParse(_proj.name, out int _id);
            foreach(Project proj in Data.AllProjects.projects)
            {
                if (proj.id == _id)
                {
                    return proj;
                }
            }            
            return null;
        }

        /// <summary>
        /// Deletes each selected project in turn. The PDF deletion coroutine is awaited before that
        /// project's files are touched. Project records are removed from Data.AllProjects in memory
        /// and written once by SaveProjects after the loop, while the archive is saved each time an
        /// entry is removed.
        /// </summary>
        IEnumerator DeleteProjectsCoroutine()
        {
            foreach(Project project in selectedProjs)
            {
                yield return StartCoroutine(PdfHandler.Instance.DeletePdf(project));
                
                DeleteScenes(project);

                // The thumbnail is both a file and an archive entry whose id equals
                // project.thumbnail; both are removed.
                string thumbnailPath = FilesHelper.GetProjectURL(project.thumbnail);
                if (File.Exists(thumbnailPath))
                {
                    File.Delete(thumbnailPath);
                }

                for (int i = 0; i < Data.Archive.items.Length; i++)
                {
                    if (Data.Archive.items[i].id == project.thumbnail)
                    {
                        List<ArchiveContent> _archCont = new List<ArchiveContent>(Data.Archive.items);
                        _archCont.RemoveAt(i);
                        Data.Archive.items = _archCont.ToArray();
                        Data.SaveArchive();
                    }
                }

                // Copies the records to a list, drops the first record with this id, and writes
                // the array back; the search stops at the first match.
                List<Project> _projs = new List<Project>(Data.AllProjects.projects);
                for (int i = 0; i < Data.AllProjects.projects.Length; i++)
                {
                    if (Data.AllProjects.projects[i].id == project.id)
                    {
                        _projs.RemoveAt(i);
                        break;
                    }
                }
                Data.AllProjects.projects = _projs.ToArray();
            }

            
            // Only after every project: save, redraw the grid from the new data, clear the
            // selection, and leave the mode through the cancel button.
            Data.SaveProjects();
            viewHandler.LoadProjectGrid();
            ResetProjects();
            viewHandler.cancelButton.onClick.Invoke(); 
        }

        /// <summary>
        /// Deletes each scene's file and its archive entry. One try covers the whole loop, so an
        /// exception is logged and stops the remaining scenes of this project.
        /// DeleteProjectsCoroutine still goes on with the thumbnail and the record.
        /// </summary>
        private void DeleteScenes(Project _project)
        {
            try
            {
                foreach (Scene scene in _project.scenes)
                {
                    string path = FilesHelper.GetSceneURL(scene);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    for (int i = 0; i < Data.Archive.items.Length; i++)
                    {
                        if (Data.Archive.items[i].id == scene.id)
                        {
                            List<ArchiveContent> _archCont = new List<ArchiveContent>(Data.Archive.items);
                            _archCont.RemoveAt(i);
                            Data.Archive.items = _archCont.ToArray();
                            Data.SaveArchive();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        private void ImportFromDisk(string _path)
        {
            // Copies the chosen file to Utils.shared_file, where ImportAClassFile reads it. A path
            // that FileBrowserHelpers can name is copied through its helper; otherwise File.Copy
            // overwrites any earlier shared file.
            if (FileBrowserHelpers.GetFilename(_path) != null)
            {
                FileBrowserHelpers.CopyFile(_path, Utils.shared_file);
            } else
            {
                File.Copy(_path, Utils.shared_file, true);
            }

            // The callback gets the number of imported projects. A count of 0 shows no message and
            // leaves the grid as it was.
            StartCoroutine(ProjectsImporter.Instance.ImportAClassFile(delegate (int count) {
                if (count != 0)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        "",
                        string.Format(LanguageHandler.Instance.GetString("message_imported"), count.ToString(), count == 1 ? "" : "s"),

                        delegate ()
                        {
                            viewHandler.LoadProjectGrid();
                        }
                    );
                }
            }));
        }

        /// <summary>
        /// Collects every content id a project refers to: its thumbnail, each scene id, each
        /// concept id, and the ids in every content array of the concept's far and close sets, plus
        /// each avatar's talk audio ids. CompressProjects uses the list to choose archive entries.
        /// Content ids are added once each, but scene ids skip that check. Example: thumbnail 7 and
        /// scene 3 with concept 12, whose far and close images are both 40, give [7, 3, 12, 40].
        /// </summary>
        List<int> GetProjectContentIDs(Project _project)
        {
            List<int> contentIDs = new List<int>(){ _project.thumbnail };
            foreach (Scene scene in _project.scenes)
            {
                contentIDs.Add(scene.id);
                foreach (Concept concept in scene.concepts)
                {
                    if (!contentIDs.Contains(concept.id))
                    {
                        contentIDs.Add(concept.id);
                    }

                    Contents _contents = concept.farContents;
                        
                    // Pass 0 reads farContents and pass 1 switches to closeContents, so one body
                    // serves both. Null content arrays are skipped, but talkAudios must not be
                    // null.
                    for(int type = 0; type <= 1; type++)
                    {
                        if (type == 1) { _contents = concept.closeContents; }

                        if (_contents.imageContents != null)
                        {
                            foreach (ImageContent content in _contents.imageContents)
                            {
                                if (!contentIDs.Contains(content.id))
                                {
                                    contentIDs.Add(content.id);
                                }
                            }
                        }

                        if (_contents.gifContents != null)
                        {
                            foreach (GifContent content in _contents.gifContents)
                            {
                                if (!contentIDs.Contains(content.id))
                                {
                                    contentIDs.Add(content.id);
                                }
                            }
                        }

                        if (_contents.audioContents != null)
                        {
                            foreach (AudioContent content in _contents.audioContents)
                            {
                                if (!contentIDs.Contains(content.id))
                                {
                                    contentIDs.Add(content.id);
                                }
                            }
                        }

                        if (_contents.videoContents != null)
                        {
                            foreach (VideoContent content in _contents.videoContents)
                            {
                                if (!contentIDs.Contains(content.id))
                                {
                                    contentIDs.Add(content.id);
                                }
                            }
                        }

                        if (_contents.modelContents != null)
                        {
                            foreach (ModelContent content in _contents.modelContents)
                            {
                                if (!contentIDs.Contains(content.id))
                                {
                                    contentIDs.Add(content.id);
                                }
                            }
                        }

                        if (_contents.avatarContents != null)
                        {
                            foreach (AvatarContent content in _contents.avatarContents)
                            {
                                if (!contentIDs.Contains(content.id))
                                {
                                    contentIDs.Add(content.id);
                                }
                                foreach (int audioId in content.talkAudios)
                                {
                                    if (!contentIDs.Contains(audioId))
                                    {
                                        contentIDs.Add(audioId);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            return contentIDs;
        }

        /// <summary>
        /// Builds the export package for selectedProjs in four phases: collect files, write the
        /// encrypted project and archive JSON, zip everything, then encrypt the zip into an .aclass
        /// file. Each phase starts with a progress update and a yield, so the modal is drawn before
        /// the blocking work. The yields sit outside the try blocks because C# forbids yield return
        /// inside a try that has a catch. Any failure logs the error, removes temporary files,
        /// shows the sharing error and calls callback(null); success calls callback with the
        /// .aclass path.
        /// </summary>
        IEnumerator CompressProjects(Action<string> callback)
        {
            ModalWindowHandler.Instance.ShowMessageWindow(LanguageHandler.Instance.GetString("message_exporting"), string.Format(LanguageHandler.Instance.GetString("message_exporting_projects"), "1", selectedProjs.Count));
            yield return null;

            // archivePaths and archiveNames run in parallel: index i pairs a source file on disk
            // with its entry name inside the zip, so every Add must go to both lists.
            List<string> zipFiles = new List<string>();
            // Archive entries already queued, so content shared by several selected projects is
            // packed once.
            List<ArchiveContent> currentArchive = new List<ArchiveContent>();
            List<string> archivePaths = new List<string>();
            List<string> archiveNames = new List<string>();
            int count = 1;
            foreach (Project project in selectedProjs)
            {
                ModalWindowHandler.Instance.UpdateMessageWindow("", string.Format(LanguageHandler.Instance.GetString("message_exporting_projects"), count++, selectedProjs.Count), "");
                yield return null;
                try
                {
                    List<int> projContent = GetProjectContentIDs(project);

                    foreach (ArchiveContent archiveContent in new List<ArchiveContent>(Data.Archive.items))
                    {
                        if (projContent.Contains(archiveContent.id) && !currentArchive.Contains(archiveContent))
                        {
                            currentArchive.Add(archiveContent);

                            // A model is a folder rather than one file, so every file under it is
                            // packed. glb models live under models/gltf/; other models live under
                            // models/<extension>/.
                            if (archiveContent.type == Data.ContentType.model.ToString())
                            {
                                string model_path = "models/";
                                if (archiveContent.extension == "glb") { model_path += "gltf/"; } else
                                {
                                    model_path += archiveContent.extension + "/";
                                }

                                foreach (string filePath in Directory.GetFiles(Utils.local_server_archive + model_path + archiveContent.name, "*.*", SearchOption.AllDirectories))
                                {
                                    // Cuts the model folder prefix off each found path and turns
                                    // backslashes into slashes. Example: with folder
                                    // <archive>models/gltf/Bee, the found file
                                    // <archive>models/gltf/Bee\tex\a.png gives
                                    // models/gltf/Bee/tex/a.png. It is read from
                                    // <archive>models/gltf/Bee/tex/a.png and stored as
                                    // Archive/models/gltf/Bee/tex/a.png.
                                    int removeAt = (Utils.local_server_archive + model_path + archiveContent.name).Length;
                                    string file = model_path + archiveContent.name + filePath.Remove(0, removeAt).Replace("\\", "/");
                                    archivePaths.Add(Utils.local_server_archive + file);
                                    archiveNames.Add("Archive/" + file);
                                }
                            }
                            else
                            {
                                archivePaths.Add(FilesHelper.GetContentURL(archiveContent));
                                archiveNames.Add("Archive/" + FilesHelper.GetContentLocalPath(archiveContent));
                            }

                            // Thumbnails are packed too, unless the entry has none or uses
                            // "default.png".
                            if (archiveContent.thumbnail != "" && archiveContent.thumbnail != "default.png")
                            {
                                archivePaths.Add(FilesHelper.GetThumbnailURL(archiveContent));
                                archiveNames.Add("Archive/" + FilesHelper.GetThumbnailLocalPath(archiveContent));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                    foreach (string zipPath in zipFiles)
                    {
                        File.Delete(zipPath);
                    }
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                            LanguageHandler.Instance.GetString("error"),
                            LanguageHandler.Instance.GetString("error_sharing"),

                            delegate ()
                            {

                            }
                    );
                    callback(null);
                    yield break;
                }
            }

            // The shown percentage is a random number in a fixed range, not measured progress.
            // Random.Range with ints excludes the maximum, giving 0 to 2 here, and 25 to 34 and 65
            // to 84 later.
            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_preparing_archive") +  "  " + Mathf.CeilToInt(UnityEngine.Random.Range(0, 3)).ToString() + "%", "");
            yield return null;
            try
            {
                // Only the selected projects and the archive entries they use go into the package.
                // Each JSON is encrypted with its own key and auth pair and added at the zip root
                // under its bare file name.
                Projects archiveProject = new Projects
                {
                    projects = selectedProjs.ToArray()
                };
                Archive currentData = new Archive
                {
                    items = currentArchive.ToArray()
                };
                string newSerializedProjects = Encryption.SimpleEncrypt(JsonUtility.ToJson(archiveProject, true), Utils.encryption_key_projs, Utils.encryption_auth_projs);
                File.WriteAllText(Utils.local_path + Utils.share_proj_json, newSerializedProjects);
                archivePaths.Add(Utils.local_path + Utils.share_proj_json);
                archiveNames.Add(Utils.share_proj_json);

                string newSerializedArchive = Encryption.SimpleEncrypt(JsonUtility.ToJson(currentData, true), Utils.encryption_key_archive, Utils.encryption_auth_archive);
                File.WriteAllText(Utils.local_path + Utils.share_archive_json, newSerializedArchive);
                archivePaths.Add(Utils.local_path + Utils.share_archive_json);
                archiveNames.Add(Utils.share_archive_json);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                if (File.Exists(Utils.local_path + Utils.share_proj_json)) { File.Delete(Utils.local_path + Utils.share_proj_json); }
                if (File.Exists(Utils.local_path + Utils.share_archive_json)) { File.Delete(Utils.local_path + Utils.share_archive_json); }
                foreach (string zipPath in zipFiles)
                {
                    File.Delete(zipPath);
                }
                ModalWindowHandler.Instance.ShowAcceptWindow(
                            LanguageHandler.Instance.GetString("error"),
                            LanguageHandler.Instance.GetString("error_sharing"),

                            delegate ()
                            {

                            }
                );
                callback(null);
                yield break;
            }

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_preparing_archive") +  "  " + Mathf.CeilToInt(UnityEngine.Random.Range(25, 35)).ToString() + "%", "");
            yield return null;
            string shareZip = "";
            try
            {
                // The package name comes from the first selected project. With more projects, the
                // localized "and_more" text is formatted with the extra count, so 3 projects give
                // the first name plus that text for 2.
                if (selectedProjs.Count == 1)
                {
                    shareZip = string.Format(Utils.share_zip_path, selectedProjs[0].name);
                }
                else
                {
                    shareZip = string.Format(Utils.share_zip_path, selectedProjs[0].name + string.Format(LanguageHandler.Instance.GetString("and_more"), selectedProjs.Count - 1));
                }
                lzip.setEncoding(1);
                // Compression level 9, with the name list as entry names and Utils.share_pass as
                // the password. The result code is only logged.
                int _result = lzip.compress_File_List(9, shareZip, archivePaths.ToArray(), null, false, archiveNames.ToArray(), Utils.share_pass);
                Debug.Log("compressed... " + _result);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                if (File.Exists(Utils.local_path + Utils.share_proj_json)) { File.Delete(Utils.local_path + Utils.share_proj_json); }
                if (File.Exists(Utils.local_path + Utils.share_archive_json)) { File.Delete(Utils.local_path + Utils.share_archive_json); }
                foreach (string zipPath in zipFiles)
                {
                    File.Delete(zipPath);
                }
                ModalWindowHandler.Instance.ShowAcceptWindow(
                            LanguageHandler.Instance.GetString("error"),
                            LanguageHandler.Instance.GetString("error_sharing"),

                            delegate ()
                            {

                            }
                );
                callback(null);
                yield break;
            }

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_preparing_archive") +  "  " + Mathf.CeilToInt(UnityEngine.Random.Range(65, 85)).ToString() + "%", "");
            yield return null;
            string shareName = "";
            try
            {
                byte[] contents = File.ReadAllBytes(shareZip);
                // The .aclass package is the whole zip encrypted again. Only this file outlives
                // the method, and the callback's consumer deletes it (a declined size warning
                // deletes it here).
                shareName = shareZip.Replace(".zip", ".aclass");
                byte[] encryptedContents = Encryption.SimpleEncrypt(contents, Utils.encryption_key_aclass, Utils.encryption_auth_aclass);
                
                File.WriteAllBytes(shareName, encryptedContents);

                // The size is floored to whole MB, so 15.7 MB gives 15. A file is flagged only
                // when that floor exceeds Utils.max_fileSize_toShare.
                int sizeInMB = Mathf.FloorToInt(new FileInfo(shareName).Length / (1024.0F * 1024.0F));

                if (sizeInMB > Utils.max_fileSize_toShare)
                {
                    // When the file is too big the user decides: cancel deletes the package and
                    // reports null, while continue passes the path on. Both choices run after this
                    // method has already removed the temporary files below.
                    ModalWindowHandler.Instance.ShowCancelOkWindow(
                                        LanguageHandler.Instance.GetString("warning"),
                                        string.Format(LanguageHandler.Instance.GetString("message_file_big"), sizeInMB),

                                        delegate ()
                                        {
                                            File.Delete(shareName);
                                            callback(null);
                                        },
                                        delegate ()
                                        {
                                            callback(shareName);
                                        },
                                        "", LanguageHandler.Instance.GetString("modal_continue")
                                    );
                } else
                {
                    callback(shareName);
                }

                // Removes the intermediate zip and JSON files after the callback. The .aclass file
                // stays, because the consumer has only opened a dialog at this point.
                if (File.Exists(shareZip)) { File.Delete(shareZip); }
                if (File.Exists(Utils.local_path + Utils.share_proj_json)) { File.Delete(Utils.local_path + Utils.share_proj_json); }
                if (File.Exists(Utils.local_path + Utils.share_archive_json)) { File.Delete(Utils.local_path + Utils.share_archive_json); }

                foreach (string zipPath in zipFiles)
                {
                    File.Delete(zipPath);
                }

                yield break;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                if (File.Exists(shareZip)) { File.Delete(shareZip); }
                if (File.Exists(Utils.local_path + Utils.share_proj_json)) { File.Delete(Utils.local_path + Utils.share_proj_json); }
                if (File.Exists(Utils.local_path + Utils.share_archive_json)) { File.Delete(Utils.local_path + Utils.share_archive_json); }
                foreach (string zipPath in zipFiles)
                {
                    File.Delete(zipPath);
                }
                ModalWindowHandler.Instance.ShowAcceptWindow(
                            LanguageHandler.Instance.GetString("error"),
                            LanguageHandler.Instance.GetString("error_sharing"),

                            delegate ()
                            {

                            }
                );
                callback(null);
            }
        }

        /// <summary>
        /// Lets the user pick a destination and copies the package there, overwriting any existing
        /// file. The message uses "s" for more than one project and a space otherwise. After that
        /// message is dismissed, or on cancel, the temporary package is deleted and the view's
        /// cancel button is invoked. Cancel also sets ModalWindowHandler.Finished to true.
        /// </summary>
        private void ShareOnPlatforms(string _shareName, int _projCount)
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter("PelvaNia", ".aclass"));
            FileBrowser.SetDefaultFilter(".aclass");
            FileBrowser.ShowSaveDialog((string[] path) => {
                File.Copy(_shareName, path[0], true);

                ModalWindowHandler.Instance.ShowAcceptWindow(
                                                   "",
                                                   string.Format(LanguageHandler.Instance.GetString("message_shared"), _projCount.ToString(), _projCount > 1 ? "s" : " "),

                                                   delegate ()
                                                   {
                                                       File.Delete(_shareName);
                                                       viewHandler.cancelButton.onClick.Invoke();
                                                   }
                                               );
            },
                                    () => {
                                        Debug.Log("Canceled");
                                        ModalWindowHandler.Instance.Finished = true;
                                        File.Delete(_shareName);
                                        viewHandler.cancelButton.onClick.Invoke();
                                    },
                                    FileBrowser.PickMode.Files, false, null, null,
                                    LanguageHandler.Instance.GetString("save"),
                                    LanguageHandler.Instance.GetString("save"),
                                    LanguageHandler.Instance.GetString("cancel"),
                                    "Pick folder");
        }        

        /// <summary>
        /// Works like ShareOnPlatforms, but the dialog starts in the Desktop folder, the .aclass
        /// extension is enforced, and the copy goes through FileBrowserHelpers when it can name the
        /// path. The package is deleted once the saved message is dismissed or the dialog is
        /// cancelled.
        /// </summary>
        private void SaveOnDisk(string _shareName)
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter("PelvaNia", ".aclass"));
            FileBrowser.SetDefaultFilter(".aclass");

            FileBrowser.ShowSaveDialog((string[] paths) => {
                                        string path = paths[0];
                                        // Example: "MyProjects" becomes "MyProjects.aclass", while
                                        // a name already ending in .aclass is kept.
                                        if (!path.EndsWith(".aclass"))
                                        {
                                            path += ".aclass";
                                        }
                                        if (FileBrowserHelpers.GetFilename(path) != null)
                                        {
                                            FileBrowserHelpers.CopyFile(_shareName, path);
                                        }
                                        else
                                        {
                                            File.Copy(_shareName, path, true);
                                        }

                                        ModalWindowHandler.Instance.ShowAcceptWindow(
                                                            "",
                                                            LanguageHandler.Instance.GetString("message_project_saved"),

                                                            delegate ()
                                                            {
                                                                File.Delete(_shareName);
                                                            }
                                                        );
                                       },
                                       () => { ModalWindowHandler.Instance.Finished = true; File.Delete(_shareName); },
                                       FileBrowser.PickMode.Files, false, Environment.GetFolderPath(Environment.SpecialFolder.Desktop), null, LanguageHandler.Instance.GetString("save_project"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));
            // Prefills the dialog's file name with the package name. GameObject.Find returns only
            // active objects, so this must run after the dialog is shown.
            GameObject.Find("FilenameInputField").GetComponent<InputField>().text =Path.GetFileName(_shareName);
        }

        /// <summary>
        /// The QR handler calls this with the decoded text, which is used as the download URL.
        /// Scanning stops before the download starts. The grid is reloaded only after a non-zero
        /// import count has been acknowledged.
        /// </summary>
        private void DownloadProjectFromQR(string _url)
        {
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_downloading_archive"));
            StopQRScanner();
            StartCoroutine(ProjectsImporter.Instance.DownloadProjectFromQR(_url, delegate (int count) {
                if (count != 0)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        "",
                        string.Format(LanguageHandler.Instance.GetString("message_imported"), count.ToString(), count == 1 ? "" : "s"),

                        delegate ()
                        {
                            viewHandler.LoadProjectGrid();
                        }
                    );
                }
            }));
        }
    }
}
