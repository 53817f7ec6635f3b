using System.Collections.Generic;

/// <summary>
/// A molecule as the readers leave it: atoms indexed by serial number, the crystal cell and the
/// symmetry operators of the file
/// </summary>
public class Protein
{
	/// <summary>
	/// 16 floats held by value, so a copied Mat16 can be changed without changing the original
	/// </summary>
	public struct Floats16
	{
		private float m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11, m12, m13, m14, m15;

		public float this[int i]
		{
			get
			{
				switch (i)
				{
					case 0: return m0; case 1: return m1; case 2: return m2; case 3: return m3;
					case 4: return m4; case 5: return m5; case 6: return m6; case 7: return m7;
					case 8: return m8; case 9: return m9; case 10: return m10; case 11: return m11;
					case 12: return m12; case 13: return m13; case 14: return m14; case 15: return m15;
					default: throw new System.IndexOutOfRangeException();
				}
			}
			set
			{
				switch (i)
				{
					case 0: m0 = value; break; case 1: m1 = value; break; case 2: m2 = value; break; case 3: m3 = value; break;
					case 4: m4 = value; break; case 5: m5 = value; break; case 6: m6 = value; break; case 7: m7 = value; break;
					case 8: m8 = value; break; case 9: m9 = value; break; case 10: m10 = value; break; case 11: m11 = value; break;
					case 12: m12 = value; break; case 13: m13 = value; break; case 14: m14 = value; break; case 15: m15 = value; break;
					default: throw new System.IndexOutOfRangeException();
				}
			}
		}
	}

	/// <summary>
	/// Row-major 4x4 matrix: the translation is in m[3], m[7] and m[11], and the last row is 0, 0, 0, 1
	/// </summary>
	public struct Mat16
	{
		public Floats16 m;

		public static Mat16 Identity()
		{
			Mat16 mat = new Mat16();
			mat.m[0] = mat.m[5] = mat.m[10] = mat.m[15] = 1.0f;
			return mat;
		}
	}

	/// <summary>
	/// Slots 0..100000, indexed by serial. Every slot holds an Atom, and only those with valid set
	/// were read from the file.
	/// </summary>
	public Atom[] atoms;

	public bool sdffile;

	/// <summary>
	/// Chain IDs that BIOMOLECULE 1 applies its operators to, as one string ("AB")
	/// </summary>
	public string biomtChains = "";
	public Dictionary<int, Mat16> biomtMatrices = new Dictionary<int, Mat16>();
	public Dictionary<int, Mat16> symmetryMatrices = new Dictionary<int, Mat16>();

	// Crystal cell (CRYST1): the length of a, and the cell vectors a, b and c in Cartesian
	// coordinates. a == 0 means the file has no cell.
	public float a;
	public float ax, ay, az, bx, by, bz, cx, cy, cz;

	/// <summary>
	/// Constructor
	/// </summary>
	public Protein()
	{
		atoms = new Atom[100001];
		for (int i = 0; i < atoms.Length; i++)
		{
			atoms[i] = new Atom();
		}
	}
}
