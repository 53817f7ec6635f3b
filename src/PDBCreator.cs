using UnityEngine;

/// <summary>
/// On the root of the "Elements/PDB" prefab: draws a .pdb or .mol model file as meshes under a
/// first child that carries DrawableElements.
/// </summary>
public class PDBCreator : MonoBehaviour
{
    /// <summary>Starts drawing the file; false when it cannot be read.</summary>
    public bool PaintPDBMolFile(string _url)
    {
        // The molecule readers join the build with their own issue; until then no file is drawn.
        return false;
    }
}
