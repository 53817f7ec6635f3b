// Plain stand-in for the GLTFUtility importer, written for this project: ImportGLTFAsync hands the
// file to the model reader and calls back with the built object (or throws what the reader throws).
using System;
using UnityEngine;

namespace Siccity.GLTFUtility
{
    public class ImportSettings { }

    public static class Importer
    {
        public static GameObject LoadFromFile(string path) { return TriLibCore.ModelReader.Read(path); }
        public static void ImportGLTFAsync(string path, ImportSettings importSettings, Action<GameObject> onFinished)
        {
            onFinished(LoadFromFile(path));
        }
    }
}
