/*
 * Moves a UI element's anchored position from start to end over a set time, shaping progress with
 * an easing function picked by type. Update stays idle until StartTween sets that function.
 */
using UnityEngine;

public class TweenMove : MonoBehaviour
{

	public delegate void CompletionCalback();

	private System.Func<float, float> mTweenFunction;

	private Vector2 mPositionStart = Vector2.zero;

	private Vector2 mPositionEnd = Vector2.zero;

	private float mTime = 1;

	private float mTimeTemp;

	private CompletionCalback mCompletionCalback;

	private bool mIsCompleted;

	private bool mIsAutoDestroy;

	private RectTransform mRectTransform;

	public void StartTween(TweenFunction.Type function , Vector2 start , Vector2 end , float time , bool isAutoDestroy = true , CompletionCalback callback = null)
	{
		mPositionStart = start;
		mPositionEnd = end;
		mTime = time;
		mCompletionCalback = callback;
		mTimeTemp = 0;
		mIsCompleted = false;
		mIsAutoDestroy = isAutoDestroy;
		mRectTransform = GetComponent<RectTransform>();
		mTweenFunction = TweenFunction.GetFunction(function);
	}

	void Update()
	{
		if(mTweenFunction == null || mIsCompleted) return;
		mTimeTemp += Time.deltaTime;
		// Clamping elapsed time to the duration means the last frame passes exactly 1 to the
		// easing function and marks the tween complete.
		if(mTimeTemp > mTime)
		{
			mTimeTemp = mTime;
			mIsCompleted = true;
		}

		// A zero or negative duration passes progress 1 instead of dividing by zero.
		var i = mTweenFunction(mTime > 0 ? mTimeTemp / mTime : 1f);
		var v = Vector2.Lerp(mPositionStart , mPositionEnd , i);
		mRectTransform.anchoredPosition = v;

		if(mIsCompleted)
		{
			if(mCompletionCalback != null) mCompletionCalback();
			// Destroy(this) removes only this component, not its GameObject.
			if(mIsAutoDestroy) Destroy(this);
		}
	}

}
