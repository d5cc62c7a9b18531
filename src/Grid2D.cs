/*
 * Builds the vertex, UV and triangle arrays of a flat rectangular grid mesh in the x-y plane, cut
 * into gridCountX by gridCountY cells. Vertices are stored column by column through VertexIndex,
 * and UVs run from 0 to 1 across the grid. mVerticesOriginal keeps a separate copy of the starting
 * positions, while mVertices stays public for changes.
 */
using UnityEngine;

public class Grid2D
{
  public int mGridCountX;
  public int mGridCountY;
  public float mGridLengthX;
  public float mGridLengthY;
  public Vector3[] mVertices;
  public Vector3[] mVerticesOriginal;

  public Grid2D(int gridCountX, int gridCountY, int gridLengthX, int gridLengthY)
  {
    mGridCountX = gridCountX;
    mGridCountY = gridCountY;
    mGridLengthX = gridLengthX;
    mGridLengthY = gridLengthY; 

    mVertexCountX = mGridCountX + 1;
    mVertexCountY = mGridCountY + 1;
    mVertexCount = mVertexCountX * mVertexCountY;
    // For example, 2 by 2 cells over lengths 10 by 10 give 3 by 3 = 9 vertices, a 5-unit step, a
    // UV step of 0.5 and 24 triangle indices.
    mStepLengthX = mGridLengthX / (float)mGridCountX;
    mStepLengthY = mGridLengthY / (float)mGridCountY;
    mStepU = 1.0f / (float)mGridCountX;
    mStepV = 1.0f / (float)mGridCountY;

    mGridCount = mGridCountX * mGridCountY;
    mVertices = new Vector3[mVertexCount];
    mUvs = new Vector2[mVertexCount];
    mTriangles = new int[mGridCount * 2 * 3];

    for(int y=0; y<mVertexCountY; y++)
    {
      for(int x=0; x<mVertexCountX; x++)
      {
        int index = VertexIndex(x, y);
        float posX = (float)x * mStepLengthX;
        float posY = (float)y * mStepLengthY;
        float posZ = 0.0f;
        float posU = (float)x * mStepU;
        float posV = (float)y * mStepV;

        mVertices[index] = new Vector3(posX, posY, posZ);
        mUvs[index] = new Vector2(posU, posV);
      }
    }

    for(int y=0; y<mGridCountY; y++)
    {
      for(int x=0; x<mGridCountX; x++)
      {
        int gridIndex = y * mGridCountX + x;
        int vertex0 = VertexIndex(x, y);
        int vertex1 = VertexIndex(x + 1, y);
        int vertex2 = VertexIndex(x, y + 1);
        int vertex3 = VertexIndex(x + 1, y + 1);
        // Each cell becomes two triangles, (x,y)-(x,y+1)-(x+1,y+1) and (x,y)-(x+1,y+1)-(x+1,y),
        // both clockwise with y pointing up.
        mTriangles[gridIndex * 6 + 0] = vertex0;
        mTriangles[gridIndex * 6 + 1] = vertex2;
        mTriangles[gridIndex * 6 + 2] = vertex3;
        mTriangles[gridIndex * 6 + 3] = vertex0;
        mTriangles[gridIndex * 6 + 4] = vertex3;
        mTriangles[gridIndex * 6 + 5] = vertex1;
      }
    }

    mVerticesOriginal = mVertices.Clone() as Vector3[];
  }

  public int mGridCount { get; private set; }
  public int mVertexCount { get; private set; }
  public int mVertexCountX { get; private set; }
  public int mVertexCountY { get; private set; }
  public float mStepLengthX { get; private set; }
  public float mStepLengthY { get; private set; }
  public float mStepU { get; private set; }
  public float mStepV { get; private set; }
  public Vector2[] mUvs { get; private set; }
  public int[] mTriangles { get; private set; }
 
  public int VertexIndex(int x, int y)
  {
    // Column-major: with 3 vertices per column, (1, 2) maps to 2 + 1 * 3 = 5.
    return y + x * mVertexCountY;
  }
};
