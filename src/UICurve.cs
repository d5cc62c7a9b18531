/*
 * Builds the mesh for one spline: a quad line between each pair of consecutive line points and,
 * optionally, a dot for each input point. Both sizes are divided by the image scale, so at scale 2
 * the line width is 0.5 and the dot radius 7.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICurve : UIGraphic
{
	public CatmullRomSpline mCurve;
	public FreeImageView mImageView;
	public Color mLineColor = Color.blue;
	public Color mNodeColor = Color.black;
	public bool mIsShowNode = true;

	// 绘制mesh
	protected override void OnPopulateMesh(VertexHelper vertexHelper)
	{
		// The mesh is cleared first, so a curve with no spline draws nothing instead of its old
		// mesh.
		vertexHelper.Clear();
		if(mCurve == null)
		{
			return;
		}
		//线条宽度
		float lineWidth = 1.0f / mImageView.GetImageScale();
		float pointRadius = 14.0f / mImageView.GetImageScale();
		//-绘制线段
		if(mCurve.mLinePoints != null)
		{
			// Uses mLinePointsCount rather than the array length. Fewer than 2 points draw no
			// line.
			for (int i = 1; i < mCurve.mLinePointsCount; ++i)
			{
				Vector2 p0 = mCurve.mLinePoints[i - 1];
				Vector2 p1 = mCurve.mLinePoints[i];
				AddLine(vertexHelper, p0, p1, mLineColor, lineWidth);
			}
		}
		//-绘制结点
		if(mIsShowNode)
		{
			for(int i = 0; i < mCurve.mInputPoints.Count; ++i)
			{
				Vector2 p = mCurve.mInputPoints[i];
				AddPoint(vertexHelper, p, mNodeColor, pointRadius);
			}
		}
	}
}
