/*
 * OnPopulateMesh hands the VertexHelper to mGenerateMeshFunction, which a subclass such as
 * UICircle sets in Awake, and clears the mesh when none is set. The static helpers append to
 * whatever the helper already holds, so one generator can draw many lines and points into one
 * mesh.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A graphic whose mesh is made by mGenerateMeshFunction, with helpers that add lines and points.
/// </summary>
public class UIGraphic : MaskableGraphic
{
    public delegate void GenerateMeshFunction(VertexHelper vertexHelper);

    public GenerateMeshFunction mGenerateMeshFunction;

    protected override void OnPopulateMesh(VertexHelper vertexHelper)
    {
        if (mGenerateMeshFunction != null)
        {
            mGenerateMeshFunction(vertexHelper);
        }
        else
        {
            vertexHelper.Clear();
        }
    }

    // 添加线段：宽度为 width 的四边形。
    public static void AddLine(VertexHelper vertexHelper, Vector2 p0, Vector2 p1, Color color, float width)
    {
        float length = Vector2.Distance(p0, p1);
        // A zero-length segment would divide by zero when the normal is scaled below.
        if (length <= 0.0f)
        {
            return;
        }
        Vector2 direction = p1 - p0;
        // This is the perpendicular at half the width: p0 (0,0), p1 (10,0) and width 2 give a
        // normal of (0,1), so the quad runs from y -1 to y 1.
        Vector2 normal = new Vector2(-direction.y, direction.x) * (width * 0.5f / length);
        int index = vertexHelper.currentVertCount;
        vertexHelper.AddVert(p0 - normal, color, Vector2.zero);
        vertexHelper.AddVert(p0 + normal, color, Vector2.zero);
        vertexHelper.AddVert(p1 + normal, color, Vector2.zero);
        vertexHelper.AddVert(p1 - normal, color, Vector2.zero);
        vertexHelper.AddTriangle(index, index + 1, index + 2);
        vertexHelper.AddTriangle(index + 2, index + 3, index);
    }

    // 添加点：半径为 radius 的实心圆。
    public static void AddPoint(VertexHelper vertexHelper, Vector2 center, Color color, float radius)
    {
        int pointCount = 12;
        float angleStep = 2.0f * Mathf.PI / pointCount;
        int index = vertexHelper.currentVertCount;
        vertexHelper.AddVert(center, color, Vector2.zero);
        for (int i = 0; i < pointCount; i++)
        {
            vertexHelper.AddVert(center + new Vector2(Mathf.Cos(angleStep * i), Mathf.Sin(angleStep * i)) * radius, color, Vector2.zero);
            // The modulo closes the fan, so the last triangle joins the last rim vertex back to
            // the first, giving 13 vertices and 12 triangles.
            vertexHelper.AddTriangle(index, index + 1 + i, index + 1 + (i + 1) % pointCount);
        }
    }
}
