/*
 * Averages the frame rate over windows longer than fpsMeasuringDelta seconds and draws it as a
 * green label near the top centre.
 */
using UnityEngine;

[AddComponentMenu("ShowFPS")]
public class ShowFPS : MonoBehaviour 
{	
	float mTimePassed;
	int mFrameCount = 0;
	float mFps = 0;
		
	public float fpsMeasuringDelta = 0.5f;
		
	private void Start () 
	{
		mTimePassed = 0.0f;
	}
	
	private void Update()
	{
		mFrameCount++;
		mTimePassed += Time.deltaTime;
	
		if (mTimePassed > fpsMeasuringDelta) 
		{
			// Example: 30 frames over 0.52 s gives about 57.69, shown with two decimals.
			mFps = mFrameCount / mTimePassed;
			mTimePassed = 0.0f;
			mFrameCount = 0;
		}
	}
	
	private void OnGUI()
	{
		GUIStyle fontStyle  = new GUIStyle();
		fontStyle.normal.background = null;  
		fontStyle.normal.textColor= new Color(0f,1f,0f);  
		fontStyle.fontSize = 20;
		
		string txt = string.Format("内部测试版(Fps: {0:#0.00})", mFps);
		GUI.Label(new Rect(Screen.width/2-40, 0, 400, 40), txt, fontStyle);
	}
}
