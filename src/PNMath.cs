/*
 * Plane geometry and colour helpers. They cover nearest-point searches, line intersections and
 * perpendicular feet, side tests, rotation and scaling about a centre, bilinear sampling, alpha
 * blending and number checks. The segment helpers chain together: the nearest point on a segment
 * is the perpendicular foot when IsBetween accepts it, and the polyline search repeats this for
 * each segment.
 */
using UnityEngine;
using System;

public class PNMath
{
	// 判断一个点是否距离样条曲线很近：靠近输入点返回2，靠近曲线上的点返回1，否则返回0；index返回最近点的序号
	public static int PointOnCurveType(CatmullRomSpline curve, Vector2 point, float distance, out int index)
	{
		index = GetNearestPoint(curve.mInputPoints.ToArray(), point);

		// Input points are tested first, so a point near both kinds reports 2; the test is
		// strictly less than distance.
		if(index >=0 && Vector2.Distance(curve.mInputPoints[index], point) < distance)
		{
            return 2;
		}

		// index is overwritten here, so on a result of 0 it holds the nearest line point's index,
		// or -1.
		index = GetNearestPoint(curve.mLinePoints, point);
		if(index >=0 && Vector2.Distance(curve.mLinePoints[index], point) < distance)
		{
            return 1;
		}

        return 0;
	}

	//得到当前直线段在控制点列表中下一控制点的位置
	public static int GetStartInputPointIndex(CatmullRomSpline curve, int linePointIndex)
	{
		// Maps the line point to t in 0..1, scales t by control count minus 3, and clamps the
		// result to at most that count minus 1. Example: 101 line points and 6 control points give
		// i1 = 3. Index 50 gives floor(1.5) = 1, and index 100 gives min(3, 2) = 2.
		float t = (float)linePointIndex / (curve.mLinePoints.Length - 1);

		int i1 = curve.mControlPoints.Length - 3;

		int spline = Mathf.Min(Mathf.FloorToInt(t * i1), i1 - 1);

		return spline;
	}

	//得到 线段AB 与 线段CD 的交点
	public static bool GetIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 p)
	{
		float k1 = 0, k2 = 0, b1 = 0, b2 = 0;

		// Equal cross products mean parallel lines, including two vertical ones, and give false
		// with p zeroed. The lines are unbounded, so p may lie outside both segments. Example:
		// (0,0)-(2,2) with (0,2)-(2,0) gives p = (1,1).
		if((p1.y - p2.y) * (p3.x - p4.x) == (p1.x - p2.x) * (p3.y - p4.y))
		{
			p = Vector2.zero;
			return false;
		}

		if(p1.x != p2.x)
		{
			k1 = (p1.y - p2.y) / (p1.x - p2.x);
			b1 = p1.y - k1 * p1.x;
		}
		if(p3.x != p4.x)
		{
			k2 = (p3.y - p4.y) / (p3.x - p4.x);
			b2 = p3.y - k2 * p3.x;
		}

		if(p1.x == p2.x)
		{
			p.x = p1.x;
			p.y = k2 * p.x + b2;
			return true;
		}
		if(p3.x == p4.x)
		{
			p.x = p3.x;
			p.y = k1 * p.x + b1;
			return true;
		}
		p.x = (b2 - b1) / (k1 - k2);
		p.y = k1 * p.x + b1;
		return true;
	}

	//得到 p 到 线段p1p2 上的垂足
	public static Vector2 GetIntersection(Vector2 p1, Vector2 p2, Vector2 p)
	{
		Vector2 intersection = new Vector2();

		// The foot is taken on the unbounded line. Vertical and horizontal lines are handled apart
		// because one of the slopes is then unusable. Example: p1 (0,0), p2 (2,2), p (2,0) gives
		// the foot (1,1).
		if(p1.x != p2.x)
		{
			float k1 = (p1.y - p2.y) / (p1.x - p2.x);
			float k2 = -1 / k1;
			float b1 = p1.y - k1 * p1.x;
			float b2;
			if(p1.y != p2.y)
			{
				b2 = p.y - k2 * p.x;

				intersection.x = (b2 - b1) / (k1 - k2);
				intersection.y = k2 * intersection.x + b2;
			}
			else
			{
				intersection.x = p.x;
				intersection.y = p1.y;
			}
		}
		else
		{
			intersection.x = p1.x;
			intersection.y = p.y;
		}

		return intersection;
	}

	//判定 p 是否在 直线p1p2 上的垂足落在线段p1p2 内部
	public static bool IsBetween(Vector2 p1, Vector2 p2, Vector2 p)
	{
		float minx = Mathf.Min(p1.x, p2.x);
		float maxx = Mathf.Max(p1.x, p2.x);
		float miny = Mathf.Min(p1.y, p2.y);
		float maxy = Mathf.Max(p1.y, p2.y);

		// A bounding-box test, which works as a segment test only for points already on the line,
		// such as a foot from GetIntersection.
		return (p.x <= maxx && p.x >= minx && p.y <= maxy && p.y >= miny);
	}

	//得到点p在线段p1p2的哪一侧：在线上为0，一侧为1，另一侧为-1
	public static int GetSide(Vector2 p1, Vector2 p2, Vector2 p)
	{
		float x2 = p.x - p1.x;
		float y2 = p.y - p1.y;
		float x1 = p2.x - p1.x;
		float y1 = p2.y - p1.y;
		// z is a 2D cross product. Example: p1 (0,0), p2 (1,0), p (0,1) gives z = -1, so with y
		// pointing up the left side is -1 and the right side is 1.
		float z = x2*y1 - x1*y2;

		if(z == 0)
			return 0;
		else if(z > 0)
			return 1;
		else
			return -1;
	}

	//将 平面上的一个点 通过旋转得到 另一个点
	public static Vector2 Rotate(Vector2 c, Vector2 p, float a)
	{
		// Rotates by a radians, counterclockwise when y points up; c (0,0), p (1,0), a = π/2 gives
		// (0,1).
		float m = (p.x - c.x) * Mathf.Cos(a) - (p.y - c.y) * Mathf.Sin(a) + c.x;
		float n = (p.x - c.x) * Mathf.Sin(a) + (p.y - c.y) * Mathf.Cos(a) + c.y;

		return new Vector2(m, n);
	}

	//将 平面上的一个点 通过缩放得到 另一个点
	public static Vector2 Scale(Vector2 c, Vector2 p, float s)
	{
		Vector2 s1 = p - c;
		s1 = s1 * s;

		return s1 + c;
	}

	// 得到 点p 在 线段p1p2 上的最近点
	public static Vector2 GetNearestPoint(Vector2 p1, Vector2 p2, Vector2 p)
	{
		Vector2 intersection = GetIntersection(p1, p2, p);

		if (IsBetween(p1, p2, intersection))
			return intersection;

		//垂足没有落在 线段p1p2 内部
		else
		{
			float d1 = (p1.x - p.x) * (p1.x - p.x) + (p1.y - p.y) * (p1.y - p.y);
			float d2 = (p2.x - p.x) * (p2.x - p.x) + (p2.y - p.y) * (p2.y - p.y);
			return (d1 > d2) ? p2 : p1;
		}
	}

	public static int GetNearestPoint(Vector2[] points, Vector2 point)
	{
		if(points == null || points.Length == 0)		// 如果列表为空则返回
			return -1;

		float dx = 0;
		float dy = 0;
		float squareDistance = 0;
		float minSquareDistance = float.MaxValue;

		int index = -1;

		for(int i = 0; i < points.Length; i++)
		{
			dx = points[i].x - point.x;
			dy = points[i].y - point.y;

			squareDistance = dx * dx + dy * dy;		// 计算两点距离的平方(用于加速运算)

			// The strict comparison keeps the first of equally near points.
			if(squareDistance < minSquareDistance)		// 如果这段线段距鼠标最近
			{
				index = i;							// 记录该线段距鼠标最近

				minSquareDistance = squareDistance;		// 记录新的最小距离
			}
		}

		return index;
	}

	// 得到跟 点point 最近的 线段points[index-1]-points[index] 的一个点。返回：跟鼠标最近的点，index：最近的线段。
	public static Vector2 GetNearestPoint(Vector2[] points, Vector2 point, out int index)
	{
		if(points == null || points.Length == 0)		// 如果列表为空则返回
		{
			index = -1;
			return Vector2.zero;
		}

		float dx = 0;
		float dy = 0;
		float squareDistance = 0;
		float minSquareDistance = float.MaxValue;

		Vector2 nearestPoint = Vector2.zero;
		Vector2 tempNearestPoint = Vector2.zero;

		index = -1;

		// index is the end vertex of segment i-1..i. A single point forms no segment, so index
		// stays -1 and zero is returned.
		for(int i = 1; i < points.Length; i++)
		{
			tempNearestPoint = GetNearestPoint(points[i-1], points[i], point);

			dx = tempNearestPoint.x - point.x;
			dy = tempNearestPoint.y - point.y;

			squareDistance = dx * dx + dy * dy;		// 计算两点距离的平方(用于加速运算)

			if(squareDistance < minSquareDistance)		// 如果这段线段距鼠标最近
			{
				index = i;							// 记录该线段距鼠标最近
				minSquareDistance = squareDistance;		// 记录新的最小距离
				nearestPoint = tempNearestPoint;
			}
		}

		return nearestPoint;
	}

	//对比 2 颜色值相近的程度，不是非常精确
	public static bool IsEquals(Color c1, Color c2)
	{
		// Each channel is compared on a 0..255 scale and must differ by less than 1/255.
		return (Math.Abs(c1.r * 255 - c2.r * 255) < 1) && (Math.Abs(c1.g * 255 - c2.g * 255) < 1)
			&& (Math.Abs(c1.b * 255 - c2.b * 255) < 1) && (Math.Abs(c1.a * 255 - c2.a * 255) < 1);
	}

	//返回自定义维度的纹理中的像素点的颜色
	public static Color GetColor(Color[] colors, int width, int height, Vector2 point)
	{
		float x = point.x, y = point.y;

		int floorX = (int)x,
		floorY = (int)y;

		float xDistance = x - floorX,
		yDistance = y - floorY;

		int fx = floorX,
		fy = floorY,
		cx = floorX + 1,
		cy = floorY + 1;

		// colors is row-major with width entries per row. Past the last column or row both
		// neighbours clamp to the edge, and coordinates at or below 0 clamp to 0.
		if (floorX >= width - 1)
			fx = cx = width - 1;

		if (floorY >= height - 1)
			fy = cy = height - 1;

		if (x <= 0)
			fx = cx = 0;

		if (y <= 0)
			fy = cy = 0;

		Color color1 = colors[fy * width + fx],
		color2 = colors[cy * width + fx],
		color3 = colors[fy * width + cx],
		color4 = colors[cy * width + cx];

		// Bilinear blend of color1 (fx,fy), color2 (fx,cy), color3 (cx,fy) and color4 (cx,cy).
		// Example: point (1.25, 0.5) weights them 0.375, 0.375, 0.125 and 0.125.
		float r = color1.r * (1-xDistance) * (1-yDistance) + color2.r * (1-xDistance) * yDistance + color3.r * (1-yDistance) * xDistance + color4.r * xDistance * yDistance;
		float g = color1.g * (1-xDistance) * (1-yDistance) + color2.g * (1-xDistance) * yDistance + color3.g * (1-yDistance) * xDistance + color4.g * xDistance * yDistance;
		float b = color1.b * (1-xDistance) * (1-yDistance) + color2.b * (1-xDistance) * yDistance + color3.b * (1-yDistance) * xDistance + color4.b * xDistance * yDistance;
		float a = color1.a * (1-xDistance) * (1-yDistance) + color2.a * (1-xDistance) * yDistance + color3.a * (1-yDistance) * xDistance + color4.a * xDistance * yDistance;

		return new Color(r, g, b, a);
	}

	//使用PS中的颜色覆盖效果计算颜色
	public static Color ColorOverlay(Color foreground, Color background)
	{
		// Non-premultiplied over blend: red at alpha 0.5 over opaque blue gives (0.5, 0, 0.5, 1).
		float r = foreground.r * foreground.a + background.r * (1 - foreground.a);
		float g = foreground.g * foreground.a + background.g * (1 - foreground.a);
		float b = foreground.b * foreground.a + background.b * (1 - foreground.a);
		float a = foreground.a + background.a - foreground.a * background.a;

		return new Color(r, g, b, a);
	}

	//判断一个字符串是不是数字(包括小数和负数)
	public static bool IsNumerical(string str)
	{
		// "1." and "-2.5" match, while ".5" and "+1" do not; Regex.IsMatch throws on a null
		// string.
		return System.Text.RegularExpressions.Regex.IsMatch(str,@"^[-]?\d+[.]?\d*$");
	}

	//判断一个字符串是不是整数(只有整数)
	public static bool IsInteger(string str)
	{
		// Digits only, so any sign or dot fails.
		return System.Text.RegularExpressions.Regex.IsMatch(str, @"^[0-9]*$");
	}
}
