/*
 * Fills the masked pixels of a colour block by fast-marching inpainting, writing the repaired
 * colours back into the array given to Setup. Run works in a fixed order. Initialize flags every
 * pixel, and OutsideFMM spreads a distance T a short way out from the hole's edge. InitGi and
 * InitGt then compute colour and T gradients, and InsideFMM walks into the hole in order of T,
 * painting each pixel from finished pixels nearby. All steps share mF, mT, the gradient arrays and
 * mHeap, each indexed as x + y * width.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PNImageFilterFMMInpaint
{
	//FMM
	private const int TOOFAR = 0;
	private const int KNOWN = 1;
	private const int BAND = 2;
	private const int INSIDE = 3;
	private const float INF = 1e6f;
	
	/// <summary>
	/// Distance T per pixel; after OutsideFMM it is negative outside the hole and 0 on the hole's
	/// edge.
	/// </summary>
	private double[] mT;
	private double[] mGtX;
	private double[] mGtY;
	/// <summary>
	/// Colour gradients along x and y; the second index holds blue, green and red as 0, 1 and 2.
	/// </summary>
	private double[,] mGiX;
	private double[,] mGiY;
	private int[] mF;
	private List<Vector2> mHeap;
	
	public Color[] mColorsSrc;
	private int[] mMaskMap;
	
	private int mWidth;
	private int mHeight;
	private int mEpsilon;
	/// <summary>
	/// Limit of the outward march: with epsilon 5, pixels are accepted only while T is below 10.
	/// </summary>
	private int mTMax;
	
	public PNImageFilterFMMInpaint()
	{

		
	}
	
	public void Setup(Color[] colorsSrc, int[] maskMap, int width, int height, int epsilon)
	{

		mColorsSrc = colorsSrc;
		mMaskMap = maskMap;
		mWidth = width;
		mHeight = height;
		mEpsilon = epsilon;
		mTMax = 2 * mEpsilon;
	}
	
	/// <summary>
	/// Adds progressTotal in five 0.2 shares, one per step; the order of steps matters because each
	/// reads what the previous one produced.
	/// </summary>
	public void Run(float progressTotal, ref float progress)
	{

		Initialize();
		progress += progressTotal * 0.2f;
		
		//OutsideFMM
		OutsideFMM();
		progress += progressTotal * 0.2f;
		
		//InitGi And InitGt
		InitGi();
		progress += progressTotal * 0.2f;
		InitGt();
		progress += progressTotal * 0.2f;
		
		//InsideFMM
		InsideFMM();
		progress += progressTotal * 0.2f;
	}
	
	/// <summary>
	/// Allocates fresh state on each run, then flags pixels in three passes: all TOOFAR, then
	/// mask-0 pixels INSIDE, then each non-INSIDE pixel with an INSIDE up, down, left or right
	/// neighbour BAND (diagonal contact does not count).
	/// </summary>
	void Initialize()
	{

		mHeap = new List<Vector2>();
		
		mF = new int[mWidth * mHeight];
		mT = new double[mWidth * mHeight];
		
		mGtX = new double[mWidth * mHeight];
		mGtY = new double[mWidth * mHeight];
		
		mGiX = new double[mWidth * mHeight, 3];
		mGiY = new double[mWidth * mHeight, 3];
		
		//初始化
		for(int y = 0; y < mHeight; y++)
		{
			for(int x = 0; x < mWidth; x++)
			{
				mF[x + y * mWidth] = TOOFAR;
			}
		}
		
		for(int y = 0; y < mHeight; y++)
		{
			for(int x = 0; x < mWidth; x++)
			{
				if(mMaskMap[x + y * mWidth] == 0)
				{
					mF[x + y * mWidth] = INSIDE;
				}
			}
		}
		
		//计算边界
		for(int y = 0; y < mHeight; y++)
		{
			for(int x = 0; x < mWidth; x++)
			{
				if(IsBand(y, x) == true)
				{
					mF[x + y * mWidth] = BAND;
				}
			}
		}
	}
	
	bool IsBand(int y, int x)
	{

		if(mF[x + y * mWidth] == INSIDE)
		{
			return false;
		}
		if(y - 1 >= 0 && mF[x + (y - 1) * mWidth] == INSIDE)
		{
			return true;
		}
		if(x - 1 >= 0 && mF[x - 1 + y * mWidth] == INSIDE)
		{
			return true;
		}
		if(x + 1 < mWidth && mF[x + 1 + y * mWidth] == INSIDE)
		{
			return true;
		}
		if(y + 1 < mHeight && mF[x + (y + 1) * mWidth] == INSIDE)
		{
			return true;
		}
		return false;
	}
	
	void InitGi()
	{

		for(int y = 0; y < mHeight; y++)
		{
			for(int x = 0; x < mWidth; x++)
			{
				GetGi(y, x);
			}
		}
	}
	
	void InitGt()
	{

		for(int y = 0; y < mHeight; y++)
		{
			for(int x = 0; x < mWidth; x++)
			{
				GetGt(y, x);
			}
		}
	}
	
	void RenewGiGt(int y, int x)
	{

		GetGi(y - 1, x);
		GetGi(y, x - 1);
		GetGi(y, x);
		GetGi(y, x + 1);
		GetGi(y + 1, x);
		
		GetGt(y - 1, x);
		GetGt(y, x - 1);
		GetGt(y, x);
		GetGt(y, x + 1);
		GetGt(y + 1, x);
	}
	
	/// <summary>
	/// Per channel, averages the backward and forward differences toward non-INSIDE neighbours,
	/// then divides by a further 3: both sides give (right − left) / 6, one side its difference /
	/// 3. An axis with no usable neighbour keeps its earlier value, zero after Initialize.
	/// </summary>
	void GetGi(int y, int x)
	{

		if(IsAvilable(x,y) == false)
		{
			return;
		}
		
		int cnt = 0;
		double sumx = 0.0;
		double sumy = 0.0;
		double sumz = 0.0;
		if(x - 1 >= 0 && mF[x - 1 + y * mWidth] != INSIDE)
		{
			cnt++;
			sumx += mColorsSrc[x + y * mWidth].b - mColorsSrc[x - 1 + y * mWidth].b;
			sumy += mColorsSrc[x + y * mWidth].g - mColorsSrc[x - 1 + y * mWidth].g;
			sumz += mColorsSrc[x + y * mWidth].r - mColorsSrc[x - 1 + y * mWidth].r;
		}
		if(x + 1 < mWidth && mF[x + 1 + y * mWidth] != INSIDE)
		{
			cnt++;
			sumx += mColorsSrc[x + 1 + y * mWidth].b - mColorsSrc[x + y * mWidth].b;
			sumy += mColorsSrc[x + 1 + y * mWidth].g - mColorsSrc[x + y * mWidth].g;
			sumz += mColorsSrc[x + 1 + y * mWidth].r - mColorsSrc[x + y * mWidth].r;
		}
		if(cnt != 0)
		{
			sumx /= 3 * cnt;
			sumy /= 3 * cnt;
			sumz /= 3 * cnt;
			mGiX[x + y * mWidth, 0] = sumx;
			mGiX[x + y * mWidth, 1] = sumy;
			mGiX[x + y * mWidth, 2] = sumz;
		}
		
		cnt = 0;
		sumz = sumy = sumx = 0;
		if(y - 1 >= 0 && mF[x + (y - 1) * mWidth] != INSIDE)
		{
			cnt++;
			sumx += mColorsSrc[x + y * mWidth].b - mColorsSrc[x + (y - 1) * mWidth].b;
			sumy += mColorsSrc[x + y * mWidth].g - mColorsSrc[x + (y - 1) * mWidth].g;
			sumz += mColorsSrc[x + y * mWidth].r - mColorsSrc[x + (y - 1) * mWidth].r;
		}
		if(y + 1 < mHeight && mF[x + (y + 1) * mWidth] != INSIDE)
		{
			cnt++;
			sumx += mColorsSrc[x + (y + 1) * mWidth].b - mColorsSrc[x + y * mWidth].b;
			sumy += mColorsSrc[x + (y + 1) * mWidth].g - mColorsSrc[x + y * mWidth].g;
			sumz += mColorsSrc[x + (y + 1) * mWidth].r - mColorsSrc[x + y * mWidth].r;
		}
		if(cnt != 0)
		{
			sumx /= 3 * cnt;
			sumy /= 3 * cnt;
			sumz /= 3 * cnt;
			mGiY[x + y * mWidth, 0] = sumx;
			mGiY[x + y * mWidth, 1] = sumy;
			mGiY[x + y * mWidth, 2] = sumz;
		}
	}
	
	/// <summary>
	/// Same scheme on T without the extra division, so both sides give (T right − T left) / 2.
	/// </summary>
	void GetGt(int y, int x)
	{

		if(IsAvilable(x, y) == false)
		{
			return;
		}
		
		int cnt = 0;
		double sumx = 0;
		if(x - 1 >= 0 && mF[x - 1 + y * mWidth] != INSIDE)
		{
			cnt++;
			sumx += mT[x + y * mWidth] - mT[x - 1 + y * mWidth];
		}
		if(x + 1 < mWidth && mF[x + 1 + y * mWidth] != INSIDE)
		{
			cnt++;
			sumx += mT[x + 1 + y * mWidth] - mT[x + y * mWidth];
		}
		if(cnt != 0)
		{
			sumx /= cnt;
			mGtX[x + y * mWidth] = sumx;
		}
		
		cnt = 0;
		sumx = 0;
		if(y - 1 >= 0 && mF[x + (y - 1) * mWidth] != INSIDE)
		{
			cnt++;
			sumx += mT[x + y * mWidth] - mT[x + (y - 1) * mWidth];
		}
		if(y + 1 < mHeight && mF[x + (y + 1) * mWidth] != INSIDE)
		{
			cnt++;
			sumx += mT[x + (y + 1) * mWidth] - mT[x + y * mWidth];
		}
		if(cnt != 0)
		{
			sumx /= cnt;
			mGtY[x + y * mWidth] = sumx;
		}
	}
	
	//Sethian中的Godunov离散格式
	double Solve(int y1, int x1, int y2, int x2, int type1, int type2)
	{

		// Quadrant update from one vertical (y1, x1) and one horizontal (y2, x2) neighbour, each
		// counted only if flagged type1 or type2. Two neighbours solve (T − T1)² + (T − T2)² = 1,
		// trying the smaller root, then the larger: T1 = T2 = 0 gives −0.707, rejected, then
		// 0.707. If |T1 − T2| exceeds √2 the root is NaN, both tests fail and INF stays. One
		// neighbour gives its T + 1; none gives INF.
		double ort = INF;						//求出来的临值
		bool flag1 = false;
		bool flag2 = false;
		
		if(y1 >= 0 && y1 < mHeight && x1 >= 0  && x1 < mWidth)
		{
			if(mF[x1 + y1 * mWidth] == type1 || mF[x1 + y1 * mWidth] == type2)
			{
				flag1 = true;
			}
		}
		if(y2 >= 0 && y2 < mHeight && x2 >= 0 && x2 < mWidth)
		{
			if(mF[x2 + y2 * mWidth] == type1 || mF[x2 + y2 * mWidth] == type2)
			{
				flag2 = true;
			}
		}
		if(flag1 == true && flag2 == true)
		{

			double sqr = Math.Sqrt(2 - System.Math.Pow((mT[x1 + y1 * mWidth] - mT[x2 + y2 * mWidth]), 2));
			double x0 = (mT[x1 + y1 * mWidth] + mT[x2 + y2 * mWidth] - sqr) / 2;
			if(x0 >= mT[x1 + y1 * mWidth] && x0 >= mT[x2 + y2 * mWidth])
			{
				ort = x0;
			}
			else
			{
				x0 += sqr;
				if(x0 >= mT[x1 + y1 * mWidth] && x0 >= mT[x2 + y2 * mWidth])
				{
					ort = x0;
				}
			}
		}
		else if(flag1 == true)
		{
			ort = 1 + mT[x1 + y1 * mWidth];
		}
		else if(flag2 == true)
		{
			ort = 1 + mT[x2 + y2 * mWidth];
		}
		return ort;
	}

	//外部的FMM
	void OutsideFMM()
	{
		//将边界的栈作为修改源，栈外的点设置为INF
		for(int y = 0; y < mHeight; y++)
		{
			for(int x = 0; x < mWidth; x++)
			{
				if(mF[x + y * mWidth] == BAND)
				{
					// The hole's edge pixels seed the march with T still 0 from allocation;
					// unreached known pixels start at INF.
					mHeap.Add(new Vector2(x, y));
				}
				else if(mF[x + y * mWidth] == TOOFAR)
				{
					mT[x + y * mWidth] = INF;
				}
			}
		}
		while(mHeap.Count != 0)
		{
			// Points are handled by smallest distance first.
			Vector2 currentPoint = PopNearest();
			
			int i = (int)currentPoint.x;
			int j = (int)currentPoint.y;
			
			int[,] a = new int[,]{{j - 1, i}, {j, i - 1}, {j, i + 1}, {j + 1, i}};
			for(int k = 0; k < 4; k++)
			{
				int tmp1 = a[k, 0];
				int tmp2 = a[k, 1];
				//检验是否为可用节点，在外部是可用的
				if(IsAvilable(tmp2, tmp1) == false)
				{
					continue;
				}
				
				if(mF[tmp2 + tmp1 * mWidth] != TOOFAR)
				{
					continue;
				}
				
				//修改值,Sethian中的Godunov离散格式
				mT[tmp2 + tmp1 * mWidth] = Min(Solve(tmp1 - 1, tmp2, tmp1, tmp2 - 1, BAND, KNOWN), Solve(tmp1 + 1, tmp2, tmp1, tmp2 - 1, BAND, KNOWN),
				                               Solve(tmp1 - 1, tmp2, tmp1, tmp2 + 1, BAND, KNOWN), Solve(tmp1 + 1, tmp2, tmp1, tmp2 + 1, BAND, KNOWN));
				// T is the least of four quadrant solutions, each pairing the up or down neighbour
				// with the left or right one. Popped points keep their flag; a TOOFAR neighbour
				// becomes KNOWN and is queued only if T is below mTMax, otherwise it keeps that T,
				// stays TOOFAR and may be recomputed by a later pop.
				if(mT[tmp2 + tmp1 * mWidth] < mTMax)
				{
					mF[tmp2 + tmp1 * mWidth] = KNOWN;
					mHeap.Add(new Vector2(tmp2, tmp1));
				}
			}
		}
		//正值化
		for(int i = 0; i < mHeight; i++)
		{
			for(int j = 0; j < mWidth; j++)
			{
				// KNOWN and TOOFAR pixels are negated, so T outside the hole ends negative while
				// edge pixels keep 0.
				if(mF[j + i * mWidth] == KNOWN || mF[j + i * mWidth] == TOOFAR)
				{
					mT[j + i * mWidth] *= -1;
				}
			}
		}
	}

	//修复细节部分
	void InsideFMM()
	{
		//将边界的栈作为修改源
		for(int y = 0; y < mHeight; y++)
		{
			for(int x = 0; x < mWidth; x++)
			{
				if(mF[x + y * mWidth] == BAND)
				{
					mHeap.Add(new Vector2(x, y));
				}
			}
		}
		while(mHeap.Count != 0)
		{
			Vector2 currentPoint = PopNearest();
			
			//修改标记
			int i = (int)currentPoint.x;
			int j = (int)currentPoint.y;
			
			// Popping finalises a point as KNOWN; Inpaint reads only KNOWN pixels, so edge and
			// newly painted pixels become colour sources once popped.
			mF[i + j * mWidth] = KNOWN;
			int[,] a = new int[,]{{j - 1, i}, {j, i - 1}, {j, i + 1}, {j + 1, i}};
			for(int k = 0; k < 4; k++)
			{
				int tmp1 = a[k, 0];
				int tmp2 = a[k, 1];
				//检验是否为可用节点，在外部是可用的
				if(IsAvilable(tmp2, tmp1) == false)
				{
					continue;
				}
				
				if(mF[tmp2 + tmp1 * mWidth] != INSIDE)
				{
					continue;
				}
				
				//对区域修复和更新梯度      
				Inpaint(tmp1, tmp2);
				// Flagging BAND right after painting means each INSIDE pixel is painted once, and
				// lets RenewGiGt count its new colour, since GetGi and GetGt skip INSIDE
				// neighbours.
				mF[tmp2 + tmp1 * mWidth] = BAND;
                
				//对周围点的梯度进行更新
				RenewGiGt(tmp1, tmp2);
                
				//修改值,Sethian中的Godunov离散格式
				mT[tmp2 + tmp1 * mWidth] = Min(Solve(tmp1 - 1, tmp2, tmp1, tmp2 - 1, BAND, KNOWN), Solve(tmp1 + 1, tmp2, tmp1, tmp2 - 1, BAND, KNOWN),
				                               Solve(tmp1 - 1, tmp2, tmp1, tmp2 + 1, BAND, KNOWN), Solve(tmp1 + 1, tmp2, tmp1, tmp2 + 1, BAND, KNOWN));
				mHeap.Add(new Vector2(tmp2, tmp1));
			}
		}
	}
	
	/// <summary>
	/// Sets the colour of (x, y) to a weighted average of estimates from KNOWN pixels within
	/// distance mEpsilon; each estimate is the source colour plus its colour gradient dotted with
	/// the offset (rx, ry) toward the target.
	/// </summary>
	void Inpaint(int y, int x)
	{

		double Ub = 0, Ug = 0, Ur = 0, Is = 0;
		int Xi_min, Xi_max;
		int Yi_min, Yi_max;
		
		Xi_min = x - mEpsilon;
		Xi_max = x + mEpsilon;
		Yi_min = y - mEpsilon;
		Yi_max = y + mEpsilon;
		for(int j0 = Yi_min; j0 <= Yi_max; j0++)
		{
			for(int i0 = Xi_min; i0 <= Xi_max; i0++)
			{
				//判断周围的像素点是否符合条件
				if(j0 - 1 < 0 || j0 + 1 >= mHeight || i0 - 1 < 0 || i0 + 1 >= mWidth)
				{
					continue;
				}
				if(j0 == y && i0 == x) 
				{
					continue;
				}
				
				//求出两点之间的距离r
				int rx = x - i0;
				int ry = y - j0;
				
				double r = Math.Sqrt(rx * rx + ry * ry);
				if(r > mEpsilon)
				{
					continue;
				}
				if(mF[i0 + j0 * mWidth] != KNOWN) 
				{
					continue;
				}
				
				// Example: offset (2, 0), T gradient (0.5, 0) and equal T give Dir = |2 × 0.5| / 2
				// = 0.5, Dst = 1/4, Lev = 1, so Wei = 0.125. A zero T gradient, or one
				// perpendicular to the offset, gives weight 0.
				double Dir = Math.Abs((rx * mGtX[i0 + j0 * mWidth] + ry  * mGtY[i0 + j0 * mWidth]) / r);
				double Dst = 1.0 / (rx * rx + ry * ry);
				double Lev = 1 / (1 + Math.Abs(mT[i0 + j0 * mWidth] - mT[x + y * mWidth]));
				double Wei = Dir * Dst * Lev;
				
				//化简后的结果，不变得无法梯度
				double u0 = 0, v0 = 0, w0 = 0, u1 = 0, v1 = 0, w1 = 0;
				// The gradient correction is used only when none of the candidate's four
				// neighbours is still INSIDE; otherwise the bare colour is used.
				if(mF[i0 + (j0 - 1) * mWidth] != INSIDE && mF[i0 - 1 + j0 * mWidth] != INSIDE &&
				   mF[i0 + 1 + j0 * mWidth] != INSIDE && mF[i0 + (j0 + 1) * mWidth] != INSIDE)
				{
					u0 = mGiX[i0 + j0 * mWidth, 0];
					v0 = mGiX[i0 + j0 * mWidth, 1];
					w0 = mGiX[i0 + j0 * mWidth, 2];
					u1 = mGiY[i0 + j0 * mWidth, 0];
					v1 = mGiY[i0 + j0 * mWidth, 1];
					w1 = mGiY[i0 + j0 * mWidth, 2];
				}
				
				Ub += Wei * (mColorsSrc[i0 + j0 * mWidth].b + (u0 * rx + u1 * ry));
				Ug += Wei * (mColorsSrc[i0 + j0 * mWidth].g + (v0 * rx + v1 * ry));
				Ur += Wei * (mColorsSrc[i0 + j0 * mWidth].r + (w0 * rx + w1 * ry));
				Is += Wei;
			}
		}
		// The weighted sums divide by Is. If no sample has any weight, Is is 0 and the pixel keeps
		// its colour.
		if(Is > 0)
		{
			// The sums hold blue, green and red, so they are reordered into Color(r, g, b) with
			// alpha 1.
			mColorsSrc[x + y * mWidth] = new Color((float)(Ur / Is), (float)(Ug / Is), (float)(Ub / Is), 1f);
		}
	}

	// Takes the point of smallest distance out of the list.
	Vector2 PopNearest()
	{
		int top = 0;
		for(int h = 1; h < mHeap.Count; h++)
		{
			if(mT[(int)mHeap[h].x + (int)mHeap[h].y * mWidth] < mT[(int)mHeap[top].x + (int)mHeap[top].y * mWidth])
			{
				top = h;
			}
		}
		Vector2 point = mHeap[top];
		mHeap.RemoveAt(top);
		return point;
	}

	//检查是否合法
	bool IsAvilable(int x, int y)
	{

		if(y < 0 || y >= mHeight || x < 0 || x >= mWidth)
		{
			return false;
		}
		return true;
	}

	//求四个值的最小的
	double Min(double t1, double t2, double t3, double t4)
	{

		double min = (t1 < t2) ? t1 : t2;
		min = (min < t3) ? min : t3;
		min = (min < t4) ? min : t4;
		return min;
	}
}
