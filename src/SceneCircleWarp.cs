/*
 * Interactive grid-mesh warp editor for the current history image. The image is drawn through a
 * deformable grid mesh into a render texture. Dragging with the Move, Rotate or Scale tool
 * displaces the grid vertices that lie within the radius circle around the press point.
 * OnPointerDown snapshots the vertices, Update re-warps from that snapshot toward the mouse every
 * frame and redraws, and OnPointerUp stores the result in a vertex history that drives undo, redo
 * and reset. View mode instead enables free pan and zoom, with the zoom slider kept in step. Ok
 * reads the render texture back into a new texture, adds it to the app history and returns to the
 * main scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SceneCircleWarp : MonoBehaviour
{
	/// <summary>
	/// None is only the initial value; SetTexture switches to Move.
	/// </summary>
	enum Mode
	{
		Move,
		Rotate,
		Scale,
		View,
		None
	};
	
	FreeImageView mImageView;
	UICircle mUICircle;

	RectTransform mRectTransformBottomBar;
	GameObject mObjectZoomBar;
	GameObject mObjectRadiusBar;

	Button mButtonClose;
	CustomButton mButtonUndo;
	CustomButton mButtonRedo;
	CustomButton mButtonReset;
	CustomButton mButtonOk;
	
	CustomButton mButtonWarpMove;
	CustomButton mButtonWarpScale;
	CustomButton mButtonWarpRotate;
	CustomButton mButtonView;

	Slider mSliderRadius;
	Slider mSliderZoom;

	LanguageClient mTextRadius;
	LanguageClient mTextZoom;

	Vector2 mCircleCenter;
	Mode mMode;
	
	/// <summary>
	/// An array stored here is not edited afterward, because OnPointerDown moves the current array
	/// to mVerticesBefore and edits a clone.
	/// </summary>
	OperationHistory<Vector3[]> mHistoryList;

	Texture2D mTextureOriginal;
	RenderTexture mRenderTextureDisplay;
	
	Material mMaterialGrid2D;
	Grid2D mGrid;
	Mesh mMesh;
	/// <summary>
	/// Image-space press point. Warp centres on it and only moves vertices whose pre-drag position
	/// lies within the radius of it.
	/// </summary>
	Vector2 mWarpCenter;
	/// <summary>
	/// Vertex state at press time. Every frame warps from this, so the result depends only on the
	/// press and current mouse positions and does not accumulate frame to frame.
	/// </summary>
	Vector3[] mVerticesBefore;
	Vector3[] mVerticesCurrent;
	/// <summary>
	/// True from a press in a warp tool until release. A tool change clears it, and then the
	/// release adds no history entry.
	/// </summary>
	bool mIsWarpping = false;
	
	void Start () 
	{
		Transform window = transform.Find("Window");
		Transform titleBar = window.Find("TitleBar");
		Transform content = window.Find("Content");
		Transform topBar = content.Find("TopBar");
		Transform bottomBar = content.Find("BottomBar");
		Transform view = content.Find("View");

		mRectTransformBottomBar = bottomBar.GetComponent<RectTransform>();
		mObjectZoomBar = bottomBar.Find("ZoomBar").gameObject;
		mObjectRadiusBar = bottomBar.Find("RadiusBar").gameObject;

		mImageView = view.GetComponent<FreeImageView>();
		mImageView.mOnPointerDown = OnPointerDown;
		mImageView.mOnPointerUp = OnPointerUp;

		mUICircle = view.Find("Circle").GetComponent<UICircle>();

		mSliderRadius = mObjectRadiusBar.transform.Find("Slider").GetComponent<Slider>();
		mSliderZoom = mObjectZoomBar.transform.Find("Slider").GetComponent<Slider>();
		mTextRadius = mObjectRadiusBar.transform.Find("Text").GetComponent<LanguageClient>();
		mTextZoom = mObjectZoomBar.transform.Find("Text").GetComponent<LanguageClient>();

		mButtonClose = titleBar.Find("ButtonClose").GetComponent<Button>();
		mButtonReset = topBar.Find("ButtonReset").GetComponent<CustomButton>();
		mButtonUndo = topBar.Find("ButtonUndo").GetComponent<CustomButton>();
		mButtonRedo = topBar.Find("ButtonRedo").GetComponent<CustomButton>();
		mButtonOk = topBar.Find("ButtonOk").GetComponent<CustomButton>();
		mButtonWarpMove = topBar.Find("ButtonWarpMove").GetComponent<CustomButton>();
		mButtonWarpScale = topBar.Find("ButtonWarpScale").GetComponent<CustomButton>();
		mButtonWarpRotate = topBar.Find("ButtonWarpRotate").GetComponent<CustomButton>();
		mButtonView = topBar.Find("ButtonView").GetComponent<CustomButton>();

		mButtonClose.onClick.AddListener(OnButtonCancelPressed);
		mButtonReset.onClick.AddListener(OnButtonResetPressed);
		mButtonUndo.onClick.AddListener(OnButtonUndoPressed);
		mButtonRedo.onClick.AddListener(OnButtonRedoPressed);
		mButtonOk.onClick.AddListener(OnButtonOkPressed);

		mButtonWarpMove.onClick.AddListener(OnButtonWarpMovePressed);
		mButtonWarpScale.onClick.AddListener(OnButtonWarpScalePressed);
		mButtonWarpRotate.onClick.AddListener(OnButtonWarpRotatePressed);
		mButtonView.onClick.AddListener(OnButtonViewPressed);

		mMode = Mode.None;
		mHistoryList = new OperationHistory<Vector3[]>(5);

		mMaterialGrid2D = Resources.Load<Material>("SceneCircleWarp/SceneCircleWarpGrid2D");

		SetTexture(App.Instance().mHistoryList.Current());
	}

	void Update()
	{
		if (mMode == Mode.View)
		{
			// Compares at whole-percent resolution so the slider is only written when gestures
			// really changed the zoom. Writing it fires OnSliderZoomValueChanged with the current
			// scale, which gives a factor of 1 and leaves the position unchanged.
			int zoom = Mathf.RoundToInt(mSliderZoom.value * 100.0f);
			int scale = Mathf.RoundToInt(mImageView.GetImageScale() * 100.0f);
			if (zoom != scale)
			{
				mSliderZoom.value = mImageView.GetImageScale();
			}
		}

		if (mIsWarpping)
		{
			Vector2 pointMouse = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			Warp(pointMouse, mVerticesBefore, mVerticesCurrent);
			mMesh.vertices = mVerticesCurrent;

			PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		}

		// The circle is hidden as soon as the left button is up, whether a press or the radius
		// slider showed it.
		if (!Input.GetMouseButton(0))
		{
			if (mUICircle.IsShowing())
			{
				mUICircle.HideCircle();
			}
		}

		mUICircle.mGraphicScale = mImageView.GetImageScale();
	}
	
	public void SetTexture(Texture2D texture)
	{
		mGrid = new Grid2D(100, 100, texture.width, texture.height);

		mMesh = new Mesh();
		mMesh.vertices = mGrid.mVertices;
		mMesh.uv = mGrid.mUvs;
		mMesh.triangles = mGrid.mTriangles;
		// Marked dynamic because a drag replaces the vertices every frame.
		mMesh.MarkDynamic();
		// A separate copy becomes the first history entry, so warps never touch mGrid.mVertices.
		mVerticesCurrent = mGrid.mVertices.Clone() as Vector3[];

		mTextureOriginal = texture;
		mRenderTextureDisplay = new RenderTexture(mTextureOriginal.width, mTextureOriginal.height, 0, RenderTextureFormat.ARGB32);
		mRenderTextureDisplay.DiscardContents();
		// The display starts as a plain copy, which matches the undeformed mesh.
		Graphics.Blit(mTextureOriginal, mRenderTextureDisplay);

		mImageView.SetImageTexture(mRenderTextureDisplay, 30.0f);

		mHistoryList.Clear();
		mHistoryList.Add(mVerticesCurrent);
		UpdateUIStates();

		// The listener is attached before the value is set, so setting the value updates the label
		// and shows the circle. For an 800x600 texture the range is 5 to 800 and the start value
		// is 150.
		mSliderRadius.onValueChanged.AddListener(OnSliderRadiusValueChanged);

		mSliderRadius.minValue = 5.0f;
		mSliderRadius.maxValue = Mathf.Max(texture.width, texture.height);
		mSliderRadius.value = Mathf.Min(texture.width, texture.height) * 0.25f;

		mSliderZoom.minValue = mImageView.GetImageMinScale();
		mSliderZoom.maxValue = 10.0f;
		mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);

		mIsWarpping = false;

		// mMode starts as None, so on the first call this really switches to Move and lays out the
		// bars.
		OnButtonWarpMovePressed();
	}

	public void OnButtonCancelPressed()
	{
		SceneManager.LoadScene("SceneMain");
	}

	public void OnButtonOkPressed()
	{
		// ReadPixels copies from the active render texture, so the display target is made active
		// for the read and reset afterward.
		RenderTexture.active = mRenderTextureDisplay;
		Texture2D textureTemp = new Texture2D(mRenderTextureDisplay.width, mRenderTextureDisplay.height, TextureFormat.ARGB32, false);
		textureTemp.wrapMode = TextureWrapMode.Clamp;
		textureTemp.ReadPixels(new Rect(0, 0, mRenderTextureDisplay.width, mRenderTextureDisplay.height), 0, 0);
		textureTemp.Apply();
		RenderTexture.active = null;

		App.Instance().AddHistory(textureTemp);
		SceneManager.LoadScene("SceneMain");
	}

	public void OnButtonResetPressed() 
	{
		// Undo, Redo and Reset all follow the same steps: take the history array, put it on the
		// mesh, redraw from the untouched source, then refresh the buttons.
		mVerticesCurrent = mHistoryList.Reset();
		mMesh.vertices = mVerticesCurrent;
		
		PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);
		
		UpdateUIStates();
	}
	
	public void OnButtonUndoPressed() 
	{
		mVerticesCurrent = mHistoryList.Undo();
		mMesh.vertices = mVerticesCurrent;

		PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);

		UpdateUIStates();
	}
	
	public void OnButtonRedoPressed()
	{
		mVerticesCurrent = mHistoryList.Redo();
		mMesh.vertices = mVerticesCurrent;
		
		PNImageEffect.Blit(mTextureOriginal, mRenderTextureDisplay, mMesh, mMaterialGrid2D);

		UpdateUIStates();
	}

	public void OnButtonWarpMovePressed()
	{
		// Pressing the tool that is already active does nothing, so an ongoing drag is not
		// cancelled.
		if (mMode == Mode.Move)
		{
			return;
		}

		mMode = Mode.Move;

		OnToolModeChanged();
	}

	public void OnButtonWarpRotatePressed()
	{
		if (mMode == Mode.Rotate)
		{
			return;
		}
		
		mMode = Mode.Rotate;
		
		OnToolModeChanged();
	}

	public void OnButtonWarpScalePressed()
	{
		if (mMode == Mode.Scale)
		{
			return;
		}
		
		mMode = Mode.Scale;
		
		OnToolModeChanged();
	}

	public void OnButtonViewPressed()
	{
		if (mMode == Mode.View)
		{
			return;
		}
		
		mMode = Mode.View;
		
		OnToolModeChanged();
	}

	public void OnSliderRadiusValueChanged(float value)
	{
		mTextRadius.SetStringFormatArgs((int)value);

		mUICircle.mRadius = value;
		// The circle appears at the view centre so the new radius is visible while sliding.
		mUICircle.ShowCircle(mImageView.mRectTransformView.rect.size * 0.5f);
	}

	public void OnSliderZoomValueChanged(float value)
	{
		mTextZoom.SetStringFormatArgs((int)(value * 100.0f));

		Vector2 imagePosition = mImageView.GetImagePosition();
		float imageScale = mImageView.GetImageScale();

		// Zooms about the view centre. For example, with centre (400,300), position (100,100) and
		// zoom going from 1 to 2, the new position is (-200,-100), and the image point under the
		// centre stays put.
		float scale = value / imageScale;
		Vector2 center = mImageView.mRectTransformView.rect.size * 0.5f;

		mImageView.SetImageScale(value);
		mImageView.SetImagePosition(center - (center - imagePosition) * scale);
		mImageView.UpateAdjust();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Only the warp tools start a drag; in View mode the pointer belongs to free pan and zoom.
		if (mMode == Mode.Move || mMode == Mode.Rotate || mMode == Mode.Scale)
		{
			Vector2 pointMouse = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			mWarpCenter = pointMouse;

			// The previous array becomes the read-only snapshot, and a fresh clone receives the
			// edits.
			mVerticesBefore = mVerticesCurrent;
			mVerticesCurrent = mVerticesBefore.Clone() as Vector3[];

			mIsWarpping = true;

			// The circle is placed in view coordinates, while the warp centre uses image
			// coordinates.
			Vector2 point = mImageView.ScreenPositionToViewPosition(Input.mousePosition);
			mUICircle.ShowCircle(point);
		}
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		if (mIsWarpping)
		{
			if (mMode == Mode.Move || mMode == Mode.Rotate || mMode == Mode.Scale)
			{
				mIsWarpping = false;

				mHistoryList.Add(mVerticesCurrent);

				UpdateUIStates();
			}
		}
	}
	
	void OnToolModeChanged()
	{
		mButtonWarpMove.SetIsSelected(mMode == Mode.Move);
		mButtonWarpRotate.SetIsSelected(mMode == Mode.Rotate);
		mButtonWarpScale.SetIsSelected(mMode == Mode.Scale);
		mButtonView.SetIsSelected(mMode == Mode.View);
		// Free view is on only in View mode, so drags there pan and zoom instead of warping.
		mImageView.mIsEnabledFreeView = (mMode == Mode.View);

		bool isZoomActived = mMode == Mode.View;
		bool isRadiusActived = !(mMode == Mode.View);

		if (mObjectZoomBar.activeSelf != isZoomActived)
		{
			mObjectZoomBar.SetActive(isZoomActived);
		}

		if (mObjectRadiusBar.activeSelf != isRadiusActived)
		{
			mObjectRadiusBar.SetActive(isRadiusActived);
		}

		// Fixed bar heights inset the view rect between the top and bottom bars.
		float topBarHeight = 128.0f;
		float bottomBarHeight = 54.0f;

		mImageView.mRectTransformView.offsetMin = new Vector2(0.0f, bottomBarHeight);
		mImageView.mRectTransformView.offsetMax = new Vector2(0.0f, -topBarHeight);

		mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, bottomBarHeight);

		mIsWarpping = false;
	}

	void UpdateUIStates()
	{
		bool hasRedo = mHistoryList.CanRedo();
		bool hasUndo = mHistoryList.CanUndo();
		bool hasReset = mHistoryList.CanReset();
		// Ok is enabled only once the history pointer has moved past the first, unwarped entry.
		bool hasOk = mHistoryList.GetCurrentPointer() > 0;
		
		if (mButtonUndo.interactable != hasUndo)
		{
			mButtonUndo.interactable = hasUndo;
		}
		
		if (mButtonRedo.interactable != hasRedo)
		{
			mButtonRedo.interactable = hasRedo;
		}
		
		if (mButtonReset.interactable != hasReset)
		{
			mButtonReset.interactable = hasReset;
		}
		
		if (mButtonOk.interactable != hasOk)
		{
			mButtonOk.interactable = hasOk;
		}
	}

	/// <summary>
	/// For each interior vertex whose pre-drag position is within the slider radius of mWarpCenter,
	/// this writes the tool's result into verticesAfter. Other vertices keep the values
	/// verticesAfter already holds, which come from the clone made at press time. For example, with
	/// radius 150, a vertex 100 away moves and one 200 away does not.
	/// </summary>
	void Warp(Vector2 mouse, Vector3[] verticesBefore, Vector3[] verticesAfter)
	{
		float radius = mSliderRadius.value;
		
		for (int y = 0; y < mGrid.mVertexCountY; ++y)
		{
			for (int x = 0; x < mGrid.mVertexCountX; ++x)
			{
				// Vertices at index 0 and at the grid count on either axis form the outline, so
				// skipping them pins the image edges.
				if (x == 0 || y == 0 || x == mGrid.mGridCountX || y == mGrid.mGridCountY)
				{
					continue;
				}
				
				Vector2 position = verticesBefore[mGrid.VertexIndex(x, y)];
				float distance = Vector2.Distance(mWarpCenter, position);
				
				if (distance < radius)
				{
					if (mMode == Mode.Move)
					{
						position = PNWarpper.WarpMove2(mWarpCenter, mouse, radius, position);
					}
					
					if (mMode == Mode.Scale)
					{
						position = PNWarpper.WarpScale(mWarpCenter, mouse, radius, position);
					}
					
					if (mMode == Mode.Rotate)
					{
						position = PNWarpper.WarpRotate(mWarpCenter, mouse, radius, position);
					}
					
					// mMode is fixed during the loop, so exactly one of the three tool branches
					// above has run before this write.
					verticesAfter[mGrid.VertexIndex(x, y)] = position;
				}
			}
		}
	}
}
