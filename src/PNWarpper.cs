/*
 * Local warps inside a circle: each function maps one point. A point is left unchanged when either
 * it or the mouse lies on or outside the circle of radius around center. The displacement comes
 * from the mouse's offset from center, using only its x part for scale and rotate. It fades to
 * zero at the rim, so points near the edge barely move.
 */
using UnityEngine;

// 局部变形类：包含 移动、比例、旋转 3中变形模式
public class PNWarpper
{
	/// <summary>
	/// 移动变形.
	/// </summary>
	/// <param name="center">Center.圆心</param>
	/// <param name="mouse">Mouse.鼠标位置</param>
	/// <param name="radius">R.圆的半径</param>
	/// <param name="input">Input.输入的点</param>
	/// <returns></returns>
	public static Vector2 WarpMove(Vector2 center, Vector2 mouse, float radius, Vector2 input)
	{
		Vector2 result = input;

		float distanceCI = (input.x-center.x)*(input.x-center.x) + (input.y-center.y)*(input.y-center.y);
		float distanceIM = (input.x-mouse.x)*(input.x-mouse.x)+(input.y-mouse.y)*(input.y-mouse.y);
		float distanceCM = (mouse.x-center.x)*(mouse.x-center.x)+(mouse.y-center.y)*(mouse.y-center.y);
		float Rsqr = radius*radius;

		if((distanceCM >= Rsqr) || (distanceCI >= Rsqr))
		{
			result = input;
		}
		else
		{ 
			// The weight is 1 at the mouse and 0 at the rim, and the point moves against the drag
			// by the weight squared. Example: center (0,0), mouse (2,0), radius 10, input (0,0)
			// gives 100/104, which squares to about 0.925, so x becomes about -1.85.
			float percent = (Rsqr - distanceCI)/(Rsqr-distanceCI+distanceIM);
			result.x = input.x - percent*percent*(mouse.x-center.x);
			result.y = input.y - percent*percent*(mouse.y-center.y);
		}

		return result;
	}

	/// <summary>
	/// 比例变形.
	/// </summary>
	/// <param name="center">Center.圆心</param>
	/// <param name="mouse">Mouse.鼠标位置</param>
	/// <param name="radius">R.圆的半径</param>
	/// <param name="input">Input.输入的点</param>
	/// <returns></returns>
	public static Vector2 WarpScale(Vector2 center, Vector2 mouse, float radius, Vector2 input)
	{
		Vector2 result = input;

		float distanceCM = (mouse.x-center.x)*(mouse.x-center.x)+(mouse.y-center.y)*(mouse.y-center.y);
		float Rsqr = radius*radius;
		float dist = Vector2.Distance(input, center);

		if((distanceCM >= Rsqr) || (dist >= radius))
		{
			result = input;
		}
		else
		{
			float d_percent = 1 - (dist/ radius);
			// A rightward drag shrinks points toward center and a leftward one enlarges them.
			// Example: radius 10, offset 5 and a point at distance 5 give 1 - 0.25 × 0.5 = 0.875,
			// so the point moves to distance 4.375.
			float result_percent = 1 - d_percent * d_percent * (mouse.x - center.x) / radius;

			result.x = center.x + (input.x - center.x) * result_percent;
			result.y = center.y + (input.y - center.y) * result_percent;
		}

		return result;
	}

	/// <summary>
	/// 旋转变形.
	/// </summary>
	/// <param name="center">Center.圆心</param>
	/// <param name="mouse">Mouse.鼠标位置</param>
	/// <param name="radius">R.圆的半径</param>
	/// <param name="input">Input.输入的点</param>
	/// <returns></returns>
	public static Vector2 WarpRotate(Vector2 center, Vector2 mouse, float radius, Vector2 input)
	{
		Vector2 result = input;

		float dxx = input.x-center.x;
		float dyy = input.y-center.y;
		float dd = dxx*dxx + dyy*dyy;
		float distanceCM = (mouse.x-center.x)*(mouse.x-center.x)+(mouse.y-center.y)*(mouse.y-center.y);
		float Rsqr = radius*radius;

		if((distanceCM >= Rsqr) || (dd >= Rsqr))
		{
			result = input;
		}
		else
		{
			// An x offset equal to radius gives a half turn, scaled by (1 - d²/R²)². The formula
			// turns clockwise when y points up. Example: theta π/2 turns a point at distance R/2
			// by about 0.88 rad.
			float theta = Mathf.PI*(mouse.x-center.x)/radius;
			float d_percent = (1-dd/Rsqr);
			float result_percent = d_percent * d_percent * theta;

			float sin_val = Mathf.Sin(result_percent);
			float cos_val = Mathf.Cos(result_percent);

			result.x = center.x + (dxx*cos_val + dyy*sin_val);
			result.y = center.y + (dyy*cos_val - dxx*sin_val);
		}

		return result;
	}
    
	// 移动变形，使 中心点 往 鼠标 移动
	public static Vector2 WarpMove2(Vector2 center, Vector2 mouse, float radius, Vector2 input)
	{
		Vector2 result = input;

		float distanceCI = (input.x-center.x)*(input.x-center.x)+(input.y-center.y)*(input.y-center.y);
		float distanceCM = (mouse.x-center.x)*(mouse.x-center.x)+(mouse.y-center.y)*(mouse.y-center.y);
		float Rsqr = radius*radius;

		if((distanceCM >= Rsqr) || (distanceCI >= Rsqr))
		{
			result = input;
		}
		else
		{ 
			// The weight is 1 at center, so the center point lands exactly on the mouse.
			float percent = (Rsqr - distanceCI)/Rsqr;
			result.x = input.x + percent*percent * (mouse.x-center.x);
			result.y = input.y + percent*percent * (mouse.y-center.y);
		}

		return result;
	}
}
