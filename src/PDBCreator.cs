using System;
using UnityEngine;

/// <summary>
/// On the root of the "Elements/PDB" prefab: draws a .pdb or .mol model file as meshes under a
/// first child that carries DrawableElements.
/// </summary>
public class PDBCreator : MonoBehaviour
{
	// BuildScene modes (Painter keeps its enums private). Only solid meshes are drawn, because the
	// caller gives the model mesh colliders and fits it to the bounds of its renderers:
	// main chain as a tube (the cartoon ribbon carries stray vertices at the origin, which would
	// spoil the fit), ligands and every atom of a .mol (all HETATM) as balls and sticks, no
	// symmetry copies, rainbow colours along each chain, nucleic-acid bases as polygons, and no
	// side-chain lines, solvent stars or unit cell.
	private const int proteinMode = 3;       // MAINCHAIN_TUBE
	private const int hetatmMode = 2;        // HETATM_BALLANDSTICK
	private const int symmetryMode = 0;      // SYMOP_NONE
	private const int colorMode = 0;         // COLOR_CHAINBOW
	private const int nucleicAcidMode = 1;   // BASE_POLYGON

	private Painter painter;

	/// <summary>
	/// Reads the file and queues its meshes; the DrawingPoint's DrawableElements sets painting when
	/// it has combined them. False when the file cannot be read or holds nothing to draw, since
	/// painting would then never be set.
	/// </summary>
	/// <param name="_url">local path, or a file:// URL, of a .pdb or .mol file</param>
	public bool PaintPDBMolFile(string _url)
	{
		try
		{
			string path = _url.StartsWith("file://") ? new Uri(_url).LocalPath : _url;
			painter = new Painter(gameObject);
			painter.LoadProtein(path);
			painter.BuildScene(proteinMode, hetatmMode, symmetryMode, colorMode, false, false,
				nucleicAcidMode, false, false, false);

			foreach (Mesh mesh in transform.GetChild(0).GetComponent<DrawableElements>().meshArray)
			{
				if (mesh.vertexCount > 0)
				{
					return true;
				}
			}
			Debug.LogError("Nothing to draw in " + _url);
			return false;
		}
		catch (Exception e)
		{
			Debug.LogError("Error reading " + _url + ": " + e.Message);
			return false;
		}
	}
}
