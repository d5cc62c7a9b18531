using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The brush ring over the view: radius mRadius in image pixels, drawn at mRadius * mGraphicScale
/// view units around a centre in view coordinates.
/// </summary>
public class UICircle : UIGraphic
{
    public float mRadius;
    public float mGraphicScale;

    private Vector2 mCircleCenter;
    private float mDrawnRadius;

    private void Awake()
    {
        mGenerateMeshFunction = GenerateMesh;
    }

    // The scenes set the radius and the scale as fields, so a change is picked up here.
    private void Update()
    {
        if (mDrawnRadius != mRadius * mGraphicScale)
        {
            SetVerticesDirty();
        }
    }

    public void ShowCircle(Vector2 position)
    {
        mCircleCenter = position;
        SetVerticesDirty();
        if (gameObject.activeSelf == false)
        {
            gameObject.SetActive(true);
        }
    }

    public void HideCircle()
    {
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    public bool IsShowing()
    {
        return gameObject.activeSelf;
    }

    private void GenerateMesh(VertexHelper vertexHelper)
    {
        vertexHelper.Clear();
        mDrawnRadius = mRadius * mGraphicScale;
        int pointCount = 30;
        float angleStep = 2.0f * Mathf.PI / pointCount;
        Vector2 oldPosition = new Vector2();
        for (int i = 0; i <= pointCount; i++)
        {
            Vector2 newPosition = mCircleCenter + new Vector2(Mathf.Cos(angleStep * i), Mathf.Sin(angleStep * i)) * mDrawnRadius;
            if (i > 0)
            {
                AddLine(vertexHelper, oldPosition, newPosition, Color.red, 1.0f);
            }
            oldPosition = newPosition;
        }
    }
}
