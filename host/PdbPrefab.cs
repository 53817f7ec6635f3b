// The start's "Elements/PDB" prefab, as the project's Resources hold it: the molecule model that
// Scene3DHandler.LoadModel instantiates for .pdb and .mol files.
//
//   PDB                PDBCreator, ModelDataHandler (a model element, as "Elements/Model" is)
//     DrawingPoint     MeshFilter, MeshRenderer (vertex-colour material), DrawableElements
using com.pelvania.common.data;
using UnityEngine;

namespace Player
{
    static partial class Build
    {
        public static void PdbPrefab()
        {
            Resources.Table["Elements/PDB"] = () =>
            {
                var root = Obj("PDB", null, typeof(PDBCreator), typeof(ModelDataHandler));
                // Child 0: Painter finds it by name, MultimediaHelper by index. It stays at the
                // root's origin, unrotated, because DrawableElements bakes its transform into the
                // vertices.
                var point = Obj("DrawingPoint", root.transform, typeof(MeshFilter), typeof(MeshRenderer));
                var material = new Material(Shader.Find("Unlit/VertexColor"));
                point.GetComponent<MeshRenderer>().material = material;
                point.AddComponent<DrawableElements>().material = material;
                return root;
            };
        }
    }
}
