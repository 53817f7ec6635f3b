/*
 * Turns a parsed molecule into draw calls on a DrawableElements component found under a
 * DrawingPoint object. LoadProtein fills the protein and atoms fields, and BuildScene must follow
 * it. BuildScene clears earlier output, picks which atoms to draw, writes a color into each atom,
 * then passes curves, ribbons, tubes, lines, spheres, cylinders and a mesh to drawableElement
 * according to the integer modes it receives. The atoms array is the shared state: the Get and
 * Remove helpers return numbers that every later step uses directly as indices into it. The
 * coloring methods write atoms[...].color, which the drawing methods then read.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds a protein scene as a structure of DrawableElements
/// </summary>
public class Painter
{
	/// <summary>
	/// Protein Mode enum constant values
	/// </summary>
	enum PROTEIN_MODE
	{
		MAINCHAIN_THICKRIBBON = 0,
		MAINCHAIN_TRACE = 1,
		MAINCHAIN_STRAND = 2,
		MAINCHAIN_TUBE = 3,
		MAINCHAIN_BONDS_LINE = 4,
		MAINCHAIN_BONDS_BALLS = 5,
		MAINCHAIN_BONDS_BALLANDSTICK = 6,
		MAINCHAIN_BONDS_STICKS = 7,
		/// <summary>
		/// No case in BuildScene's main chain switch matches 8, so this value draws no backbone and
		/// no bonds for the main atoms.
		/// </summary>
		MAINCHAIN_NONE = 8
	}

	/// <summary>
	/// HETATM Mode enum constant values
	/// </summary>
	enum HETATM_MODE
	{
		HETATM_LINE = 0,
		HETATM_SPHERE = 1,
		HETATM_BALLANDSTICK = 2,
		HETATM_STICK = 3,
		/// <summary>
		/// Like any integer outside 0 to 3, this value matches no case of the hetero-atom switch in
		/// BuildScene, so those atoms are not drawn.
		/// </summary>
		HETATM_NONE = 4
	}

	/// <summary>
	/// Symmetry Mode enum constant values
	/// </summary>
	enum SYMMETRY_MODE
	{
		/// <summary>
		/// Any value other than BIOMT and PACKING, this one included, leaves the atom list
		/// unfiltered and sends no symmetry matrices.
		/// </summary>
		SYMOP_NONE = 0,
		SYMOP_BIOMT = 1,
		SYMOP_PACKING = 2
	}

	/// <summary>
	/// Coloring Mode enum constant values
	/// </summary>
	enum COLOR_MODE
	{
		/// <summary>
		/// No value skips recoloring: every atom first gets its element color, and an integer
		/// outside 0 to 4 leaves that element coloring in place.
		/// </summary>
		COLOR_CHAINBOW = 0,
		COLOR_CHAIN = 1,
		COLOR_SS = 2,
		COLOR_POLAR = 3,
		COLOR_B_FACTOR = 4,
	};

	/// <summary>
	/// Nucleic acid mode enum constant values
	/// </summary>
	enum NUCLEICACID_MODE
	{
		BASE_LINE = 0,
		BASE_POLYGON = 1,
		/// <summary>
		/// BASE_NONE, like any value above 1, skips both base drawings in BuildScene.
		/// </summary>
		BASE_NONE = 2
	}

	/// <summary>
	/// Both parsers live as long as the Painter; LoadProtein picks one by file extension.
	/// </summary>
	private PDBReader pdb;
	private SDFReader sdf;
	/// <summary>
	/// Null until LoadProtein runs; BuildScene returns right after clearing while it is still null.
	/// </summary>
	private Protein protein;
	/// <summary>
	/// Same array as protein.atoms. Every list in this class holds values used as indices into it,
	/// and the coloring methods store each atom's color here for the drawing methods to read.
	/// </summary>
	private Atom[] atoms;

	/// <summary>
	/// Parent of generated objects; BuildScene destroys its children before drawing again.
	/// </summary>
	private Transform drawingPoint;

	/// <summary>
	/// Bond cylinder radius. Ball-and-stick spheres use twice this value and stick-mode spheres the
	/// same value.
	/// </summary>
	private readonly float cylinderRadius = 0.2f;
	/// <summary>
	/// Width argument for the line modes; the hetero-atom line mode passes four times this value.
	/// </summary>
	private readonly float lineWidth = 0.5f;
	/// <summary>
	/// Width of the trace curves through CA and O3' atoms.
	/// </summary>
	private readonly float curveWidth = 2.0f;
	/// <summary>
	/// Ribbon thickness for the cartoon modes. A negative thickness passed to the strand methods
	/// makes them draw separate curves instead of one filled ribbon.
	/// </summary>
	private readonly float thickness = 0.4f;

	/// <summary>
	/// Keys keep the symbol case as written ("Cl", "Fe"). Lookup is exact, so an elem string
	/// spelled any other way falls back to defaultColor.
	/// </summary>
	private Dictionary<string, Color> elementColors;
	private Color defaultColor;

	/// <summary>
	/// Keys for two-letter symbols are upper case ("CL", "ZN"), unlike elementColors. An elem value
	/// not found here gives radius 0 in DrawAtomsAsVdWSphere.
	/// </summary>
	private Dictionary<string, float> elementRadii;

	/// <summary>
	/// Single receiver of every draw call; each BuildScene starts by calling Clear on it.
	/// </summary>
	private DrawableElements drawableElement;

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="_parent">parent object, will get the drawing point from the "DrawingPoint" child</param>
	public Painter(GameObject _parent = null)
	{
		pdb = new PDBReader();
		sdf = new SDFReader();

		// Without a parent, the DrawingPoint object is searched for by name across the scene; with
		// one, only among the parent's direct children. If neither search finds it, the
		// GetComponent call below throws.
		if (_parent == null)
		{
			drawingPoint = GameObject.Find("DrawingPoint").transform;
		}
		else
		{
			drawingPoint = (_parent.transform.Find("DrawingPoint"));
		}

		// All geometry goes to this component, so the DrawingPoint object must carry a
		// DrawableElements.
		drawableElement = drawingPoint.GetComponent<DrawableElements>();

		// Color schemes of elements
		// https://jmol.sourceforge.net/jscolors/#cpk_colors
		elementColors = new Dictionary<string, Color>
		{
			{ "H", HexToColor("FFFFFF") },
			{ "C", HexToColor("909090") },
			{ "O", HexToColor("FF0D0D") },
			{ "N", HexToColor("3050F8") },
			{ "S", HexToColor("FFFF30") },
			{ "P", HexToColor("FF8000") },
			{ "F", HexToColor("90E050") },
			{ "Cl", HexToColor("1FF01F") },
			{ "Br", HexToColor("A62929") },
			{ "Fe", HexToColor("E06633") },
			{ "Ca", HexToColor("3DFF00") },
			{ "He", HexToColor("D9FFFF") },
			{ "Li", HexToColor("CC80FF") },
			{ "Be", HexToColor("C2FF00") },
			{ "B", HexToColor("FFB5B5") },
			{ "Ne", HexToColor("B3E3F5") },
			{ "Na", HexToColor("AB5CF2") },
			{ "Mg", HexToColor("8AFF00") },
			{ "Al", HexToColor("BFA6A6") },
			{ "Si", HexToColor("F0C8A0") },
			{ "Ar", HexToColor("CC6600") },
			{ "K", HexToColor("8F40D4") },
			{ "Sc", HexToColor("E6E6E6") },
			{ "Ti", HexToColor("BFC2C7") },
			{ "V", HexToColor("A6A6AB") },
			{ "Cr", HexToColor("8A99C7") },
			{ "Mn", HexToColor("9C7AC7") },
			{ "Co", HexToColor("F090A0") },
			{ "Ni", HexToColor("50D050") },
			{ "Cu", HexToColor("C88033") },
			{ "Zn", HexToColor("7D80B0") },
			{ "Ga", HexToColor("C28F8F") },
			{ "Ge", HexToColor("668F8F") },
			{ "As", HexToColor("BD80E3") },
			{ "Se", HexToColor("FFA100") },
			{ "Kr", HexToColor("5CB8D1") },
			{ "Rb", HexToColor("702EB0") },
			{ "Sr", HexToColor("00FF00") },
			{ "Y", HexToColor("94FFFF") },
			{ "Zr", HexToColor("94E0E0") },
			{ "Nb", HexToColor("73C2C9") },
			{ "Mo", HexToColor("54B5B5") },
			{ "Tc", HexToColor("3B9E9E") },
			{ "Ru", HexToColor("248F8F") },
			{ "Rh", HexToColor("0A7D8C") },
			{ "Pd", HexToColor("006985") },
			{ "Ag", HexToColor("C0C0C0") },
			{ "Cd", HexToColor("FFD98F") },
			{ "In", HexToColor("A67573") },
			{ "Sn", HexToColor("668080") },
			{ "Sb", HexToColor("9E63B5") },
			{ "Te", HexToColor("D47A00") },
			{ "I", HexToColor("940094") },
			{ "Xe", HexToColor("429EB0") },
			{ "Cs", HexToColor("57178F") },
			{ "Ba", HexToColor("00C900") },
			{ "La", HexToColor("70D4FF") },
			{ "Ce", HexToColor("FFFFC7") },
			{ "Pr", HexToColor("D9FFC7") },
			{ "Nd", HexToColor("C7FFC7") },
			{ "Pm", HexToColor("A3FFC7") },
			{ "Sm", HexToColor("8FFFC7") },
			{ "Eu", HexToColor("61FFC7") },
			{ "Gd", HexToColor("45FFC7") },
			{ "Tb", HexToColor("30FFC7") },
			{ "Dy", HexToColor("1FFFC7") },
			{ "Ho", HexToColor("00FF9C") },
			{ "Er", HexToColor("00E675") },
			{ "Tm", HexToColor("00D452") },
			{ "Yb", HexToColor("00BF38") },
			{ "Lu", HexToColor("00AB24") },
			{ "Hf", HexToColor("4DC2FF") },
			{ "Ta", HexToColor("4DA6FF") },
			{ "W", HexToColor("2194D6") },
			{ "Re", HexToColor("267DAB") },
			{ "Os", HexToColor("266696") },
			{ "Ir", HexToColor("175487") },
			{ "Pt", HexToColor("D0D0E0") },
			{ "Au", HexToColor("FFD123") },
			{ "Hg", HexToColor("B8B8D0") },
			{ "Tl", HexToColor("A6544D") },
			{ "Pb", HexToColor("575961") },
			{ "Bi", HexToColor("9E4FB5") },
			{ "Po", HexToColor("AB5C00") },
			{ "At", HexToColor("754F45") },
			{ "Rn", HexToColor("428296") },
			{ "Fr", HexToColor("420066") },
			{ "Ra", HexToColor("007D00") },
			{ "Ac", HexToColor("70ABFA") },
			{ "Th", HexToColor("00BAFF") },
			{ "Pa", HexToColor("00A1FF") },
			{ "U", HexToColor("008FFF") },
			{ "Np", HexToColor("0080FF") },
			{ "Pu", HexToColor("006BFF") },
			{ "Am", HexToColor("545CF2") },
			{ "Cm", HexToColor("785CE3") },
			{ "Bk", HexToColor("8A4FE3") },
			{ "Cf", HexToColor("A136D4") },
			{ "Es", HexToColor("B31FD4") },
			{ "Fm", HexToColor("B31FBA") },
			{ "Md", HexToColor("B30DA6") },
			{ "No", HexToColor("BD0D87") },
			{ "Lr", HexToColor("C70066") },
			{ "Rf", HexToColor("CC0059") },
			{ "Db", HexToColor("D1004F") },
			{ "Sg", HexToColor("D90045") },
			{ "Bh", HexToColor("E00038") },
			{ "Hs", HexToColor("E6002E") },
			{ "Mt", HexToColor("EB0026") }
		};

		// Color for any elem missing from elementColors; "CCCCCC" gives 204/255, about 0.8, in
		// each channel.
		defaultColor = HexToColor("CCCCCC");

		elementRadii = new Dictionary<string, float>
		{
			{ "H", 1.2f },
			{ "LI", 1.82f },
			{ "NA", 2.27f },
			{ "K", 2.75f },
			{ "C", 1.7f },
			{ "N", 1.55f },
			{ "O", 1.52f },
			{ "F", 1.47f },
			{ "P", 1.8f },
			{ "S", 1.8f },
			{ "CL", 1.75f },
			{ "BR", 1.85f },
			{ "SE", 1.9f },
			{ "ZN", 1.39f },
			{ "CU", 1.4f },
			{ "NI", 1.63f }
		};
	}

	/// <summary>
	/// Load protein from file
	/// </summary>
	/// <param name="file">file path (ends with .pdb or .sdf)</param>
	public void LoadProtein(string file)
	{
		// Only a name ending exactly in ".pdb" goes to the PDB parser; every other name, whatever
		// its extension, goes to the SDF parser.
		if (file.EndsWith(".pdb"))
		{
			protein = pdb.ParsePDB(file);
		}
		else
		{
			protein = sdf.ParseSDF(file);
		}
		// atoms is replaced together with protein, so index lists built later refer to the newly
		// loaded array.
		atoms = protein.atoms;
	}

	/// <summary>
	/// Build 3D scene
	/// </summary>
	/// <param name="proteinMode"></param>
	/// <param name="hetatmMode"></param>
	/// <param name="symmetryMode"></param>
	/// <param name="colorMode"></param>
	/// <param name="showSidechain"></param>
	/// <param name="showUnitcell"></param>
	/// <param name="nucleicAcidMode"></param>
	/// <param name="showSolvents"></param>
	/// <param name="doNotSmoothen"></param>
	/// <param name="symopHetatms"></param>
	public void BuildScene(
	int proteinMode, int hetatmMode, int symmetryMode, int colorMode, bool showSidechain, bool showUnitcell,
	int nucleicAcidMode, bool showSolvents, bool doNotSmoothen, bool symopHetatms)
	{
		// Earlier geometry is dropped on every call, even with no protein loaded, so calling
		// BuildScene before LoadProtein leaves an empty scene.
		drawableElement.Clear();

		// Remove children
		if (drawingPoint.childCount > 0)
		{
			// Unity defers Destroy to the end of the frame, so these children still exist while
			// the rest of this method runs.
			foreach (Transform child in drawingPoint)
			{
				GameObject.Destroy(child.gameObject);
			}
		}

		// Draw main chain
		if (protein == null)
		{
			return;
		}

		// All atoms
		List<int> atomlist = GetAll();

		// In BIOMT mode the list is narrowed to the chains named in biomtChains, so the
		// hetero-atom lists, the coloring and every drawing below work only on those chains.
		if (symmetryMode == (int)SYMMETRY_MODE.SYMOP_BIOMT
		&& protein.biomtChains != null && protein.biomtChains.Length > 0)
		{
			atomlist = GetChain(atomlist, protein.biomtChains);
		}

		// hetatms keeps every hetero atom, water included, and feeds the star markers. solvents is
		// the same set with HOH residues removed, and it is what the hetero-atom draw modes
		// receive.
		var hetatms = GetHetatms(atomlist);
		var solvents = RemoveSolvents(hetatms);

		// Color
		ColorByAtom(atomlist);
		// Element colors were already written for every listed atom. The chosen mode overwrites
		// only the atoms it handles (CA atoms, matching residues, or CA and O3' atoms), so all
		// other atoms keep their element color.
		switch ((COLOR_MODE)colorMode)
		{
			case COLOR_MODE.COLOR_CHAINBOW:
				ColorChainbow(atomlist);
				break;
			case COLOR_MODE.COLOR_CHAIN:
				ColorByChain(atomlist);
				break;
			case COLOR_MODE.COLOR_SS:
				// Sheet CA atoms get 00CCCC and helix CA atoms CC00CC; CA atoms with any other
				// structure code keep their element color.
				ColorByStructure(atomlist, HexToColor("CC00CC"), HexToColor("00CCCC"));
				break;
			case COLOR_MODE.COLOR_POLAR:
				// Listed polar residues get cc0000 and listed nonpolar residues cccccc; other
				// residues keep their earlier color.
				ColorByPolarity(atomlist, HexToColor("cc0000"), HexToColor("cccccc"));
				break;
			case COLOR_MODE.COLOR_B_FACTOR:
				ColorByBFactor(atomlist);
				break;
		}

		switch ((PROTEIN_MODE)proteinMode)
		{
			// Main Chain Mode modes
			case PROTEIN_MODE.MAINCHAIN_THICKRIBBON:
				// Thick ribbon: protein and nucleic acid strands are built with two edge lines
				// (num 2) and filled between them at positive thickness.
				DrawCartoon(atomlist, 5, doNotSmoothen, thickness);
				DrawNucleicAcidCartoon(atomlist, 5, thickness);
				break;

			case PROTEIN_MODE.MAINCHAIN_TRACE:
				// Both traces run over the same list. The CA pass follows protein chains and the
				// O3' pass nucleic acid backbones, and each pass ignores atoms with the other
				// name.
				DrawMainchainCurve(atomlist, curveWidth, "CA");
				DrawMainchainCurve(atomlist, curveWidth, "O3'");
				break;

			case PROTEIN_MODE.MAINCHAIN_STRAND:
				// Five lines per strand with thickness -1, which makes the strand methods draw
				// separate smooth curves instead of a filled ribbon.
				DrawStrand(atomlist, 5, 5, false, doNotSmoothen, -1.0f);
				DrawNucleicAcidStrand(atomlist, 5, 5, false, -1.0f);
				break;

			case PROTEIN_MODE.MAINCHAIN_TUBE:
				DrawMainchainTube(atomlist, "CA");
				DrawMainchainTube(atomlist, "O3'");
				break;

			case PROTEIN_MODE.MAINCHAIN_BONDS_LINE:
				DrawBondsAsLine(atomlist, lineWidth);
				break;

			case PROTEIN_MODE.MAINCHAIN_BONDS_BALLS:
				DrawAtomsAsVdWSphere(atomlist);
				break;

			case PROTEIN_MODE.MAINCHAIN_BONDS_BALLANDSTICK:
				// Spheres are twice the bond radius here. The stick mode passes equal radii, and
				// that is the only difference between the two calls.
				DrawBondsAsBallAndStick(atomlist, cylinderRadius, cylinderRadius * 2.0f);
				break;

			case PROTEIN_MODE.MAINCHAIN_BONDS_STICKS:
				DrawBondsAsStick(atomlist, cylinderRadius, cylinderRadius);
				break;
		}

		switch ((HETATM_MODE)hetatmMode)
		{
			// HETATM modes
			case HETATM_MODE.HETATM_SPHERE:
				DrawAtomsAsVdWSphere(solvents);
				break;

			case HETATM_MODE.HETATM_BALLANDSTICK:
				DrawBondsAsBallAndStick(solvents, cylinderRadius, cylinderRadius * 2.0f);
				break;

			case HETATM_MODE.HETATM_STICK:
				DrawBondsAsStick(solvents, cylinderRadius, cylinderRadius);
				break;

			case HETATM_MODE.HETATM_LINE:
				DrawBondsAsLine(solvents, lineWidth * 4.0f);
				break;
		}

		switch ((NUCLEICACID_MODE)nucleicAcidMode)
		{
			case NUCLEICACID_MODE.BASE_LINE:
				DrawNucleicAcidAsLine(atomlist);
				break;
			case NUCLEICACID_MODE.BASE_POLYGON:
				DrawNucleicAcidLadder(atomlist);
				break;
		}

		if (showSidechain)
		{
			// Side chains are drawn as lines on top of whichever main chain mode was chosen.
			List<int> sidechain = GetSideChain(atomlist);
			DrawBondsAsLine(sidechain, lineWidth);
		}

		if (showSolvents)
		{
			// Star markers go only to hetero atoms with no bonds at all. Water is included because
			// hetatms was taken before RemoveSolvents.
			List<int> nonbonded = GetNonbonded(hetatms);
			DrawAtomsAsStar(nonbonded, 0.3f);
		}

		if (showUnitcell)
		{
			DrawUnitcell(lineWidth);
		}

		// Symmetry is handled last, after all geometry has been passed to drawableElement. BIOMT
		// uses the matrices as stored, while packing adds lattice shifts to each one.
		if (symmetryMode == (int)SYMMETRY_MODE.SYMOP_BIOMT
		&& protein.biomtMatrices.Count > 0)
		{
			DrawSymmetryMates(protein.biomtMatrices);
		}
		else if (symmetryMode == (int)SYMMETRY_MODE.SYMOP_PACKING
		&& protein.symmetryMatrices.Count > 0)
		{
			DrawSymmetryMatesWithTranslation(protein.symmetryMatrices);
		}
	}

	/// <summary>
	/// Get all available atoms
	/// </summary>
	/// <returns>list of serial(id)</returns>
	private List<int> GetAll()
	{
		var atomlist = new List<int>();
		// Scans the fixed indices 0 to 100000, so atoms must hold at least 100001 entries. Only
		// entries flagged valid are returned, as array indices.
		for (int i = 0; i < 100001; i++)
		{
			if (atoms[i].valid)
			{
				atomlist.Add(i);
			}
		}
		return atomlist;
	}

	/// <summary>
	/// Get atoms in particular chain
	/// </summary>
	/// <param name="atomlist">current atomlist</param>
	/// <param name="chain">chain_IDs</param>
	/// <returns>list of serial(id)</returns>
	private List<int> GetChain(List<int> atomlist, string chain)
	{
		var ret = new List<int>();
		var chainList = new List<string>();
		for (int j = 0; j < chain.Length; j++)
		{
			chainList.Add(chain.Substring(j, 1));
		}
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			// string.Contains is a substring test on the biomtChains string: with "AB", atoms of
			// chain "A" or "B" pass. An atom with an empty chain string also passes, because every
			// string contains the empty string.
			if (chain.Contains(atoms[count].chain))
			{
				// The serial is returned rather than the index. The draw methods index atoms with
				// it, which treats the two as the same number.
				ret.Add(atoms[count].serial);
			}
		}
		return ret;
	}

	/// <summary>
	/// Get atoms classified as Hetatm
	/// </summary>
	/// <param name="atomlist"></param>
	/// <returns>list of serial(id)</returns>
	private List<int> GetHetatms(List<int> atomlist)
	{
		var ret = new List<int>();
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			// Membership depends only on hetflag, so waters and ligands alike end up in the
			// result.
			if (atoms[count].hetflag)
			{
				ret.Add(atoms[count].serial);
			}
		}
		return ret;
	}

	/// <summary>
	/// Remove solvent atoms (HOH)
	/// </summary>
	/// <param name="atomlist"></param>
	/// <returns></returns>
	private List<int> RemoveSolvents(List<int> atomlist)
	{
		var ret = new List<int>();
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			// Only residue name HOH is dropped; other solvent names stay in the result.
			if (atoms[count].resn != "HOH")
			{
				ret.Add(atoms[count].serial);
			}
		}
		return ret;
	}

	/// <summary>
	/// Set color by each atom
	/// </summary>
	/// <param name="atomlist"></param>
	private void ColorByAtom(List<int> atomlist)
	{
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			// TryGetValue writes straight into the atom's color field. On a miss it writes the
			// default Color, which the next line replaces with defaultColor.
			if (!elementColors.TryGetValue(atoms[count].elem, out atoms[count].color))
			{
				atoms[count].color = defaultColor;
			}
		}
	}

	/// <summary>
	/// Set color as rainbow by the chain
	/// </summary>
	/// <param name="atomlist"></param>
	private void ColorChainbow(List<int> atomlist)
	{
		// The first pass counts valid, non-hetero CA atoms so the hue steps can be spread evenly
		// across them.
		int totalLength = 0;
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			if (atoms[count].valid && atoms[count].atom == "CA" && !atoms[count].hetflag) totalLength++;
		}
		int countCA = totalLength;
		totalLength = 0;
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			if (atoms[count].atom != "CA" || atoms[count].hetflag) continue;
			// Hue runs from 240/360 (blue) at the first CA down toward red. With countCA 4 the
			// hues are 0.667, 0.5, 0.333 and 0.167, so the last never reaches 0. Atoms other than
			// non-hetero CA keep their element colors.
			HSBColor rgb = new HSBColor(240.0f / 360.0f * (countCA - totalLength) / countCA, 1.0f, 0.9f);
			atoms[count].color = rgb.ToColor();
			totalLength++;
		}
	}

	/// <summary>
	/// Set color by each chain
	/// </summary>
	/// <param name="atomlist"></param>
	private void ColorByChain(List<int> atomlist)
	{
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			if (!atoms[count].valid || atoms[count].atom != "CA" || atoms[count].hetflag) continue;
			// Hue comes from the character code of the chain's first letter modulo 15. Chain A
			// (65) gives 5/15 = 0.333 and chain B (66) gives 0.4, while chains 15 codes apart,
			// such as A and P, share a color. An empty chain string makes chain[0] throw.
			HSBColor rgb = new HSBColor((atoms[count].chain[0] % 15) / 15.0f, 1.0f, 0.9f);
			atoms[count].color = rgb.ToColor();
		}
	}

	/// <summary>
	/// Set color by secondary structure
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="helixColor"></param>
	/// <param name="sheetColor"></param>
	private void ColorByStructure(List<int> atomlist, Color helixColor, Color sheetColor)
	{
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			if (!atoms[count].valid || atoms[count].atom != "CA" || atoms[count].hetflag) continue;
			// Only the first character of ss is tested: 's' selects sheet and 'h' helix. Other
			// values keep the ColorByAtom color, and an empty ss throws here.
			if (atoms[count].ss[0] == 's')
			{
				atoms[count].color = sheetColor;
			}
			else if (atoms[count].ss[0] == 'h')
			{
				atoms[count].color = helixColor;
			}
		}
	}

	/// <summary>
	/// Set color by polarity
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="polar"></param>
	/// <param name="nonPolar"></param>
	void ColorByPolarity(List<int> atomlist, Color polar, Color nonPolar)
	{
		string[] polarList = { "ARG", "HIS", "LYS", "ASP", "GLU", "SER", "THR", "ASN", "GLN", "CYS" };
		string[] nonpolarList = { "GLY", "PRO", "ALA", "VAL", "LEU", "ILE", "MET", "PHE", "TYR", "TRP" };
		Dictionary<string, Color> colormap = new Dictionary<string, Color>();
		// The two arrays are paired by index, so both must have exactly ten entries. Residues not
		// in either array keep the color they already had.
		for (int i = 0; i < 10; i++)
		{
			colormap[polarList[i]] = polar;
			colormap[nonpolarList[i]] = nonPolar;
		}
		ColorByResidue(atomlist, colormap);
	}

	/// <summary>
	/// Set color by resident symbol
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="colorMap"></param>
	private void ColorByResidue(List<int> atomlist, Dictionary<string, Color> colorMap)
	{
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			// Unlike the CA-only modes, this colors every listed atom of a matching residue, side
			// chains included.
			if (!atoms[count].valid || atoms[count].resn == null || !colorMap.ContainsKey(atoms[count].resn)) continue;
			atoms[count].color = colorMap[atoms[count].resn];
		}
	}

	/// <summary>
	/// Set color by temperature factor
	/// </summary>
	/// <param name="atomlist"></param>
	private void ColorByBFactor(List<int> atomlist)
	{
		// The sentinels 1000 and -1000 are replaced by the first qualifying B value. Only valid,
		// non-hetero CA and O3' atoms take part, in both passes.
		float bmin = 1000.0f;
		float bmax = -1000.0f;
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			if (!atoms[count].valid || atoms[count].hetflag) continue;
			if (atoms[count].atom != "CA" && atoms[count].atom != "O3'") continue;
			if (bmin > atoms[count].b) bmin = atoms[count].b;
			if (bmax < atoms[count].b) bmax = atoms[count].b;
		}

		float bmid = (bmax + bmin) / 2.0f;
		float halfRange = (bmax - bmin) / 2.0f;
		// A spread under 0.02 would make the saturation below divide by nearly zero, so in that
		// case atoms keep their element colors.
		if (halfRange < 0.01f && halfRange > -0.01f) return;

		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			if (!atoms[count].valid || atoms[count].hetflag) continue;
			if (atoms[count].atom != "CA" && atoms[count].atom != "O3'") continue;
			// Below the midpoint the hue is blue and saturation grows toward bmin; at or above it
			// the hue is red and saturation grows toward bmax. With bmin 10 and bmax 50, bmid is
			// 30 and halfRange 20, so B 20 gives blue at saturation 0.5, B 30 white, and B 50 full
			// red.
			if (atoms[count].b < bmid)
			{
				HSBColor rgb = new HSBColor(0.667f, (bmid - atoms[count].b) / halfRange, 1.0f);
				atoms[count].color = rgb.ToColor();
			}
			else
			{
				HSBColor rgb = new HSBColor(0.0f, (atoms[count].b - bmid) / halfRange, 1.0f);
				atoms[count].color = rgb.ToColor();
			}
		}
	}

	/// <summary>
	/// Draw fat cartoon (two strand)
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="div">curve divs</param>
	/// <param name="doNotSmoothen"></param>
	/// <param name="thickness"></param>
	private void DrawCartoon(List<int> atomlist, int div, bool doNotSmoothen, float thickness)
	{
		// Two edge lines (num 2) with fill true and positive thickness, so DrawStrand emits one
		// ribbon per continuous segment and no separate curves.
		DrawStrand(atomlist, 2, div, true, doNotSmoothen, thickness);
	}

	/// <summary>
	/// Draw n-stranded strand (if thickness < 0, then do not fill. Use original mode)
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="num"></param>
	/// <param name="div">curve divs</param>
	/// <param name="fill"></param>
	/// <param name="doNotSmoothen"></param>
	/// <param name="thickness"></param>
	private void DrawStrand(List<int> atomlist, int num, int div, bool fill, bool doNotSmoothen, float thickness)
	{
		// One point list per strand line; points[0] and points[1] also serve as the two edges of
		// the filled ribbon.
		List<Vector3>[] points = new List<Vector3>[num];
		for (int i = 0; i < num; i++)
		{
			points[i] = new List<Vector3>();
		}

		List<Color> colors = new List<Color>();
		List<bool> doSmoothenList = new List<bool>();

		// A new chain, or a residue number that is not the previous one plus one, ends the current
		// segment.
		string oldChain = "";
		string aass = "";
		int oldResi = -1;

		// direction holds the previous side vector, with x = -9999 meaning none yet; oact holds
		// the current residue's CA position.
		Vector3 direction = new Vector3(-9999, 0, 0);
		Vector3 oact = new Vector3(0, 0, 0);

		for (int i = 1; i < atomlist.Count; i++)
		{
			int count = atomlist[i];
			if (!atoms[count].valid || atoms[count].hetflag) continue;
			if (atoms[count].atom != "O" && atoms[count].atom != "CA") continue;
			if (atoms[count].hetflag) continue;

			if (atoms[count].atom == "CA")
			{
				// At a break the collected segment is drawn and every list is reset, direction
				// included, so the flip test below never compares across a gap.
				if (oldChain != atoms[count].chain || oldResi + 1 != atoms[count].resi)
				{
					// With fill, only the first two lines are used; with negative thickness, each
					// line is drawn as its own curve. Cartoon mode passes fill true and thickness
					// 0.4, strand mode fill false and thickness -1, so each mode takes exactly one
					// branch.
					if (fill)
					{
						drawableElement.DrawRibbonStrip(points[0], points[1], doSmoothenList, colors, thickness);
					}
					for (int j = 0; thickness < 0.0f && j < num; j++)
					{
						drawableElement.DrawSmoothCurve(points[j], doSmoothenList, colors, 1.0f, div);
					}

					for (int j = 0; j < num; j++)
					{
						points[j].Clear();
					}
					colors.Clear();
					doSmoothenList.Clear();

					direction.x = -9999.0f;
					aass = "";
				}

				oact.x = atoms[count].x;
				oact.y = atoms[count].y;
				oact.z = atoms[count].z;
				oldChain = atoms[count].chain;
				oldResi = atoms[count].resi;
				aass = atoms[count].ss;
				// A color is added per CA while points are added per O, so the lists line up only
				// when each CA is followed by its residue's O.
				colors.Add(atoms[count].color);
			}
			else
			{
				// The side vector points from the CA to the carbonyl O and is normalized. Coil
				// residues ('c') get width 0.3 and all others 1.3, which widens helices and
				// sheets.
				Vector3 act = new Vector3(atoms[count].x, atoms[count].y, atoms[count].z);
				act.x -= oact.x;
				act.y -= oact.y;
				act.z -= oact.z;
				act.Normalize();

				// Cartoon
				if (aass == "c")
				{
					act *= 0.3f;
				}
				else
				{
					act *= 1.3f;
				}
				// When the new side vector points against the previous one, its sign is flipped.
				// This keeps the ribbon from twisting half a turn wherever the O swaps sides.
				if (direction.x != -9999.0f && Vector3.Dot(act, direction) < 0)
				{
					act.x *= -1.0f;
					act.y *= -1.0f;
					act.z *= -1.0f;
				}
				direction = act;
				for (int j = 0; j < num; j++)
				{
					// delta spreads num lines evenly from -1 to +1 along the side vector: num 2
					// gives -1 and +1, num 5 gives -1, -0.5, 0, 0.5 and 1. num must be at least 2,
					// otherwise this divides by zero.
					float delta = -1.0f + 2.0f / (num - 1) * j;
					points[j].Add(new Vector3(oact.x + direction.x * delta, oact.y + direction.y * delta, oact.z + direction.z * delta));
				}
				// Smoothing is requested only for sheet residues, and never when doNotSmoothen is
				// set.
				doSmoothenList.Add(doNotSmoothen ? false : (aass == "s"));
			}
		}

		// No break inside the loop closes the last segment, so it is drawn here.
		if (fill)
		{
			drawableElement.DrawRibbonStrip(points[0], points[1], doSmoothenList, colors, thickness);
		}
		for (int j = 0; thickness < 0.0f && j < num; j++)
		{
			drawableElement.DrawSmoothCurve(points[j], doSmoothenList, colors, 1.0f, div);
		}
	}

	/// <summary>
	/// Draw nucleic acid cartoon
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="div"></param>
	/// <param name="thickness"></param>
	private void DrawNucleicAcidCartoon(List<int> atomlist, int div, float thickness)
	{
		// Same two-edge filled pattern as DrawCartoon, built on O3' and OP2 atoms instead of CA
		// and O.
		DrawNucleicAcidStrand(atomlist, 2, div, true, thickness);
	}

	/// <summary>
	/// Draw nucleic acid strands
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="num"></param>
	/// <param name="div"></param>
	/// <param name="fill"></param>
	/// <param name="thickness"></param>
	private void DrawNucleicAcidStrand(List<int> atomlist, int num, int div, bool fill, float thickness)
	{
		List<Vector3>[] points = new List<Vector3>[num];
		for (int i = 0; i < num; i++)
		{
			points[i] = new List<Vector3>();
		}

		List<Color> colors = new List<Color>();

		string oldChain = "";
		int oldResi = -1;

		// O3' atoms anchor the strand and OP2 atoms give the side vector. oact.x = -9999 marks
		// that no O3' is waiting for an OP2, and direction.x = -9999 that no side vector exists
		// yet.
		Vector3 oact = new Vector3(-9999.0f, 0, 0);
		Vector3 direction = new Vector3(-9999.0f, 0, 0);

		for (int i = 1; i < atomlist.Count; i++)
		{
			int count = atomlist[i];
			if (!atoms[count].valid || atoms[count].hetflag) continue;
			if (atoms[count].atom != "O3'" && atoms[count].atom != "OP2") continue;


			if (atoms[count].atom == "O3'")
			{
				// At a chain change or residue gap, a waiting O3' is first emitted with the last
				// side vector; then the segment is drawn and cleared.
				if (atoms[count].chain != oldChain || oldResi + 1 != atoms[count].resi)
				{
					if (oact.x != -9999.0f)
					{
						for (int j = 0; j < num; j++)
						{
							float delta = -1.0f + 2.0f / (num - 1) * j;
							points[j].Add(new Vector3(
								oact.x + direction.x * delta,
								oact.y + direction.y * delta,
								oact.z + direction.z * delta
								));
						}
					}

					if (fill)
					{
						drawableElement.DrawRibbonStrip(points[0], points[1], colors, thickness);
					}
					for (int j = 0; thickness < 0.0f && j < num; j++)
					{
						drawableElement.DrawSmoothCurve(points[j], colors, 1.0f, div);
					}

					for (int j = 0; j < num; j++)
					{
						points[j].Clear();
					}
					colors.Clear();

					direction = new Vector3(-9999.0f, 0, 0);
				}

				oact.x = atoms[count].x;
				oact.y = atoms[count].y;
				oact.z = atoms[count].z;
				oldChain = atoms[count].chain;
				oldResi = atoms[count].resi;
				// A color is added for every O3', and each O3' contributes exactly one point: when
				// an OP2 follows, or when its segment closes.
				colors.Add(atoms[count].color);
			}
			else
			{
				// An OP2 with no waiting O3' is skipped and clears the side vector, so the next
				// OP2 is not flipped against an outdated value.
				if (oact.x == -9999.0f)
				{
					direction.x = -9999.0f;
					continue;
				}
				// Not normalized: the width follows the actual O3'-to-OP2 distance, scaled by 0.8.
				Vector3 act = new Vector3(atoms[count].x - oact.x, atoms[count].y - oact.y, atoms[count].z - oact.z);
				act.x *= 0.8f;
				act.y *= 0.8f;
				act.z *= 0.8f;

				if (direction.x != -9999.0f && Vector3.Dot(act, direction) < 0)
				{
					act.x *= -1.0f;
					act.y *= -1.0f;
					act.z *= -1.0f;
				}
				direction = act;

				for (int j = 0; j < num; j++)
				{
					float delta = -1.0f + 2.0f / (num - 1) * j;
					points[j].Add(new Vector3(
						oact.x + direction.x * delta,
						oact.y + direction.y * delta,
						oact.z + direction.z * delta
						));
				}

				// The waiting O3' is used up; each O3' pairs with the first OP2 that follows it in
				// the list.
				oact.x = -9999.0f;
			}
		}

		// A final O3' with no OP2 after it still gets its point, placed with the last side vector.
		if (oact.x != -9999.0f)
		{
			// Done on repeat
			for (int j = 0; j < num; j++)
			{
				float delta = -1.0f + 2.0f / (num - 1) * j;
				points[j].Add(new Vector3(
					oact.x + direction.x * delta,
					oact.y + direction.y * delta,
					oact.z + direction.z * delta
					));
			}
		}

		if (fill)
		{
			drawableElement.DrawRibbonStrip(points[0], points[1], colors, thickness);
		}
		for (int j = 0; thickness < 0.0f && j < num; j++)
		{
			drawableElement.DrawSmoothCurve(points[j], colors, 1.0f, div);
		}
	}

	/// <summary>
	/// Draw mainchain curve
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="curveWidth"></param>
	/// <param name="atomName"></param>
	private void DrawMainchainCurve(List<int> atomlist, float curveWidth, string atomName)
	{
		var points = new List<Vector3>();
		var colors = new List<Color>();

		// With oldChain "A" and oldResi -1, the first atom triggers a draw of the still-empty
		// lists unless it is residue 0 of chain A.
		string oldChain = "A";
		int oldResi = -1;
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			if (!atoms[count].valid || atoms[count].atom != atomName || atoms[count].hetflag) continue;
			// A new chain or a gap in residue numbers ends the current curve, so separate chains
			// and missing residues are not joined.
			if (oldChain != atoms[count].chain || oldResi + 1 != atoms[count].resi)
			{
				// The last argument is the division count: 1 here, against 5 in the strand modes.
				drawableElement.DrawSmoothCurve(points, colors, curveWidth, 1);
				points.Clear();
				colors.Clear();
			}
			points.Add(new Vector3(atoms[count].x, atoms[count].y, atoms[count].z));
			colors.Add(atoms[count].color);
			oldChain = atoms[count].chain;
			oldResi = atoms[count].resi;
		}
		drawableElement.DrawSmoothCurve(points, colors, curveWidth, 1);
	}

	/// <summary>
	/// Draw mainchain tube
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="atomName"></param>
	private void DrawMainchainTube(List<int> atomlist, string atomName)
	{
		var points = new List<Vector3>();
		var colors = new List<Color>();
		var b = new List<float>();
		string oldChain = "A";
		int oldResi = -1;
		for (int i = 0; i < atomlist.Count; i++)
		{
			var count = atomlist[i];
			if (!atoms[count].valid || atoms[count].atom != atomName || atoms[count].hetflag) continue;
			if (oldChain != atoms[count].chain || oldResi + 1 != atoms[count].resi)
			{
				drawableElement.DrawSmoothTube(points, colors, b);
				points.Clear();
				colors.Clear();
				b.Clear();
			}
			// The per-point size passed to DrawSmoothTube is the B-factor divided by 100, so B 45
			// gives 0.45; a B of zero or below uses 0.3.
			b.Add(atoms[count].b > 0.0f ? atoms[count].b / 100.0f : 0.3f);
			points.Add(new Vector3(atoms[count].x, atoms[count].y, atoms[count].z));
			colors.Add(atoms[count].color);
			oldChain = atoms[count].chain;
			oldResi = atoms[count].resi;
		}
		drawableElement.DrawSmoothTube(points, colors, b);
	}

	/// <summary>
	/// Draw bonds as line
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="lineWidth"></param>
	private void DrawBondsAsLine(List<int> atomlist, float lineWidth)
	{
		var points = new List<Vector3>();
		var colors = new List<Color>();

		for (int i = 0; i < atomlist.Count; i++)
		{
			int ii = atomlist[i];
			if (!atoms[ii].valid) continue;
			// Nearby bonds are found by testing the next 19 list entries with isConnected; a
			// nonzero result is used as the bond order.
			for (int j = i + 1; j < i + 20 && j < atomlist.Count; j++)
			{
				int jj = atomlist[j];
				if (!atoms[jj].valid) continue;
				int order = atoms[ii].isConnected(atoms[jj]);
				if (order == 0) continue;
				DrawBondsAsLineSub(points, colors, ii, jj, order);
			}
			// Partners further away are reached through the atom's bonds dictionary (partner index
			// to order). IndexOf returns -1 for a partner missing from the list, which is below i
			// + 20, so those partners and all window partners are skipped. A far pair is drawn
			// only from its earlier atom, because from the later atom the partner's index lies
			// below that atom's own i + 20.
			foreach (KeyValuePair<int, int> kvp in atoms[ii].bonds)
			{
				int order = kvp.Value;
				if (order < 1) continue;
				if (atomlist.IndexOf(kvp.Key) < i + 20) continue;

				bool found = false;
				int k;
				int kk;
				int query = kvp.Key;
				for (k = 0, kk = atomlist.Count; k < kk; k++)
				{
					if (atomlist[k] == query)
					{
						found = true;
						break;
					}
				}

				if (!found) continue;
				var jj = kvp.Key;
				if (!atoms[jj].valid || k < i) continue;
				DrawBondsAsLineSub(points, colors, ii, jj, order);
			}
		}

		// All bonds go into one DrawLine call as a flat list of point pairs.
		drawableElement.DrawLine(points, colors);
	}

	/// <summary>
	/// Draw bond as line (sub procedure)
	/// </summary>
	/// <param name="points"></param>
	/// <param name="colors"></param>
	/// <param name="count1"></param>
	/// <param name="count2"></param>
	/// <param name="order"></param>
	private void DrawBondsAsLineSub(
		List<Vector3> points, List<Color> colors, int count1, int count2, int order)
	{
		// c is the bond midpoint. Each half of the bond runs from its own atom to c in that atom's
		// color, so the two colors meet in the middle.
		var c = new Vector3((atoms[count1].x + atoms[count2].x) / 2.0f,
	   (atoms[count1].y + atoms[count2].y) / 2.0f, (atoms[count1].z + atoms[count2].z) / 2.0f);

		float dot = 0.0f;
		float dx = 0.0f, dy = 0.0f, dz = 0.0f;

		// Calucurate delta line
		if (order > 1)
		{
			// direction is the full vector from count2 to count1 and is not normalized.
			Vector3 direction = new Vector3(atoms[count1].x - atoms[count2].x,
		  atoms[count1].y - atoms[count2].y,
			atoms[count1].z - atoms[count2].z);

			// Lother is a non-hydrogen neighbour, looked for first on count1 and then on count2,
			// excluding the bond partner. It sets the side toward which the extra lines of a
			// double or triple bond are offset.
			int Lother = -1;
			for (int i = 0, ii = atoms[count1].bonds.Count; i < ii && Lother == -1; i++)
			{
				var bonds1 = atoms[count1].bonds.Keys.ElementAt(i);
				if (atoms[count1].bonds[bonds1] > 0 && atoms[bonds1].valid && atoms[bonds1].serial != atoms[count2].serial
				 && atoms[bonds1].elem != "H")
				{
					Lother = bonds1;
				}
			}
			for (int i = 0, ii = atoms[count2].bonds.Count; i < ii && Lother == -1; i++)
			{
				var bonds2 = atoms[count2].bonds.Keys.ElementAt(i);
				if (atoms[count2].bonds[bonds2] > 0 && atoms[bonds2].valid && atoms[bonds2].serial != atoms[count1].serial
				 && atoms[bonds2].elem != "H")
				{
					Lother = bonds2;
				}
			}

			if (Lother != -1)
			{
				var different = new Vector3(atoms[count1].x - atoms[Lother].x,
				 atoms[count1].y - atoms[Lother].y,
				  atoms[count1].z - atoms[Lother].z);
				dot = Vector3.Dot(different, direction);
				dx = different.x - direction.x * dot;
				dy = different.y - direction.y * dot;
				dz = different.z - direction.z * dot;
			}

			// With no usable neighbour, or a dot of about ±1, a vector perpendicular to the bond
			// is used instead: (0, -z, y) or (-y, x, 0). Both have a zero dot product with
			// direction.
			if (Lother == -1 || Mathf.Abs(dot - 1.0f) < 0.001 || Mathf.Abs(dot + 1.0f) < 0.001)
			{
				if (direction.x < 0.01 && direction.y < 0.01)
				{
					dx = 0.0f;
					dy = -direction.z;
					dz = direction.y;
				}
				else
				{
					dx = -direction.y;
					dy = direction.x;
					dz = 0.0f;
				}
			}

			// The offset is rescaled to length 0.15, the spacing between parallel lines; a triple
			// bond adds a second extra line at twice that spacing.
			var len = Mathf.Sqrt(dx * dx + dy * dy + dz * dz);
			dx /= len;
			dy /= len;
			dz /= len;
			dx *= 0.15f;
			dy *= 0.15f;
			dz *= 0.15f;
		}


		// Each half adds one segment per bond order. Order 1 gives 2 segments (4 points) in total,
		// order 2 gives 4, and order 3 gives 6.
		Color col = atoms[count1].color;
		float x = atoms[count1].x, y = atoms[count1].y, z = atoms[count1].z;

		// From Line
		points.Add(new Vector3(x, y, z));
		colors.Add(col);

		// To Mid Line
		points.Add(c);
		colors.Add(col);

		if (order > 1)
		{
			points.Add(new Vector3(x + dx, y + dy, z + dz));
			colors.Add(col);

			points.Add(new Vector3(c.x + dx, c.y + dy, c.z + dz));
			colors.Add(col);
		}

		if (order > 2)
		{
			points.Add(new Vector3(x + dx * 2, y + dy * 2, z + dz * 2));
			colors.Add(col);

			points.Add(new Vector3(c.x + dx * 2, c.y + dy * 2, c.z + dz * 2));
			colors.Add(col);
		}

		// The second half repeats the pattern from count2 to the midpoint, in count2's color.
		x = atoms[count2].x;
		y = atoms[count2].y;
		z = atoms[count2].z;
		col = atoms[count2].color;

		// From Line
		points.Add(new Vector3(x, y, z));
		colors.Add(col);

		// To Mid Line
		points.Add(c);
		colors.Add(col);

		if (order > 1)
		{
			points.Add(new Vector3(x + dx, y + dy, z + dz));
			colors.Add(col);

			points.Add(new Vector3(c.x + dx, c.y + dy, c.z + dz));
			colors.Add(col);
		}

		if (order > 2)
		{
			points.Add(new Vector3(x + dx * 2, y + dy * 2, z + dz * 2));
			colors.Add(col);

			points.Add(new Vector3(c.x + dx * 2, c.y + dy * 2, c.z + dz * 2));
			colors.Add(col);
		}
	}

	/// <summary>
	/// Draw bonds as stick
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="bondR"></param>
	/// <param name="atomR"></param>
	private void DrawBondsAsStick(List<int> atomlist, float bondR, float atomR)
	{
		for (int i = 0, ii = atomlist.Count; i < ii; i++)
		{
			var count = atomlist[i];
			if (!atoms[count].valid) continue;

			// Only the next 39 list entries are tested, and there is no bonds-dictionary pass as
			// in DrawBondsAsLine, so pairs further apart in the list get no cylinder.
			for (int j = i + 1; j < i + 40 && j < ii; j++)
			{
				int oth = atomlist[j];
				// Each bond becomes two half-cylinders that meet at the midpoint, each colored by
				// its own atom.
				if (!atoms[oth].valid || atoms[count].isConnected(atoms[oth]) == 0) continue;

				// CPK model (Cylinder element)
				drawableElement.DrawVBOCylinder(atoms[count].x, atoms[count].y, atoms[count].z,
				  (atoms[count].x + atoms[oth].x) / 2.0f,
				  (atoms[count].y + atoms[oth].y) / 2.0f,
				  (atoms[count].z + atoms[oth].z) / 2.0f, bondR, atoms[count].color);

				drawableElement.DrawVBOCylinder((atoms[count].x + atoms[oth].x) / 2.0f,
				  (atoms[count].y + atoms[oth].y) / 2.0f,
				  (atoms[count].z + atoms[oth].z) / 2.0f,
				  atoms[oth].x, atoms[oth].y, atoms[oth].z, bondR, atoms[oth].color);
			}
			// Every valid atom gets a sphere, bonded or not; with atomR equal to bondR the spheres
			// just round off the stick joints.
			drawableElement.DrawVBOSphere(atoms[count].x, atoms[count].y, atoms[count].z, atomR, atoms[count].color);
		}
	}

	/// <summary>
	/// Draw bonds as ball and stick
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="bondR"></param>
	/// <param name="atomR"></param>
	private void DrawBondsAsBallAndStick(List<int> atomlist, float bondR, float atomR)
	{
		for (int i = 0, ii = atomlist.Count; i < ii; i++)
		{
			int count = atomlist[i];
			if (!atoms[count].valid) continue;
			// Same 39-entry window and half-cylinder scheme as DrawBondsAsStick; only the sphere
			// radius passed in differs.
			for (int j = i + 1; j < i + 40 && j < ii; j++)
			{
				int oth = atomlist[j];
				if (!atoms[oth].valid || atoms[count].isConnected(atoms[oth]) == 0) continue;

				// CPK model (Cylinder element)
				drawableElement.DrawVBOCylinder(atoms[count].x, atoms[count].y, atoms[count].z,
				  (atoms[count].x + atoms[oth].x) / 2.0f,
				  (atoms[count].y + atoms[oth].y) / 2.0f,
				  (atoms[count].z + atoms[oth].z) / 2.0f, bondR, atoms[count].color);

				drawableElement.DrawVBOCylinder((atoms[count].x + atoms[oth].x) / 2.0f,
				  (atoms[count].y + atoms[oth].y) / 2.0f,
				  (atoms[count].z + atoms[oth].z) / 2.0f,
				  atoms[oth].x, atoms[oth].y, atoms[oth].z, bondR, atoms[oth].color);
			}
			drawableElement.DrawVBOSphere(atoms[count].x, atoms[count].y, atoms[count].z, atomR, atoms[count].color);
		}
	}

	/// <summary>
	/// Draw atoms as vdW sphere
	/// </summary>
	/// <param name="atomlist"></param>
	private void DrawAtomsAsVdWSphere(List<int> atomlist)
	{
		for (int i = 0, ii = atomlist.Count; i < ii; i++)
		{
			int count = atomlist[i];
			if (!atoms[count].valid) continue;

			// On a miss TryGetValue sets r to 0, so an element not in elementRadii, including a
			// two-letter symbol not written in upper case, gets a zero-radius sphere.
			elementRadii.TryGetValue(atoms[count].elem, out float r);

			// CPK model (spher element)
			drawableElement.DrawVBOSphere(atoms[count].x, atoms[count].y, atoms[count].z, r, atoms[count].color);
		}
	}

	/// <summary>
	/// Draw nucleic acid as line
	/// </summary>
	/// <param name="atomlist"></param>
	private void DrawNucleicAcidAsLine(List<int> atomlist)
	{
		List<Vector3> points = new List<Vector3>();
		List<Color> colors = new List<Color>();

		string oldChain = "";
		int oldResi = -1;

		// o3Atom and ninAtom hold the current residue's O3' and base nitrogen indices, and -1
		// until seen.
		int o3Atom = -1;
		int ninAtom = -1;

		for (int i = 1, ii = atomlist.Count; i < ii; i++)
		{
			int count = atomlist[i];
			if (!atoms[count].valid || atoms[count].hetflag) continue;

			// When the residue changes, the previous residue's O3'-to-base segment is emitted if
			// both atoms were found; both ends take the O3' color.
			if (atoms[count].resi != oldResi || atoms[count].chain != oldChain)
			{
				if (o3Atom != -1 && ninAtom != -1)
				{
					points.Add(new Vector3(atoms[o3Atom].x, atoms[o3Atom].y, atoms[o3Atom].z));
					colors.Add(atoms[o3Atom].color);
					points.Add(new Vector3(atoms[ninAtom].x, atoms[ninAtom].y, atoms[ninAtom].z));
					colors.Add(atoms[o3Atom].color);
				}
				o3Atom = -1;
				ninAtom = -1;
			}



			if (atoms[count].atom == "O3'")
			{
				o3Atom = count;
			}

			// Purines (A, G, DA, DG) use N1 and every other residue name uses N3; a residue
			// lacking either atom draws nothing.
			if (atoms[count].resn == "A" || atoms[count].resn == "G" || atoms[count].resn == "DA" || atoms[count].resn == "DG")
			{
				// Purine
				if (atoms[count].atom == "N1")
				{
					ninAtom = count;
				}
			}
			else
			{
				// Pyrimidine
				if (atoms[count].atom == "N3")
				{
					ninAtom = count;
				}
			}

			oldResi = atoms[count].resi;
			oldChain = atoms[count].chain;
		}
		// The last residue has no following change, so its segment is added here.
		if (o3Atom != -1 && ninAtom != -1)
		{
			points.Add(new Vector3(atoms[o3Atom].x, atoms[o3Atom].y, atoms[o3Atom].z));
			colors.Add(atoms[o3Atom].color);
			points.Add(new Vector3(atoms[ninAtom].x, atoms[ninAtom].y, atoms[ninAtom].z));
			colors.Add(atoms[o3Atom].color);
		}

		drawableElement.DrawLine(points, colors);
	}

	/// <summary>
	/// Draw nucletid acid ladder
	/// </summary>
	/// <param name="atomlist"></param>
	private void DrawNucleicAcidLadder(List<int> atomlist)
	{
		var vertices = new List<Vector3>();
		var normals = new List<Vector3>();
		var faces = new List<int>();
		var colors = new List<Color>();

		Color color = new Color();

		// Nine slots, one per name in atomname; x = -9999 marks a slot not yet filled for the
		// current residue.
		Vector3[] baseAtoms = new Vector3[9];
		for (int i = 0; i <= 8; i++)
		{
			baseAtoms[i].x = -9999.0f;
		}

		// Slots 0 to 5 form the six-membered ring; slots 6 to 8 (N9, C8, N7), together with C4 and
		// C5, form the five-membered ring.
		string[] atomname = new string[] { "N1", "C2", "N3", "C4", "C5", "C6", "N9", "C8", "N7" };
		string oldChain = "";
		int oldResi = -1;
		for (int i = 0, ii = atomlist.Count; i < ii; i++)
		{
			int count = atomlist[i];
			if (!atoms[count].valid || atoms[count].hetflag) continue;

			// On a residue change the collected rings are turned into triangles and the slots are
			// reset. On the very first atom all slots are empty, so that call adds nothing.
			if (atoms[count].resi != oldResi || atoms[count].chain != oldChain)
			{
				DrawNucleicAcidLadderSub(vertices, normals, faces, colors, color, baseAtoms);
				for (int j = 0; j <= 8; j++)
				{
					baseAtoms[j].x = -9999.0f;
				}
			}
			int pos = -1;
			for (int j = 0, jj = atomname.Length; j < jj; j++)
			{
				if (atomname[j] == atoms[count].atom)
				{
					pos = j;
					break;
				}
			}

			if (pos != -1)
			{
				baseAtoms[pos].x = atoms[count].x;
				baseAtoms[pos].y = atoms[count].y;
				baseAtoms[pos].z = atoms[count].z;
			}


			// color is not reset between residues, so a residue without an O3' uses the last O3'
			// color seen, or the default Color before any.
			if (atoms[count].atom == "O3'")
			{
				color = atoms[count].color;
			}

			oldResi = atoms[count].resi;
			oldChain = atoms[count].chain;
		}

		DrawNucleicAcidLadderSub(vertices, normals, faces, colors, color, baseAtoms);

		var verticesArray = ListToFloatArray(vertices);
		var normalsArray = ListToFloatArray(normals);
		var facesArray = ListToIntArray(faces);

		// All bases go into one mesh: flat xyz float arrays plus a triangle index array.
		drawableElement.DrawMesh(verticesArray, normalsArray, colors, facesArray, 1);
	}

	/// <summary>
	/// Draw nucleic acid ladder one step (sub procedure)
	/// </summary>
	/// <param name="vertices"></param>
	/// <param name="normals"></param>
	/// <param name="faces"></param>
	/// <param name="colors"></param>
	/// <param name="color"></param>
	/// <param name="atoms"></param>
	private void DrawNucleicAcidLadderSub(List<Vector3> vertices, List<Vector3> normals, List<int> faces,
	  List<Color> colors, Color color, Vector3[] atoms)
	{


		// Base 1
		if (atoms[0].x != -9999.0f && atoms[1].x != -9999.0f)
		{
			// Here atoms is the nine-slot array from DrawNucleicAcidLadder, not the class field.
			// The six-membered ring needs every one of N1, C2, N3, C4, C5 and C6.
			if (atoms[2].x != -9999.0f)
			{
				if (atoms[3].x != -9999.0f)
				{
					if (atoms[4].x != -9999.0f)
					{
						if (atoms[5].x != -9999.0f)
						{
							// One flat normal per ring, from the cross product of N1→C2 and N1→N3.
							Vector3 a = new Vector3(atoms[1].x - atoms[0].x, atoms[1].y - atoms[0].y, atoms[1].z - atoms[0].z);
							Vector3 b = new Vector3(atoms[2].x - atoms[0].x, atoms[2].y - atoms[0].y, atoms[2].z - atoms[0].z);
							Vector3 n = Vector3.Cross(a, b).normalized;
							// count is the index of the first vertex added now, so the face
							// indices point at this ring's vertices inside the shared list.
							int count = vertices.Count;
							for (int i = 0; i <= 5; i++)
							{
								vertices.Add(atoms[i]);
								normals.Add(n);
								colors.Add(color);
							}
							// A fan of four triangles from N1: (0,1,2), (0,2,3), (0,3,4) and
							// (0,4,5).
							faces.Add(count);
							faces.Add(count + 1);
							faces.Add(count + 2);
							faces.Add(count);
							faces.Add(count + 2);
							faces.Add(count + 3);
							faces.Add(count);
							faces.Add(count + 3);
							faces.Add(count + 4);
							faces.Add(count);
							faces.Add(count + 4);
							faces.Add(count + 5);
						}
					}
				}
			}
		}

		// Base 2
		if (atoms[4].x != -9999.0f && atoms[3].x != -9999.0f)
		{
			if (atoms[6].x != -9999.0f)
			{
				if (atoms[7].x != -9999.0f)
				{
					if (atoms[8].x != -9999.0f)
					{
						// The five-membered ring is emitted only when N9, C8 and N7 exist besides
						// C4 and C5, so a residue missing any of them gets only the six-membered
						// ring.
						Vector3 a = new Vector3(atoms[4].x - atoms[3].x, atoms[4].y - atoms[3].y, atoms[4].z - atoms[3].z);
						Vector3 b = new Vector3(atoms[6].x - atoms[3].x, atoms[6].y - atoms[3].y, atoms[6].z - atoms[3].z);
						Vector3 n = Vector3.Cross(a, b).normalized;
						var count = vertices.Count;
						// The vertex order C5, C4, N9, C8, N7 walks around the ring, and the fan
						// from C5 gives three triangles.
						vertices.Add(atoms[4]);
						vertices.Add(atoms[3]);
						vertices.Add(atoms[6]);
						vertices.Add(atoms[7]);
						vertices.Add(atoms[8]);
						for (int i = 0; i <= 4; i++)
						{
							colors.Add(color);
							normals.Add(n);
						}
						faces.Add(count);
						faces.Add(count + 1);
						faces.Add(count + 2);
						faces.Add(count);
						faces.Add(count + 2);
						faces.Add(count + 3);
						faces.Add(count);
						faces.Add(count + 3);
						faces.Add(count + 4);
					}
				}
			}
		}
	}

	/// <summary>
	/// Return side chains as list
	/// </summary>
	/// <param name="atomlist"></param>
	/// <returns></returns>
	private List<int> GetSideChain(List<int> atomlist)
	{
		List<int> ret = new List<int>();

		for (int i = 0, ii = atomlist.Count; i < ii; i++)
		{
			int count = atomlist[i];
			if (!atoms[count].valid || atoms[count].hetflag) continue;
			// Backbone O and C are dropped, and N too unless the residue is proline, whose side
			// chain ring closes on N; CA stays in the list.
			if (atoms[count].atom == "O" || atoms[count].atom == "C") continue;
			if (atoms[count].atom == "N" && atoms[count].resn != "PRO") continue;
			ret.Add(atoms[count].serial);
		}
		return ret;
	}

	/// <summary>
	/// Return particular atoms as list (not bonded)
	/// </summary>
	/// <param name="atomlist"></param>
	/// <returns></returns>
	private List<int> GetNonbonded(List<int> atomlist)
	{
		List<int> ret = new List<int>();
		for (int i = 0, ii = atomlist.Count; i < ii; i++)
		{
			int count = atomlist[i];
			if (!atoms[count].valid || !atoms[count].hetflag) continue;
			// Only hetero atoms whose bonds dictionary is empty pass.
			if (atoms[count].bonds.Count != 0) continue;
			ret.Add(atoms[count].serial);
		}
		return ret;
	}

	/// <summary>
	/// Draw atoms as star symbol (particular atoms like solvent so on)
	/// </summary>
	/// <param name="atomlist"></param>
	/// <param name="delta"></param>
	private void DrawAtomsAsStar(List<int> atomlist, float delta)
	{
		List<Vector3> points = new List<Vector3>();
		List<Color> colors = new List<Color>();

		// Six offsets forming three segments through the atom along x, y and z; with delta 0.3
		// each segment spans 0.6.
		var star = new float[] { delta, 0, 0, -delta, 0, 0, 0, delta, 0, 0, -delta, 0, 0, 0, delta, 0, 0, -delta };
		for (int i = 0, ii = atomlist.Count; i < ii; i++)
		{
			var count = atomlist[i];
			if (!atoms[count].valid) continue;
			int index = 0;
			float x = atoms[count].x, y = atoms[count].y, z = atoms[count].z;
			for (int a = 0; a < 6; a++)
			{
				// index advances three times per point, walking the 18 values in order.
				points.Add(new Vector3(x + star[index++], y + star[index++], z + star[index++]));
				colors.Add(atoms[count].color);
			}
		}
		drawableElement.DrawLine(points, colors);
	}

	/// <summary>
	/// Draw unit cell
	/// </summary>
	/// <param name="width"></param>
	private void DrawUnitcell(float width)
	{
		if (protein.a == 0) return;
		// Corner k adds the (ax, ay, az) row when bit 1 is set, (bx, by, bz) for bit 2 and (cx,
		// cy, cz) for bit 4, so corner 0 is the origin and corner 7 the sum of all three.
		float[,] boundaries = new float[,] {
		{ 0.0f, 0.0f, 0.0f},
		{ protein.ax, protein.ay, protein.az},
		{ protein.bx, protein.by, protein.bz},
		{ protein.ax + protein.bx, protein.ay + protein.by, protein.az + protein.bz},
		{ protein.cx, protein.cy, protein.cz},
		{ protein.cx + protein.ax, protein.cy + protein.ay, protein.cz + protein.az},
		{ protein.cx + protein.bx, protein.cy + protein.by, protein.cz + protein.bz},
		{ protein.cx + protein.ax + protein.bx, protein.cy + protein.ay + protein.by, protein.cz + protein.az + protein.bz}

	  };

		// Twelve index pairs: four edges among corners 0 to 3, four among corners 4 to 7, then
		// four joining corner k to k + 4.
		int[] lines = new int[] {
		0, 1, 0, 2, 1, 3, 2, 3,
		4, 5, 4, 6, 5, 7, 6, 7,
		0, 4, 1, 5, 2, 6, 3, 7
	  };

		List<Vector3> points = new List<Vector3>();
		// 24 points, read in pairs as the 12 edges.
		for (int i = 0; i < 2 * 12; i++)
		{
			points.Add(new Vector3(boundaries[lines[i], 0], boundaries[lines[i], 1], boundaries[lines[i], 2]));
		}
		List<Color> colors = new List<Color>();
		colors.Add(new Color(0.8f, 0.8f, 0.8f, 1.0f));

		drawableElement.DrawLine(points, colors);
	}

	/// <summary>
	/// Draw symmetry mates (for packing)
	/// </summary>
	/// <param name="biomtMatrices"></param>
	private void DrawSymmetryMates(Dictionary<int, Protein.Mat16> biomtMatrices)
	{
		if (biomtMatrices.Count == 0) return;

		foreach (int key in biomtMatrices.Keys)
		{
			if (!biomtMatrices.TryGetValue(key, out Protein.Mat16 matrices)) continue;

			// Each stored matrix becomes one DuplicateMatrix call, with m copied into the
			// Matrix4x4 four values per row, m[0] to m[3] first.
			var matrix = new Matrix4x4();
			matrix.SetRow(0, new Vector4(matrices.m[0], matrices.m[1], matrices.m[2], matrices.m[3]));
			matrix.SetRow(1, new Vector4(matrices.m[4], matrices.m[5], matrices.m[6], matrices.m[7]));
			matrix.SetRow(2, new Vector4(matrices.m[8], matrices.m[9], matrices.m[10], matrices.m[11]));
			matrix.SetRow(3, new Vector4(matrices.m[12], matrices.m[13], matrices.m[14], matrices.m[15]));
			drawableElement.DuplicateMatrix(matrix);
		}
	}

	/// <summary>
	/// Draw symmetry mates with translation (for packing)
	/// </summary>
	/// <param name="matrices"></param>
	private void DrawSymmetryMatesWithTranslation(Dictionary<int, Protein.Mat16> matrices)
	{
		foreach (int number in matrices.Keys)
		{
			if (!matrices.TryGetValue(number, out Protein.Mat16 matrice)) continue;

			// x, y and z each take -1 and 0, giving 8 shifted copies per matrix. For example, x =
			// -1, y = 0, z = -1 subtracts the sum of the (ax, ay, az) and (cx, cy, cz) rows from
			// the translation.
			for (int x = -1; x <= 0; x++)
			{
				for (int y = -1; y <= 0; y++)
				{
					for (int z = -1; z <= 0; z++)
					{
						Protein.Mat16 newMat = matrice;
						newMat.m[3] += protein.ax * x + protein.bx * y + protein.cx * z;
						newMat.m[7] += protein.ay * x + protein.by * y + protein.cy * z;
						newMat.m[11] += protein.az * x + protein.bz * y + protein.cz * z;

						var matrix = new Matrix4x4();
						// SMTRY matrices are stored row-major, as in the BIOMT path, so the
						// shifted m[3], m[7] and m[11] stay in the translation column.
						matrix.SetRow(0, new Vector4(newMat.m[0], newMat.m[1], newMat.m[2], newMat.m[3]));
						matrix.SetRow(1, new Vector4(newMat.m[4], newMat.m[5], newMat.m[6], newMat.m[7]));
						matrix.SetRow(2, new Vector4(newMat.m[8], newMat.m[9], newMat.m[10], newMat.m[11]));
						matrix.SetRow(3, new Vector4(newMat.m[12], newMat.m[13], newMat.m[14], newMat.m[15]));
						drawableElement.DuplicateMatrix(matrix);
					}
				}
			}
		}
	}

	/// <summary>
	/// Convert hex to color
	/// </summary>
	/// <param name="hex"></param>
	/// <returns></returns>
	private Color HexToColor(string hex)
	{
		// Expects at least six hex digits as RRGGBB, in either case; fewer characters make
		// Substring throw, and alpha is always fully opaque.
		byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
		Color32 color = new Color32(r, g, b, 255);
		// Color32 converts implicitly to Color, dividing each byte by 255, so FF becomes 1.0.
		return color;
	}

	/// <summary>
	/// Convert List of Vector3 to float array
	/// </summary>
	/// <param name="points"></param>
	/// <returns></returns>
	private float[] ListToFloatArray(List<Vector3> points)
	{
		// Coordinates are interleaved x, y, z per vertex, so vertex i starts at index 3i.
		var ret = new float[points.Count * 3];
		for (int i = 0, ii = points.Count; i < ii; i++)
		{
			Vector3 point = points[i];
			ret[3 * i] = point.x;
			ret[3 * i + 1] = point.y;
			ret[3 * i + 2] = point.z;
		}
		return ret;
	}

	/// <summary>
	/// Convert List of int to int array
	/// </summary>
	/// <param name="faces"></param>
	/// <returns></returns>
	private int[] ListToIntArray(List<int> faces)
	{
		// Element-by-element copy of the triangle indices into an array of the same length.
		var ret = new int[faces.Count];
		for (int i = 0, ii = faces.Count; i < ii; i++)
		{
			ret[i] = faces[i];
		}
		return ret;
	}
}
