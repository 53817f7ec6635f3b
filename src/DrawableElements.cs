/*
 * Builds Unity meshes for ribbons, tubes, cylinders, spheres, polylines and smooth curves, and
 * merges them into this object's MeshFilter. Ribbons and tubes go through DrawMesh, cylinders and
 * spheres call DrawFinalMesh directly, and lines and curves build their own line meshes; every
 * path appends one Mesh to meshArray and widens boundsMin/boundsMax through CalculateMeshBounds.
 * Curved input is first resampled by Subdivide along a Catmull-Rom spline. On the next Update
 * after meshes are queued, they are combined once, either into this object or, when
 * DuplicateMatrix has registered tile matrices, into one copy of the object per matrix. Clear
 * resets the queue, tiling and bounds so a new drawing can begin.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Collects meshes from the Draw calls and later merges them into the MeshFilter that the
/// RequireComponent attributes guarantee; the MeshRenderer on the same object displays the result.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class DrawableElements : MonoBehaviour
{
    public Material material;

    /// <summary>
    /// Set by Update once the queued meshes have been combined, and cleared only by Clear; while it
    /// is true, meshes added later are queued but not combined.
    /// </summary>
    [System.NonSerialized]
    public bool painting;
    /// <summary>
    /// Axis-aligned box around every vertex passed to CalculateMeshBounds and every corner
    /// transformed by DuplicateMatrix. Clear seeds it with ±9999; before the first Clear both
    /// corners are the zero vector, so the box then also contains the origin.
    /// </summary>
    [System.NonSerialized]
    public Vector3 boundsMin;
    [System.NonSerialized]
    public Vector3 boundsMax;
    private int nFaces = 0;
    /// <summary>
    /// Holds Mesh objects, one per Draw call; Update reads them back with an "as Mesh" cast.
    /// </summary>
    [System.NonSerialized]
    public ArrayList meshArray = new ArrayList();
    private Mesh myMesh;

    /// <summary>
    /// Number of tile matrices added by DuplicateMatrix; zero means Update combines into this
    /// object only, with no tiling.
    /// </summary>
    private int duplicated = 0;
    /// <summary>
    /// Tile matrices in the order DuplicateMatrix received them; entry j positions the meshes of
    /// tile j in Update. Stays null until the first DuplicateMatrix call.
    /// </summary>
    private ArrayList duplicatedMatrix;
    /// <summary>
    /// Object-to-combine transform that Update builds before merging.
    /// </summary>
    private Matrix4x4 meshMatrix;
    /// <summary>
    /// Empties the queue and tiling and reopens painting, so the next Update combines whatever is
    /// drawn after this call; the MeshFilter's current mesh and any tiles made earlier are left as
    /// they are.
    /// </summary>
    public void Clear()
    {
        meshArray.Clear();
        duplicated = 0;
        duplicatedMatrix = null;
        painting = false;
        // Inverted sentinels: the first point passed to CalculateMeshBounds replaces both corners
        // on every axis, provided coordinates stay within ±9999.
        boundsMin = new Vector3(9999, 9999, 9999);
        boundsMax = new Vector3(-9999, -9999, -9999);
    }

    /// <summary>
    /// Runs the combine once per batch: it waits until at least one mesh is queued and painting is
    /// false, then sets painting so later frames skip the work.
    /// </summary>
    void Update()
    {

        if (meshArray.Count > 0 && !painting)
        {
            painting = true;
            Vector3 center = Vector3.Lerp(boundsMin, boundsMax, 0.5f);
            // Negating all three scale components mirrors the geometry through the object's origin
            // before it is merged.
            meshMatrix = Matrix4x4.TRS(transform.position, transform.rotation, -transform.localScale);

            //  Clockwise winding order for back face culling
            CombineInstance[] combine = new CombineInstance[meshArray.Count];
            // With no tile matrices, every queued mesh is merged into a fresh mesh on this object
            // using the same meshMatrix.
            if (duplicated == 0)
            {
                for (int j = 0; j < meshArray.Count; j++)
                {
                    Mesh m = meshArray[j] as Mesh;
                    combine[j].mesh = m;
                    combine[j].transform = meshMatrix;
                }
                transform.GetComponent<MeshFilter>().mesh = new Mesh();
                transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
            }
            else
            {   //  If the object is tiled, it creates the tiles to reduce draw calls.
                // Index 0 is this object itself, so a tiled drawing creates only duplicated - 1
                // copies; for example duplicated = 3 adds two copies and fills three MeshFilters.
                List<Transform> listOfT = new List<Transform>();
                listOfT.Add(this.transform);
                for (int j = 1; j < duplicated; j++)
                {
                    // Each copy is made under the same parent, so it gets the same components as
                    // this object, including its MeshFilter and MeshRenderer.
                    GameObject go = (GameObject)Instantiate(gameObject, transform.parent);
                    // Removes the copied DrawableElements from the copy so it never runs this
                    // Update itself and cannot tile again.
                    DestroyImmediate(go.GetComponent<DrawableElements>());
                    listOfT.Add(go.transform);
                }

                // Tile j merges every queued mesh again with matrix j, so each tile holds the full
                // drawing and the queued meshes are shared by all tiles.
                for (int j = 0; j < duplicated; j++)
                {
                    combine = new CombineInstance[meshArray.Count];
                    for (int i = 0; i < meshArray.Count; i++)
                    {
                        Mesh m = meshArray[i] as Mesh;
                        combine[i].mesh = m;
                        // The tile matrix is applied to the vertices first and meshMatrix after
                        // it, so tile offsets are in the drawing's own coordinates before
                        // mirroring and placement.
                        combine[i].transform = meshMatrix * (Matrix4x4)duplicatedMatrix[j];
                    }

                    //  Create new mesh
                    listOfT[j].GetComponent<MeshFilter>().mesh = new Mesh();
                    listOfT[j].GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
                    Debug.Log(listOfT[j].GetComponent<MeshFilter>().mesh.bounds);
                }
            }
        }

    }
    /// <summary>
    /// Draws a thick ribbon between two edge polylines. Wherever smoothen[i] is set, the interior
    /// point i on both edges is replaced by its midpoint with the next point before spline
    /// sampling. An empty first edge draws nothing; the second edge and smoothen must be at least
    /// as long as the first.
    /// </summary>
    public void DrawRibbonStrip(List<Vector3> _points1, List<Vector3> _points2, List<bool> smoothen, List<Color> colors, float thickness)
    {
        if (_points1.Count < 1)
        {
            return;
        }
        // Each input segment becomes five spline samples, and CreateRibbonStrip must receive the
        // same div so that its sample count matches the arrays.
        int div = 5;
        float[] points1 = Subdivide(_points1, div, smoothen);
        float[] points2 = Subdivide(_points2, div, smoothen);
        CreateRibbonStrip(points1, points2, colors, _points1.Count, thickness, div);
    }

    /// <summary>
    /// Same as the overload above, but samples both edges without the midpoint step.
    /// </summary>
    public void DrawRibbonStrip(List<Vector3> _points1, List<Vector3> _points2, List<Color> colors, float thickness)
    {
        if (_points1.Count < 1)
        {
            return;
        }
        int div = 5;
        float[] points1 = Subdivide(_points1, div);
        float[] points2 = Subdivide(_points2, div);
        CreateRibbonStrip(points1, points2, colors, _points1.Count, thickness, div);
    }

    /// <summary>
    /// Turns two sampled edges into a box-section strip: the ribbon lies between the edges and is
    /// extruded by thickness along the normal of the ribbon plane. Each sample gets 8 vertices, and
    /// consecutive samples are joined by 8 triangles that form four faces. num is the original
    /// point count and must match what Subdivide used.
    /// </summary>
    private void CreateRibbonStrip(float[] points1, float[] points2, List<Color> colors, int num, float thickness, int div)
    {
        float[] vertexArray, vertexNormalArray;
        int[] faceArray;

        // Number of spline samples per edge; for example num = 3 and div = 5 gives (3 - 1) * 5 + 1
        // = 11 samples.
        int num_ribbons = (num - 1) * div + 1;
        // Sized for 8 vertices per sample plus 4 more. The face array has the same length, of
        // which only (num_ribbons - 1) * 24 entries are written; the remaining zeros make
        // degenerate triangles on vertex 0.
        vertexArray = new float[((num_ribbons) * 4 * 2 + 4) * 3];
        vertexNormalArray = new float[((num_ribbons) * 4 * 2 + 4) * 3];
        faceArray = new int[((num_ribbons) * 4 * 2 + 4) * 3];

        nFaces = (num_ribbons - 1) * 4 * 2 * 3;
        Vector3 dir = new Vector3(), a = new Vector3(), b = new Vector3();
        int offset = 0;
        // Index offsets relative to the first vertex of the current sample (nside = i * 8);
        // negative values reach back into the previous sample. The pairs of triangles use vertex
        // slots 0/2 (ribbon face), 4/6 (extruded face), 3/7 (second edge side) and 1/5 (first edge
        // side).
        int[] offsetArray = { 0, 2, -6, 0, -6, -8, -4, -2, 6, -4, 6, 4,
            7, 3, -5, 7, -5, -1,
            -3, -7, 1, -3, 1, 5 };

        for (int i = 0; i < num_ribbons; i++)
        {
            int p = i * 3;
            // Per sample the slot order is: first edge, first edge, second edge, second edge, then
            // the same four shifted by b. Each position appears twice so that the two faces
            // meeting there can carry different normals.
            vertexArray[offset++] = points1[p];
            vertexArray[offset++] = points1[p + 1];
            vertexArray[offset++] = points1[p + 2];
            vertexArray[offset++] = points1[p];
            vertexArray[offset++] = points1[p + 1];
            vertexArray[offset++] = points1[p + 2];
            vertexArray[offset++] = points2[p];
            vertexArray[offset++] = points2[p + 1];
            vertexArray[offset++] = points2[p + 2];
            vertexArray[offset++] = points2[p];
            vertexArray[offset++] = points2[p + 1];
            vertexArray[offset++] = points2[p + 2];
            // b is the unit normal of the plane spanned by the width vector (second edge minus
            // first) and the direction to the next first-edge sample, scaled by thickness. The
            // last sample has no next sample, so it keeps the previous b; a single-sample strip
            // keeps b at zero.
            if (i < num_ribbons - 1)
            {
                dir.x = points1[p + 3] - points1[p];
                dir.y = points1[p + 4] - points1[p + 1];
                dir.z = points1[p + 5] - points1[p + 2];
                a.x = points2[p] - points1[p];
                a.y = points2[p + 1] - points1[p + 1];
                a.z = points2[p + 2] - points1[p + 2];
                float nx = a.y * dir.z - a.z * dir.y;
                float ny = a.z * dir.x - a.x * dir.z;
                float nz = a.x * dir.y - a.y * dir.x;
                float d = Mathf.Sqrt(nx * nx + ny * ny + nz * nz);
                b.x = nx / d * thickness;
                b.y = ny / d * thickness;
                b.z = nz / d * thickness;
            }
            vertexArray[offset++] = b.x + points1[p];
            vertexArray[offset++] = b.y + points1[p + 1];
            vertexArray[offset++] = b.z + points1[p + 2];
            vertexArray[offset++] = b.x + points1[p];
            vertexArray[offset++] = b.y + points1[p + 1];
            vertexArray[offset++] = b.z + points1[p + 2];
            vertexArray[offset++] = b.x + points2[p];
            vertexArray[offset++] = b.y + points2[p + 1];
            vertexArray[offset++] = b.z + points2[p + 2];
            vertexArray[offset++] = b.x + points2[p];
            vertexArray[offset++] = b.y + points2[p + 1];
            vertexArray[offset++] = b.z + points2[p + 2];
        }

        offset = 0;
        // Starts at sample 1 because each step joins sample i to sample i - 1 through the negative
        // offsets; for example i = 1 gives nside = 8, so offset -8 refers to vertex 0.
        for (int i = 1; i < num_ribbons; i++)
        {
            int nside = i * 4 * 2;
            for (int j = 0; j < (4 * 2 * 3); j++)
            {
                faceArray[offset] = nside + offsetArray[j];
                offset++;
            }
        }


        offset = 0;
        // Computes per-vertex normals that follow the same 8-slot layout as the vertex loop.
        for (int i = 0; i < num_ribbons; i++)
        {
            int p = 3 * i;
            float anX, anY, anZ;
            float tanX = 0, tanY = 0, tanZ = 0;
            // The tangent is the sum of the backward and forward differences along the first edge;
            // only one of the two exists at the ends.
            if (i > 0)
            {
                tanX = tanX + points1[p] - points1[p - 3];
                tanY = tanY + points1[p + 1] - points1[p - 2];
                tanZ = tanZ + points1[p + 2] - points1[p - 1];
            }
            if (i < num_ribbons - 1)
            {
                tanX = tanX + points1[p + 3] - points1[p];
                tanY = tanY + points1[p + 4] - points1[p + 1];
                tanZ = tanZ + points1[p + 5] - points1[p + 2];
            }
            anX = points2[p] - points1[p];
            anY = points2[p + 1] - points1[p + 1];
            anZ = points2[p + 2] - points1[p + 2];

            // Cross product of tangent and width vector, normalised, which gives the normal of the
            // ribbon plane; the width vector is then normalised to serve as the normal of the side
            // faces.
            float bX = tanY * anZ - tanZ * anY;
            float bY = tanZ * anX - tanX * anZ;
            float bZ = tanX * anY - tanY * anX;
            float d = Mathf.Sqrt(bX * bX + bY * bY + bZ * bZ);
            bX = bX / d;
            bY = bY / d;
            bZ = bZ / d;

            d = Mathf.Sqrt(anX * anX + anY * anY + anZ * anZ);
            anX = anX / d;
            anY = anY / d;
            anZ = anZ / d;

            // Slots 0/2 get +b, 4/6 get -b, 1/5 get +width and 3/7 get -width, so each face in
            // offsetArray receives one consistent normal.
            vertexNormalArray[offset++] = bX;
            vertexNormalArray[offset++] = bY;
            vertexNormalArray[offset++] = bZ;
            vertexNormalArray[offset++] = anX;
            vertexNormalArray[offset++] = anY;
            vertexNormalArray[offset++] = anZ;
            vertexNormalArray[offset++] = bX;
            vertexNormalArray[offset++] = bY;
            vertexNormalArray[offset++] = bZ;
            vertexNormalArray[offset++] = -anX;
            vertexNormalArray[offset++] = -anY;
            vertexNormalArray[offset++] = -anZ;
            vertexNormalArray[offset++] = -bX;
            vertexNormalArray[offset++] = -bY;
            vertexNormalArray[offset++] = -bZ;
            vertexNormalArray[offset++] = anX;
            vertexNormalArray[offset++] = anY;
            vertexNormalArray[offset++] = anZ;
            vertexNormalArray[offset++] = -bX;
            vertexNormalArray[offset++] = -bY;
            vertexNormalArray[offset++] = -bZ;
            vertexNormalArray[offset++] = -anX;
            vertexNormalArray[offset++] = -anY;
            vertexNormalArray[offset++] = -anZ;

        }

        ColorVectorToFloatArray(colors, div * 4 * 2);
        // duplicate = div * 8 gives one colour per input segment; for 3 points and div 5 this
        // means colors[0] covers vertices 0–39, colors[1] covers 40–79 and colors[2] covers 80–87,
        // with the 4 extra slots left at the default colour.
        DrawMesh(vertexArray, vertexNormalArray, colors, faceArray, div * 4 * 2);
    }

    /// <summary>
    /// Builds a hexagonal tube along a spline through the points, with the radius interpolated from
    /// radii. It needs at least two points, and radii must have an entry for every original point
    /// because the interpolation reads radii[index + 1] up to the last one.
    /// </summary>
    public void DrawSmoothTube(List<Vector3> _points, List<Color> colors, List<float> radii)
    {
        if (_points.Count < 2)
        {
            return;
        }
        float[] vertexBuffer, vertexNormalBuffer;
        int[] faceBuffer;

        // Each cross-section is a ring of 6 vertices, and each input segment is split into 3
        // spline steps.
        int npSides = 6;
        int div = 3;
        float[] points = Subdivide(_points, div);
        // Ring count equals Subdivide's sample count; for example 4 points give (4 - 1) * 3 + 1 =
        // 10 rings.
        int numP = (_points.Count - 1) * div + 1;

        // Empties the caller's list; the sampled copy in points is all that is used from here on.
        _points.Clear();

        float[] vertex = new float[numP * 3 * npSides];
        float[] vn = new float[numP * 3 * npSides];
        int[] indexBuffer = new int[(numP - 1) * npSides * 2 * 3];
        int offset = 0;
        int offsetIndex = 0;

        // prevdir carries the previous ring's first axis and prevDiam its second; they are reused
        // by the last ring and guide the sign check.
        Vector3 prevdir = new Vector3(1, 0, 0);
        Vector3 prevDiam = new Vector3(0, 1, 0);
        for (int i = 0; i < numP; i++)
        {
            int j = i * 3;
            float currentRadius;
            // Trace with div = 3: ring 0 gets radii[0]; ring 1 has index 0 with no remainder, so
            // it gets radii[0]; ring 2 gets radii[0] * 1/3 + radii[1] * 2/3; ring 3 gets 2/3 and
            // 1/3; ring 4 gets radii[1].
            if (i == 0)
            {
                currentRadius = radii[i];
            }
            else
            {
                int index = (i - 1) / div;
                if (index * div == i - 1)
                { //  Not a subdivision vertex
                    currentRadius = radii[index];
                }
                else
                {   //  It's a subdivision vertex
                    float fraction = (float)(i - 1 - index * div) / div;  //  From 1/div to (div-1)/div
                    currentRadius = radii[index] * fraction + radii[index + 1] * (1 - fraction);
                }
            }
            Vector3 dirTmp;
            Vector3 diamTmp;
            Vector3 nextDiamTmp;
            if (i < numP - 1)
            {
                // Segment direction from the next sample back to this one; only its line matters
                // for building the ring axes.
                dirTmp.x = points[j] - points[j + 3];
                dirTmp.y = points[j + 1] - points[j + 4];
                dirTmp.z = points[j + 2] - points[j + 5];

                // Cross product of the x axis with dir, which is perpendicular to the segment; it
                // is scaled to the current radius to form the ring's first axis.
                diamTmp.x = 0;
                diamTmp.y = -dirTmp.z; //  Cross product with pointing foreward vector
                diamTmp.z = dirTmp.y;
                diamTmp = diamTmp.normalized * currentRadius;
                // Second ring axis, perpendicular to both the segment and the first axis, also
                // with length currentRadius.
                nextDiamTmp = Vector3.Cross(dirTmp, diamTmp).normalized * currentRadius;

                //  The vertices need to be sorted the same as previous vertices so that when the communicate between currents, it will be consistent.
                if (Vector3.Dot(prevdir, diamTmp) < 0)
                {
                    diamTmp *= -1;
                    nextDiamTmp *= -1;
                }
                // The first ring's axis has x = 0, so its dot product with the initial (1,0,0) is
                // zero and is never flipped; after that each ring follows the previous ring's
                // orientation.
                prevdir = diamTmp;
                prevDiam = nextDiamTmp;

            }
            else
            {   //  Final coner
                // The last sample has no next point, so it reuses the previous ring's axes.
                diamTmp = prevdir;
                nextDiamTmp = prevDiam;
            }
            // Vertex k sits at angle k * 60° in the plane of the two axes. vn keeps the offset
            // from the centre, whose length is the radius, and vertex adds the centre point.
            for (int k = 0; k < npSides; k++)
            {
                float angle = (2 * Mathf.PI / npSides * k);
                float cos = Mathf.Cos(angle);
                float sin = Mathf.Sin(angle);
                vn[offset] = cos * diamTmp.x + sin * nextDiamTmp.x;
                vertex[offset] = points[j] + vn[offset];
                offset++;
                vn[offset] = cos * diamTmp.y + sin * nextDiamTmp.y;
                vertex[offset] = points[j + 1] + vn[offset];
                offset++;
                vn[offset] = cos * diamTmp.z + sin * nextDiamTmp.z;
                vertex[offset] = points[j + 2] + vn[offset];
                offset++;
            }
            j += 3;
        }

        //  Setting index array to draw the cylindrical tube
        offset = 0;
        // Joins ring i (first vertex index offset = i * 6) to ring i + 1 with 12 triangles.
        for (int i = 0, iMax = numP - 1; i < iMax; i++)
        {
            int nextVertexOffset = 0;
            int indexjFrom = offset * 3;
            int indexjTo = indexjFrom + npSides * 3;
            // Distances from vertex 0 of ring i to vertices 0 and 1 of ring i + 1; for example 0.5
            // against 0.3 sets nextVertexOffset to 1, pairing each vertex k with vertex k + 1 of
            // the next ring.
            float jToyFrom = Vector3.Magnitude(new Vector3(vertex[indexjFrom] - vertex[indexjTo], vertex[indexjFrom + 1] - vertex[indexjTo + 1], vertex[indexjFrom + 2] - vertex[indexjTo + 2]));    //  default jToyFrom
            float jToyTo = Vector3.Magnitude(new Vector3(vertex[indexjFrom] - vertex[indexjTo + 3], 
                vertex[indexjFrom + 1] - vertex[indexjTo + 4], vertex[indexjFrom + 2] - vertex[indexjTo + 5])); //     jToyTo
            if (jToyFrom > jToyTo)  //  Cloud uses back face culling. If the neighbouring vertices are too close, this effect makes edges not rendered sometimes.
            {//  So, try to choose the side that is apart from the two points, at least for the vertex y to be only one index away from the vertex x 
                nextVertexOffset = 1;
            }
            // Two triangles per side: (k, next k+s, k+1) and (k+1, next k+s, next k+s+1), with
            // wrap-around through % npSides so side 5 closes onto vertex 0.
            for (int k = 0; k < npSides; k++)
            {
                indexBuffer[offsetIndex++] = offset + k;
                indexBuffer[offsetIndex++] = offset + (k + nextVertexOffset) % npSides + npSides;
                indexBuffer[offsetIndex++] = offset + (k + 1) % npSides;
                
                indexBuffer[offsetIndex++] = offset + (k + 1) % npSides;
                indexBuffer[offsetIndex++] = offset + (k + nextVertexOffset) % npSides + npSides;
                indexBuffer[offsetIndex++] = offset + (k + nextVertexOffset + 1) % npSides + npSides;
            }
            offset += npSides;
        }

        vertexBuffer = vertex;

        ColorVectorToFloatArray(colors, div * npSides);
        nFaces = (numP - 1) * npSides * 2 * 3;
        faceBuffer = indexBuffer;
        vertexNormalBuffer = vn;
        // duplicate = 3 * 6 = 18 vertices, so each colour covers three rings and the last original
        // point's colour covers only the final ring.
        DrawMesh(vertexBuffer, vertexNormalBuffer, colors, faceBuffer, div * npSides);
    }

    /// <summary>
    /// Draws an 8-sided open cylinder from (x1,y1,z1) to (x2,y2,z2) in one colour. It builds a unit
    /// cylinder along z from 0 to 1 and then places it with a single transform.
    /// </summary>
    public void DrawVBOCylinder(float x1, float y1, float z1, float x2, float y2, float z2, float radius, Color color)
    {
        Vector3 position = new Vector3(x1, y1, z1);
        float length = Mathf.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2) + (z1 - z2) * (z1 - z2));
        // Segments shorter than 0.001 units add no mesh and leave the bounds unchanged.
        if (length < 0.001)
        {
            return; //  line length too short
        }
        float ax = 0, ay = 1, az = 1, angle = 0;
        if (Mathf.Abs(x1 - x2) > 0.0001 || Mathf.Abs(y1 - y2) > 0.001)
        {
            angle = 57.295776f * Mathf.Acos((z2 - z1) / length);
            ax = (y1 - y2);
            ay = (x2 - x1);
            az = 0;
        }
        else
        {
            angle = 57.295776f * Mathf.Acos((z2 - z1) / length);
            ax = 1;
            ay = 0;
            az = 0;
        }
        Vector3 rot = new Vector3(angle * ax, angle * ay, angle * az);
        // x and y scale the unit circle to the radius, and z stretches the unit height to the
        // segment length.
        Vector3 scale = new Vector3(radius, radius, length);

        float[] vertexbuffer, vertexNormalbuffer;
        int[] facebuffer;

        // Vertices come in (bottom, top) pairs, one pair per side plus a final pair that repeats
        // the first at 360°, giving (8 + 1) * 2 = 18 vertices.
        int nsides = 8;     //  The number of sides of the cylinder emulation

        int tmp1 = (nsides + 1) * 2;
        vertexbuffer = new float[(tmp1) * 3];
        vertexNormalbuffer = new float[(tmp1) * 3];

        //  Create vertices
        float pcos = Mathf.Cos(2 * Mathf.PI / nsides);
        float psin = Mathf.Sin(2 * Mathf.PI / nsides);
        // The first pair is (1,0,0) and (1,0,1), the start of the unit circle at height 0 and 1.
        vertexbuffer[0] = 1;
        vertexbuffer[1] = 0;
        vertexbuffer[2] = 0;  // Base triangle vertices
        vertexbuffer[3] = 1;
        vertexbuffer[4] = 0;
        vertexbuffer[5] = 1;
        vertexNormalbuffer[0] = 1;
        vertexNormalbuffer[1] = 0;
        vertexNormalbuffer[2] = 0;  // Base triangle vertices
        vertexNormalbuffer[3] = 1;
        vertexNormalbuffer[4] = 0;
        vertexNormalbuffer[5] = 1;


        int offset = 6;     // Now each side goes 6 by 6
        // Each pair rotates the previous pair's x,y by 45° using the pcos/psin rotation; the
        // bottom vertex gets z = 0 and the top z = 1, and the normals take the same x,y with z =
        // 0.
        for (int i = 1; i <= nsides; i++)
        {
            float tmpx = vertexbuffer[offset - 3];
            float tmpy = vertexbuffer[offset - 2];
            float x = tmpx * pcos - tmpy * psin;
            float y = tmpx * psin + tmpy * pcos;
            vertexbuffer[offset] = vertexbuffer[offset + 3] = vertexNormalbuffer[offset] = vertexNormalbuffer[offset + 3] = x;
            vertexbuffer[offset + 1] = vertexbuffer[offset + 4] = vertexNormalbuffer[offset + 1] = vertexNormalbuffer[offset + 4] = y;
            vertexbuffer[offset + 2] = vertexNormalbuffer[offset + 2] = vertexNormalbuffer[offset + 5] = 0;
            vertexbuffer[offset + 5] = 1;

            offset += 6;
        }

        // Two triangles per side, 16 in all.
        nFaces = nsides * 2;
        // Generate faces
        facebuffer = new int[nFaces * 3];
        offset = 0;
        // For pair base o = 2i, triangles (o, o+1, o+2) and (o+2, o+1, o+3) span the quad between
        // pair i and pair i + 1.
        for (int i = 0; i < nsides; i++)
        {
            facebuffer[6 * i] = offset;
            facebuffer[6 * i + 1] = offset + 1;
            facebuffer[6 * i + 2] = offset + 2;
            facebuffer[6 * i + 3] = offset + 2;
            facebuffer[6 * i + 4] = offset + 1;
            facebuffer[6 * i + 5] = offset + 3;
            offset += 2;
        }

        //  CreateMesh
        Vector3[] meshVertex, meshVertexNormals;
        Color[] meshColors;

        meshVertex = new Vector3[vertexbuffer.Length / 3];
        for (int i = 0; i < vertexbuffer.Length / 3; i++)
        {
            meshVertex[i].x = vertexbuffer[i * 3];
            meshVertex[i].y = vertexbuffer[i * 3 + 1];
            meshVertex[i].z = vertexbuffer[i * 3 + 2];
        }
        meshVertexNormals = new Vector3[vertexNormalbuffer.Length / 3];
        for (int i = 0; i < vertexNormalbuffer.Length / 3; i++)
        {
            meshVertexNormals[i].x = vertexNormalbuffer[i * 3];
            meshVertexNormals[i].y = vertexNormalbuffer[i * 3 + 1];
            meshVertexNormals[i].z = vertexNormalbuffer[i * 3 + 2];
        }
        // Every vertex gets the same colour.
        meshColors = new Color[meshVertex.Length];
        for (int i = 0; i < meshVertex.Length; i++)
        {
            meshColors[i] = color;
        }


        // FromToRotation turns +z onto the segment direction, so local z = 0 lands on the start
        // point and z = 1 (scaled by length) on the end point.
        for (int i = 0; i < meshVertex.Length; i++)
        {
            Matrix4x4 m = Matrix4x4.TRS(position, Quaternion.FromToRotation(Vector3.forward,
                new Vector3(x2, y2, z2) - position),
                scale);
            meshVertex[i] = m.MultiplyPoint3x4(meshVertex[i]);
        }

        DrawFinalMesh(meshVertex, meshVertexNormals, meshColors, facebuffer);
    }

    /// <summary>
    /// Draws a UV-style sphere of the given radius and colour centred at (x1,y1,z1) by building a
    /// unit sphere, then scaling and translating it.
    /// </summary>
    public void DrawVBOSphere(
        float x1, float y1, float z1,
        float radius,
        Color color)
    {
        float[] vertexbuffer, vertexNormalBuffer;
        int[] facebuffer;

        int nslices = 16;   //  Number of vertical sections created, equally spaced along the z dimension.
        int nsides = 24;    //  Number of points created on each xy-plane, equally spaced along a circle

        // 17 rows of 25 vertices each, 425 in all; the extra row and column close the poles and
        // the seam.
        vertexbuffer = new float[(nslices + 1) * (nsides + 1) * 3];

        int offset = 0;     //  Index of the vertexBuffer
        for (int ix = 0; ix <= nslices; ix++)
        {
            // For example ix = 4 gives z = 1 - 8/16 = 0.5 and a ring radius of sqrt(0.75) ≈ 0.866;
            // ix = 0 and ix = 16 collapse to the poles.
            float z = 1 - 2 * ix / (float)nslices;  //  It interpolates from +1(top) to -1(bottom)
            float r = Mathf.Sqrt(1 - z * z);
            // iy runs through nsides inclusive, so the last vertex of each row repeats the first
            // at angle 2π and closes the seam.
            for (int iy = 0; iy <= nsides; iy++)
            {
                float x = r * Mathf.Cos(iy * 2 * Mathf.PI / nsides);
                float y = r * Mathf.Sin(iy * 2 * Mathf.PI / nsides);
                vertexbuffer[offset + 0] = x;
                vertexbuffer[offset + 1] = y;
                vertexbuffer[offset + 2] = z;
                offset += 3;
            }
        }
        // Two triangles per grid cell: 16 × 24 × 2 = 768.
        nFaces = nslices * nsides * 2;
        facebuffer = new int[nFaces * 3];
        offset = 0;
        for (int ix = 0; ix < nslices; ix++)
        {
            for (int iy = 0; iy < nsides; iy++)
            {
                // Row stride is nsides + 1 = 25 because of the seam vertex; each cell (ix, iy) is
                // split along its diagonal into two triangles.
                facebuffer[offset + 0] = (nsides + 1) * ix + iy;
                facebuffer[offset + 1] = (nsides + 1) * ix + iy + 1;
                facebuffer[offset + 2] = (nsides + 1) * (ix + 1) + iy + 1;
                facebuffer[offset + 3] = (nsides + 1) * ix + iy;
                facebuffer[offset + 4] = (nsides + 1) * (ix + 1) + iy + 1;
                facebuffer[offset + 5] = (nsides + 1) * (ix + 1) + iy;
                offset += 6;
            }
        }

        // On a unit sphere each position is its own outward unit normal, so the same array serves
        // as both.
        vertexNormalBuffer = vertexbuffer;

        //  CreateMesh
        Vector3[] meshVertex, meshVertexNormals;
        Color[] meshColors;

        meshVertex = new Vector3[vertexbuffer.Length / 3];
        for (int i = 0; i < vertexbuffer.Length / 3; i++)
        {
            meshVertex[i].x = vertexbuffer[i * 3];
            meshVertex[i].y = vertexbuffer[i * 3 + 1];
            meshVertex[i].z = vertexbuffer[i * 3 + 2];
        }
        meshVertexNormals = new Vector3[vertexNormalBuffer.Length / 3];
        for (int i = 0; i < vertexNormalBuffer.Length / 3; i++)
        {
            meshVertexNormals[i].x = vertexNormalBuffer[i * 3];
            meshVertexNormals[i].y = vertexNormalBuffer[i * 3 + 1];
            meshVertexNormals[i].z = vertexNormalBuffer[i * 3 + 2];
        }
        meshColors = new Color[meshVertex.Length];
        for (int i = 0; i < meshVertex.Length; i++)
        {
            meshColors[i] = color;
        }

        for (int i = 0; i < meshVertex.Length; i++)
        {
            // Scales the unit sphere uniformly by radius and moves it to the centre; the rotation
            // is the identity.
            Matrix4x4 m = Matrix4x4.TRS(new Vector3(x1, y1, z1), Quaternion.Euler(Vector3.zero), new Vector3(radius, radius, radius));
            meshVertex[i] = m.MultiplyPoint3x4(meshVertex[i]);
        }

        DrawFinalMesh(meshVertex,meshVertexNormals, meshColors, facebuffer);

    }

    /// <summary>
    /// Adds a line mesh with one vertex per point and one colour per point, with no subdivision or
    /// widening.
    /// </summary>
    public void DrawLine(List<Vector3> points, List<Color> colors)
    {
        Vector3[] meshVertex;
        int div;
        Color[] meshColors;
        int[] faceBuffer;

        meshVertex = new Vector3[points.Count];
        for (int i = 0; i < points.Count; i++)
        {
            meshVertex[i] = points[i];
        }

        div = 1;
        // div = 1 maps colors[i] to vertex i; extra colours are dropped and vertices without a
        // colour keep the default Color.
        meshColors = new Color[points.Count];
        {
            int c = 0;
            for (int icol = 0; icol < colors.Count; icol++)
            {
                for (int i = 0; i < div; i++, c++)
                {
                    if (c < meshVertex.Length)
                    {
                        meshColors[c] = colors[icol];
                    }
                }
            }
        }
        // MeshTopology.Lines joins indices in pairs, so points 0–1, 2–3 and so on each form a
        // separate segment rather than a connected path.
        faceBuffer = new int[points.Count];
        for (int i = 0; i < faceBuffer.Length; i++)
        {
            faceBuffer[i] = i;
        }

        // Stored in the myMesh field as well as queued in meshArray.
        myMesh = new Mesh();
        myMesh.vertices = meshVertex;
        myMesh.colors = meshColors;
        myMesh.SetIndices(faceBuffer, MeshTopology.Lines, 0);
        myMesh.RecalculateBounds();
        meshArray.Add(myMesh);

        CalculateMeshBounds(meshVertex);
    }

    /// <summary>
    /// Adds a smooth line-strip curve: interior points flagged in smoothen are replaced by their
    /// midpoint with the next point, and then div spline samples are taken per segment.
    /// </summary>
    public void DrawSmoothCurve(List<Vector3> points, List<bool> smoothen,
        List<Color> colors, float curveWidth, int div)
    {
        
        // At least two points are needed to form a segment.
        if (points.Count <= 1)
        {
            return;
        }

        float[] vertexbuffer = Subdivide(points, div, smoothen);
        if (colors.Count > 0)
        {
            ColorVectorToFloatArray(colors, div);
        }

        // This local mesh is what gets queued; the myMesh field is not changed.
        Mesh myMesh = new Mesh();
        Vector3[] meshVertex = new Vector3[vertexbuffer.Length / 3];
        int[] faceBuffer = new int[vertexbuffer.Length / 3];

        for (int i = 0; i < vertexbuffer.Length / 3; i++)
        {
            meshVertex[i].x = vertexbuffer[i * 3];
            meshVertex[i].y = vertexbuffer[i * 3 + 1];
            meshVertex[i].z = vertexbuffer[i * 3 + 2];
        }

        // Each colour covers div consecutive samples; for example 3 points and div 4 give 9
        // samples, with colors[0] on 0–3, colors[1] on 4–7 and colors[2] on 8.
        int duplicate = div;
        Color[] meshColors = new Color[vertexbuffer.Length / 3];
        {
            int c = 0;
            for (int icol = 0; icol < colors.Count; icol++)
            {
                for (int i = 0; i < duplicate; i++, c++)
                {
                    if (c < meshVertex.Length)
                    {
                        meshColors[c] = colors[icol];
                    }
                }
            }
        }
        // With LineStrip, the sequential indices connect every sample to the next, giving one
        // continuous curve.
        for (int i = 0; i < faceBuffer.Length; i++)
        {
            faceBuffer[i] = i;
        }

        myMesh.vertices = meshVertex;
        myMesh.colors = meshColors;
        myMesh.SetIndices(faceBuffer, MeshTopology.LineStrip, 0);
        myMesh.RecalculateBounds();
        meshArray.Add(myMesh);

        CalculateMeshBounds(meshVertex);
    }

    /// <summary>
    /// Same as the overload above without the midpoint smoothing step; the curve passes through
    /// every input point.
    /// </summary>
    public void DrawSmoothCurve(List<Vector3> points, 
        List<Color> colors, float curveWidth, int div)
    {
        //  Prevents this always causes error in play mode
        if (points.Count <= 1)
        {
            return;
        }

        float[] vertexbuffer = Subdivide(points, div);
        if (colors.Count > 0)
        {
            ColorVectorToFloatArray(colors, div);
        }

        Mesh myMesh = new Mesh();
        Vector3[] meshVertex = new Vector3[vertexbuffer.Length / 3];
        int[] faceBuffer = new int[vertexbuffer.Length / 3];

        for (int i = 0; i < vertexbuffer.Length / 3; i++)
        {
            meshVertex[i].x = vertexbuffer[i * 3];
            meshVertex[i].y = vertexbuffer[i * 3 + 1];
            meshVertex[i].z = vertexbuffer[i * 3 + 2];
        }

        int duplicate = div;
        Color[] meshColors = new Color[vertexbuffer.Length / 3];
        {
            int c = 0;
            for (int icol = 0; icol < colors.Count; icol++)
            {
                for (int i = 0; i < duplicate; i++, c++)
                {
                    if (c < meshVertex.Length)
                    {
                        meshColors[c] = colors[icol];
                    }
                }
            }
        }
        for (int i = 0; i < faceBuffer.Length; i++)
        {
            faceBuffer[i] = i;
        }

        myMesh.vertices = meshVertex;
        myMesh.SetIndices(faceBuffer, MeshTopology.LineStrip, 0);
        myMesh.colors = meshColors;
        myMesh.RecalculateBounds();
        meshArray.Add(myMesh);

        CalculateMeshBounds(meshVertex);
    }

    //  For sub-classes
    public void DrawMesh(
        float[] vertexBuffer,
        float[] vertexNormalBuffer,
        List<Color> colors,             //  Vertex colors
        int[] faceBuffer,
        int duplicate)
    {
        // Converts flat xyz arrays into Vector3 arrays and expands the colour list so that each
        // colour covers duplicate consecutive vertices, then hands off to DrawFinalMesh. Both
        // buffers must be multiples of 3 long, and the face indices must refer to vertices that
        // exist.
        Vector3[] meshVertex;
        Vector3[] meshVertexNormals;
        Color[] meshColors;

        meshVertex = new Vector3[vertexBuffer.Length / 3];
        for (int i = 0; i < vertexBuffer.Length / 3; i++)
        {
            meshVertex[i].x = vertexBuffer[i * 3];
            meshVertex[i].y = vertexBuffer[i * 3 + 1];
            meshVertex[i].z = vertexBuffer[i * 3 + 2];
        }

        //  Turn normal array to normal data structure
        meshVertexNormals = new Vector3[vertexNormalBuffer.Length / 3];
        for (int i = 0; i < vertexNormalBuffer.Length / 3; i++)
        {
            meshVertexNormals[i].x = vertexNormalBuffer[i * 3];
            meshVertexNormals[i].y = vertexNormalBuffer[i * 3 + 1];
            meshVertexNormals[i].z = vertexNormalBuffer[i * 3 + 2];
        }
        meshColors = new Color[vertexBuffer.Length / 3];
        {
            int c = 0;
            // The c < meshVertex.Length guard drops colours past the last vertex; vertices beyond
            // colors.Count * duplicate keep the default Color.
            for (int icol = 0; icol < colors.Count; icol++)
            {
                for (int i = 0; i < duplicate; i++, c++)
                {
                    if (c < meshVertex.Length)
                    {
                        meshColors[c] = colors[icol];
                    }
                }
            }
        }
        DrawFinalMesh(meshVertex, meshVertexNormals, meshColors, faceBuffer);
    }

    /// <summary>
    /// Creates the triangle mesh, queues it for Update and widens the bounds. The normal and colour
    /// arrays must be as long as the vertex array.
    /// </summary>
    public void DrawFinalMesh(
        Vector3[] meshVertex, 
        Vector3[] meshVertexNormals,
        Color[] meshColors,
        int[] faceBuffer)
    {
        myMesh = new Mesh();
        // Vertices are assigned before triangles because Unity checks the triangle indices against
        // the current vertex count; by default a mesh uses 16-bit indices, so at most 65535
        // vertices per call.
        myMesh.vertices = meshVertex;
        myMesh.triangles = faceBuffer;
        myMesh.normals = meshVertexNormals;
        myMesh.colors = meshColors;
        myMesh.RecalculateBounds();
        myMesh.RecalculateNormals();
        meshArray.Add(myMesh);

        CalculateMeshBounds(meshVertex);
    }

    //  For ribbons and smooth curves with smoothing flags
    private float[] Subdivide(List<Vector3> _points, int div, List<bool> smoothen)
    {
        // Keeps the first and last points and replaces each interior point i with the midpoint of
        // i and i + 1 wherever smoothen[i] is set; for example A, B, C with smoothen[1] gives A,
        // (B+C)/2, C. smoothen needs at least Count - 1 entries.
        List<Vector3> points = new List<Vector3>();
        points.Add(_points[0]);
        for (int i = 1; i < _points.Count-1; i++)
        {
            if (!smoothen[i])
            {
                points.Add(_points[i]);
            }
            else
            {
                points.Add(new Vector3((_points[i].x + _points[i + 1].x) / 2, 
                    (_points[i].y + _points[i + 1].y) / 2, (_points[i].z + _points[i + 1].z) / 2));
            }
        }
        points.Add(_points[_points.Count-1]);
        return Subdivide(points, div);
    }

    //  Cubic subdivision of the points into div steps per segment
    private float[] Subdivide(List<Vector3> points, int div)
    {
        // Catmull-Rom sampling: the segment from p2 to p3 uses tangents (p3 - p1)/2 and (p4 -
        // p2)/2, and at the ends the first or last point is repeated. Each segment yields div
        // samples at t = j/div, without t = 1, and the final point is appended, giving (n - 1) *
        // div + 1 samples; for example 4 points and div 5 give 16 samples, 48 floats.
        float[] vertexBuffer, vertexNormalBuffer;
        float[] buffer = new float[((points.Count - 1) * div + 1) * 3];

        int offset = 0;
        for (int i = -1; i <= points.Count - 3; i++)
        {
            Vector3 pVector1 = points[(i == -1) ? 0 : i],
               pVector2 = points[i + 1],
               pVector3 = points[i + 2],
               pVector4 = points[(i == points.Count - 3) ? points.Count - 1 : i + 3];
            float ax = (pVector3.x - pVector1.x) / 2,
                ay = (pVector3.y - pVector1.y) / 2,
                az = (pVector3.z - pVector1.z) / 2,
                bx = (pVector4.x - pVector2.x) / 2,
                by = (pVector4.y - pVector2.y) / 2,
                bz = (pVector4.z - pVector2.z) / 2;
            // At t = 0 the cubic returns p2, and at t = 1 it would return p3, which is exactly the
            // next segment's first sample, so segments join without gaps or duplicates.
            for (int j = 0; j < div; j++)
            {
                float t = 1.0f / div * j;
                float tx = pVector2.x + t * ax + t * t * (-3 * pVector2.x + 3 * pVector3.x - 2 * ax - bx) +
                       t * t * t * (2 * pVector2.x - 2 * pVector3.x + ax + bx);
                float ty = pVector2.y + t * ay + t * t * (-3 * pVector2.y + 3 * pVector3.y - 2 * ay - by) +
                       t * t * t * (2 * pVector2.y - 2 * pVector3.y + ay + by);
                float tz = pVector2.z + t * az + t * t * (-3 * pVector2.z + 3 * pVector3.z - 2 * az - bz) +
                       t * t * t * (2 * pVector2.z - 2 * pVector3.z + az + bz);
                buffer[offset + 0] = tx;
                buffer[offset + 1] = ty;
                buffer[offset + 2] = tz;
                offset += 3;
            }
        }
        Vector3 pLast = points[points.Count - 1];
        buffer[offset + 0] = pLast.x;
        buffer[offset + 1] = pLast.y;
        buffer[offset + 2] = pLast.z;
        vertexBuffer = buffer;

        return vertexBuffer;
    }

    /// <summary>
    /// Expands each colour into duplicate consecutive RGBA quadruples, giving ncolors * duplicate *
    /// 4 floats.
    /// </summary>
    private float[] ColorVectorToFloatArray(List<Color> colors, int duplicate)
    {
        float[] colorArray;
        int ncolors;

        ncolors = colors.Count;
        colorArray = new float[ncolors * duplicate * 4];
        int c = 0;
        for (int i = 0, iMax = ncolors; i < iMax; i++)
        {
            Color myColor = colors[i];
            for (int j = 0; j < duplicate; j++)
            {
                colorArray[c] = myColor.r;
                colorArray[c + 1] = myColor.g;
                colorArray[c + 2] = myColor.b;
                colorArray[c + 3] = myColor.a;
                c += 4;
            }
        }
        return colorArray;
    }
    
    /// <summary>
    /// Registers one tile: Update places a copy of the whole drawing with matrix m. Call it after
    /// drawing, because it widens the bounds using the two current corners transformed by m. One
    /// call gives duplicated = 1, which tiles this object alone with that matrix.
    /// </summary>
    public void DuplicateMatrix(Matrix4x4 m)
    {
        if (duplicatedMatrix == null)
        {
            duplicatedMatrix = new ArrayList();
        }
        duplicatedMatrix.Add(m);
        duplicated++;

        Vector3[] vertex = new Vector3[2];
        vertex[0] = m.MultiplyPoint3x4(boundsMin);
        vertex[1] = m.MultiplyPoint3x4(boundsMax);
        CalculateMeshBounds(vertex);  //  Update boundaries
    }

    //  After painting, add the new bounds of each mesh to updata the boundaries
    private void CalculateMeshBounds(Vector3[] vertex)
    {
        // Find min and max 
        foreach (Vector3 p in vertex)
        {
            // Only grows the box axis by axis and never shrinks it; Clear is the only reset.
            if (p.x < boundsMin.x)
            {
                boundsMin.x = p.x;
            }
            if (p.y < boundsMin.y)
            {
                boundsMin.y = p.y;
            }
            if (p.z < boundsMin.z)
            {
                boundsMin.z = p.z;
            }
            if (p.x > boundsMax.x)
            {
                boundsMax.x = p.x;
            }
            if (p.y > boundsMax.y)
            {
                boundsMax.y = p.y;
            }
            if (p.z > boundsMax.z)
            {
                boundsMax.z = p.z;
            }
        }
    }
}
