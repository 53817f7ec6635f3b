using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads a PDB file (fixed columns) into a Protein: ATOM/HETATM, HELIX, SHEET, CONECT, CRYST1 and
/// the symmetry operators of REMARK 290 (SMTRY) and REMARK 350 (BIOMT of BIOMOLECULE 1)
/// </summary>
public class PDBReader
{
	private Protein protein;

	/// <summary>
	/// Parse a PDB file. Only the first model is read (up to ENDMDL). A non-numeric coordinate makes
	/// it throw, as does a missing file.
	/// </summary>
	/// <param name="filename">local path of the file</param>
	/// <returns>the protein, with a fresh atom array for every call</returns>
	public Protein ParsePDB(string filename)
	{
		protein = new Protein();
		Atom[] atoms = protein.atoms;
		// Secondary structure ranges: type ("h" or "s"), chain, first and last residue.
		var ranges = new List<(string ss, string chain, int from, int to)>();
		bool biomolecule1 = false;

		foreach (string fileLine in File.ReadLines(filename))
		{
			string line = fileLine.PadRight(80);
			string record = line.Substring(0, 6).Trim();
			if (record == "ENDMDL")
			{
				break;
			}
			switch (record)
			{
				case "ATOM":
				case "HETATM":
					ReadAtom(line, record == "HETATM");
					break;

				case "HELIX":
					ranges.Add(("h", line.Substring(19, 1), ParseInt(line, 21, 4), ParseInt(line, 33, 4)));
					break;

				case "SHEET":
					ranges.Add(("s", line.Substring(21, 1), ParseInt(line, 22, 4), ParseInt(line, 33, 4)));
					break;

				case "CONECT":
					int from = ParseInt(line, 6, 5);
					for (int i = 11; i <= 26 && from > 0 && from < atoms.Length; i += 5)
					{
						int to = ParseInt(line, i, 5);
						if (to > 0 && to < atoms.Length)
						{
							atoms[from].bonds[to] = 1;
						}
					}
					break;

				case "CRYST1":
					DefineCell(ParseFloat(line, 6, 9), ParseFloat(line, 15, 9), ParseFloat(line, 24, 9),
						ParseFloat(line, 33, 7), ParseFloat(line, 40, 7), ParseFloat(line, 47, 7));
					break;

				case "REMARK":
					string remark = line.Substring(7, 3);
					string text = line.Substring(11).Trim();
					if (remark == "290" && text.StartsWith("SMTRY"))
					{
						ReadMatrixRow(protein.symmetryMatrices, text);
					}
					else if (remark == "350" && text.StartsWith("BIOMOLECULE:"))
					{
						biomolecule1 = text.Substring(12).Trim() == "1";
					}
					else if (remark == "350" && biomolecule1 && text.StartsWith("BIOMT"))
					{
						ReadMatrixRow(protein.biomtMatrices, text);
					}
					else if (remark == "350" && biomolecule1 && text.Contains("CHAINS:"))
					{
						// "APPLY THE FOLLOWING TO CHAINS: A, B" and "AND CHAINS: C": only the IDs are kept.
						foreach (char id in text.Substring(text.IndexOf("CHAINS:") + 7))
						{
							if (char.IsLetterOrDigit(id))
							{
								protein.biomtChains += id;
							}
						}
					}
					break;
			}
		}

		// Second pass: residues inside a HELIX or SHEET range get its type, the others keep "c".
		foreach (var range in ranges)
		{
			for (int i = 0; i < atoms.Length; i++)
			{
				if (atoms[i].valid && !atoms[i].hetflag && atoms[i].chain == range.chain
				&& atoms[i].resi >= range.from && atoms[i].resi <= range.to)
				{
					atoms[i].ss = range.ss;
				}
			}
		}
		return protein;
	}

	/// <summary>
	/// ATOM/HETATM record. The serial is the slot in atoms; alternate locations other than the
	/// first ("A") are skipped.
	/// </summary>
	/// <param name="line">record padded to 80 columns</param>
	/// <param name="hetatm"></param>
	private void ReadAtom(string line, bool hetatm)
	{
		int serial;
		if (!int.TryParse(line.Substring(6, 5), NumberStyles.Integer, CultureInfo.InvariantCulture, out serial)
		|| serial <= 0 || serial >= protein.atoms.Length)
		{
			return;
		}
		char altLoc = line[16];
		if (altLoc != ' ' && altLoc != 'A')
		{
			return;
		}

		Atom atom = protein.atoms[serial];
		atom.valid = true;
		atom.serial = serial;
		atom.hetflag = hetatm;
		atom.atom = line.Substring(12, 4).Trim();
		atom.resn = line.Substring(17, 3).Trim();
		// A blank chain stays " ", so chain[0] can always be read.
		atom.chain = line.Substring(21, 1);
		atom.resi = ParseInt(line, 22, 4);
		atom.x = ParseFloat(line, 30, 8);
		atom.y = ParseFloat(line, 38, 8);
		atom.z = ParseFloat(line, 46, 8);
		atom.b = ParseFloat(line, 60, 6);

		// The element columns, else the letters of the name's first two columns (" CA " gives C,
		// "FE  " gives FE). It is kept as "Fe", the case the element colours and the SDF reader use.
		string elem = line.Substring(76, 2).Trim();
		if (elem == "")
		{
			foreach (char ch in line.Substring(12, 2))
			{
				if (char.IsLetter(ch))
				{
					elem += ch;
				}
			}
		}
		atom.elem = elem.Length == 0 ? "" : elem.Substring(0, 1).ToUpperInvariant() + elem.Substring(1).ToLowerInvariant();
	}

	/// <summary>
	/// One row of an SMTRY or BIOMT operator: "SMTRY1   1  1.000000  0.000000  0.000000  0.00000"
	/// </summary>
	/// <param name="matrices">operators by number</param>
	/// <param name="text">the remark text from the record name on</param>
	private void ReadMatrixRow(Dictionary<int, Protein.Mat16> matrices, string text)
	{
		int row = text[5] - '1';
		string[] fields = text.Substring(6).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (row < 0 || row > 2 || fields.Length < 5)
		{
			return;
		}
		int number = int.Parse(fields[0], CultureInfo.InvariantCulture);
		if (!matrices.TryGetValue(number, out Protein.Mat16 matrix))
		{
			matrix = Protein.Mat16.Identity();
		}
		for (int i = 0; i < 4; i++)
		{
			matrix.m[row * 4 + i] = float.Parse(fields[i + 1], CultureInfo.InvariantCulture);
		}
		matrices[number] = matrix;
	}

	/// <summary>
	/// Cell vectors from the cell lengths and angles: a along x, b in the xy plane
	/// </summary>
	private void DefineCell(float a, float b, float c, float alpha, float beta, float gamma)
	{
		protein.a = a;

		float cosA = Mathf.Cos(alpha * Mathf.PI / 180.0f);
		float cosB = Mathf.Cos(beta * Mathf.PI / 180.0f);
		float cosG = Mathf.Cos(gamma * Mathf.PI / 180.0f);
		float sinG = Mathf.Sin(gamma * Mathf.PI / 180.0f);

		protein.ax = a;
		protein.ay = 0.0f;
		protein.az = 0.0f;
		protein.bx = b * cosG;
		protein.by = b * sinG;
		protein.bz = 0.0f;
		protein.cx = c * cosB;
		protein.cy = sinG == 0.0f ? 0.0f : c * (cosA - cosB * cosG) / sinG;
		protein.cz = Mathf.Sqrt(Mathf.Max(0.0f, c * c - protein.cx * protein.cx - protein.cy * protein.cy));
	}

	/// <summary>
	/// A fixed-column integer; a blank field gives 0
	/// </summary>
	private int ParseInt(string line, int from, int len)
	{
		string field = line.Substring(from, len).Trim();
		return field == "" ? 0 : int.Parse(field, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A fixed-column number with '.' as the decimal point; a blank field gives 0
	/// </summary>
	private float ParseFloat(string line, int from, int len)
	{
		string field = line.Substring(from, len).Trim();
		return field == "" ? 0.0f : float.Parse(field, CultureInfo.InvariantCulture);
	}
}
