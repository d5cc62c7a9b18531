/*
 * Lets the user draw and edit Catmull-Rom splines on top of an image shown in a FreeImageView,
 * switching between New, Select, Edit and View tools. All splines live in the static list sCurves.
 * RecreateCurves keeps one UICurve child per spline under a "Curves" object, matched by index, and
 * SelectCurve recolors those children. The image view's pointer callbacks call OnPointerDown,
 * OnDrag and OnPointerUp, which branch on mMode, change the selected spline, call Refresh on it,
 * and then redraw. SelectCurve relies on RecreateCurves having already created enough children for
 * the current sCurves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class SceneCurveEdit : MonoBehaviour
{
	// 编辑模式
	enum Mode
	{
		New,		//新建
		Select, 	//选择
		Edit, 		//编辑
		View, 		//预览
		None,
	}
	//线条
	private static List<CatmullRomSpline> sCurves = new List<CatmullRomSpline>();
	public delegate void OnSceneUnload();
	/// <summary>
	/// Called right after the scene unload is requested in OnButtonOkPressed.
	/// </summary>
	public static OnSceneUnload mOnSceneUnload = null;

	// 自定义组件
	private FreeImageView mImageView;
	//UI
	private GameObject mObjectZoomBar;
	private RectTransform mRectTransformBottomBar;
	private Button mButtonClose;
	private CustomButton mButtonNew;
	private CustomButton mButtonSelect;
	private CustomButton mButtonEdit;
	private CustomButton mButtonDelete;
	private CustomButton mButtonView;
	private CustomButton mButtonOk;
	private Slider mSliderZoom;
	private LanguageClient mTextZoom;

	//属性
	private CatmullRomSpline mSelectedCurve;
	/// <summary>
	/// Index of the node grabbed on pointer down in Edit mode, or -1 for none. OnDrag moves that
	/// node and OnPointerUp consumes the index and resets it.
	/// </summary>
	private int mSelectedInputPointIndex;
	private Mode mMode;
	/// <summary>
	/// Hit radius passed to PNMath.PointOnCurveType. It is measured in the same image coordinates
	/// as the pointer positions.
	/// </summary>
	const float mPointerDistance = 20;

	// 启动时
	void Start()
	{
		//查找控件
		Transform trans_window = this.transform.Find("Window");
		Transform trans_titlebar = trans_window.Find("TitleBar");
		Transform trans_content = trans_window.Find("Content");
		Transform trans_topbar = trans_content.Find("TopBar");
		Transform trans_bottombar = trans_content.Find("BottomBar");
		Transform trans_view = trans_content.Find("View");
		mObjectZoomBar = trans_bottombar.Find("ZoomBar").gameObject;
		mRectTransformBottomBar = trans_bottombar.GetComponent<RectTransform>();
		mImageView = trans_view.GetComponent<FreeImageView>();
		mImageView.mOnDrag = OnDrag;
		mImageView.mOnPointerDown = OnPointerDown;
		mImageView.mOnPointerUp = OnPointerUp;
		mImageView.mOnImageScaleChanged = OnImageScaleChanged;
		mButtonClose = trans_titlebar.Find("ButtonClose").GetComponent<Button>();
		mButtonOk = trans_topbar.Find("ButtonOk").GetComponent<CustomButton>();
		mButtonNew = trans_topbar.Find("ButtonNew").GetComponent<CustomButton>();
		mButtonSelect = trans_topbar.Find("ButtonSelect").GetComponent<CustomButton>();
		mButtonEdit = trans_topbar.Find("ButtonEdit").GetComponent<CustomButton>();
		mButtonDelete = trans_topbar.Find("ButtonDelete").GetComponent<CustomButton>();
		mButtonView = trans_topbar.Find("ButtonView").GetComponent<CustomButton>();
		//添加事件	
		mButtonClose.onClick.AddListener(OnButtonOkPressed);
		mButtonNew.onClick.AddListener(OnButtonNewPressed);
		mButtonSelect.onClick.AddListener(OnButtonSelectPressed);
		mButtonEdit.onClick.AddListener(OnButtonEditPressed);
		mButtonDelete.onClick.AddListener(OnButtonDeletePressed);
		mButtonView.onClick.AddListener(OnButtonViewPressed);
		mButtonOk.onClick.AddListener(OnButtonOkPressed);
		mSliderZoom = trans_bottombar.Find("ZoomBar").Find("Slider").GetComponent<Slider>();
		mTextZoom = trans_bottombar.Find("ZoomBar").Find("Text").GetComponent<LanguageClient>();
		// 初始化
		mSelectedCurve = null;
		mSelectedInputPointIndex = -1;
		mMode = Mode.None;
		
		// 初始化图片
		SetTexture(App.Instance().mHistoryList.Current());
	}

	// 每帧调用
	void Update()
	{
		// The slider follows the image scale only in View mode. Both values are compared as
		// rounded percentages: a slider at 1.234 gives 123 and a scale of 1.236 gives 124, so they
		// differ and the slider is reset. Tiny float drift below one percent is ignored.
		if(mMode == Mode.View)
		{
			//更新ZoomBar
			int value = Mathf.RoundToInt(mSliderZoom.value * 100);
			int imageScale = Mathf.RoundToInt(mImageView.GetImageScale() * 100);
			if(value != imageScale)
			{
				mSliderZoom.value = mImageView.GetImageScale();
			}
		}
	}

	// 设置图片纹理
	void SetTexture(Texture2D texture)
	{
		// 设置
		mImageView.SetImageTexture(texture, 30);
		//-zoom slider
		mSliderZoom.minValue = mImageView.GetImageMinScale();
		// The upper zoom limit is 10, shown as 1000%.
		mSliderZoom.maxValue = 10.0f;
		mSliderZoom.onValueChanged.AddListener(OnSliderZoomValueChanged);
		//-regenerate curves
		RecreateCurves(mImageView);
		//-ui
		UpdateUIStates();
		//-new
		OnButtonNewPressed();

		
	}

	// 按下时，判断视图
	void OnPointerDown(PointerEventData eventData)
	{
		// 获取鼠标在图片上的相对位置
		Vector2 pos = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
		// In New mode a click starts a one-point spline, selects it and switches to Edit, so the
		// following clicks add nodes to it.
		if (mMode == Mode.New)
		{
			// 开始绘制曲线
			CatmullRomSpline spline = new CatmullRomSpline();
			spline.mInputPoints.Add(pos);
			spline.Refresh();
			// 添加和更新曲线
			sCurves.Add(spline);
			mSelectedCurve = spline;
			// 更新
			RecreateCurves(mImageView);
			SelectCurve(mImageView, spline, true);
			// 更新ui
			UpdateUIStates();
			//切换模式
			OnButtonEditPressed();
		}
		else if(mMode == Mode.Edit)
		{
			if(mSelectedCurve != null)
			{
				//编辑器
				CatmullRomSpline spline = mSelectedCurve;
				int pointIndex = -1;
				// Type 0 appends the point to the end of the spline. Type 1 inserts it after the
				// segment's starting input point. Type 2 only records the node index; moving,
				// removing or closing happens later in OnDrag or OnPointerUp.
				int pointType = PNMath.PointOnCurveType(spline, pos, mPointerDistance, out pointIndex);
				if(pointType == 0)
				{
					// 添加结点
					spline.mInputPoints.Add(pos);
				}
				else if(pointType == 1)
				{
					// 插入结点
					int startInputPointIndex = PNMath.GetStartInputPointIndex(spline, pointIndex);
					// Inserting at start index + 1 places the new node between the two input
					// points that bound the hit segment.
					spline.mInputPoints.Insert(startInputPointIndex + 1, pos);
				}
				else if(pointType == 2)
				{
					// 选中结点
					mSelectedInputPointIndex = pointIndex;
				}
				// 重新划分
				spline.Refresh();
				// 重绘曲线，并选中
				RecreateCurves(mImageView);
				SelectCurve(mImageView, spline, true);
			}
		}
		else if(mMode == Mode.Select)
		{
			//编辑器
			CatmullRomSpline spline = CheakSelectCurve(pos);
			mSelectedCurve = spline;
			// 重绘曲线，并选中
			SelectCurve(mImageView, spline);
			//ui
			UpdateUIStates();
		}
	}

	// 拖动时
	void OnDrag(PointerEventData eventData)
	{
		if(mMode == Mode.Edit)
		{
			// While the pointer is outside the view, the drag is ignored and the node keeps its
			// last position.
			if(!mImageView.IsScreenPositionInView(Input.mousePosition))
			{
				return;
			}
			//图片上的坐标
			Vector2 point = mImageView.ScreenPositionToImagePosition(Input.mousePosition);
			//选中的曲线
			if(mSelectedCurve != null)
			{
				CatmullRomSpline spline = mSelectedCurve;
				//移动输入点
				if(mSelectedInputPointIndex >= 0 && mSelectedInputPointIndex < spline.mInputPoints.Count)
				{
					// 移动结点
					spline.mInputPoints[mSelectedInputPointIndex] = point;
					// 更新曲线
					spline.Refresh();
					// 重绘曲线，并选中
					RecreateCurves(mImageView);
					SelectCurve(mImageView, spline, true);
				}
			}
		}
	}

	// 抬起时
	void OnPointerUp(PointerEventData eventData)
	{
		if(mMode == Mode.Edit)
		{
			if(mSelectedCurve != null)
			{
				CatmullRomSpline spline = mSelectedCurve;
				bool isRemoved = false;
				if(mSelectedInputPointIndex >= 0 && mSelectedInputPointIndex < spline.mInputPoints.Count)
				{
					// Acts only on a click without a drag. Clicking node 0 of a spline with at
					// least 3 nodes toggles whether it is closed. Any other node click removes
					// that node; with 2 nodes, clicking node 0 removes it and leaves 1.
					if(!eventData.dragging)
					{
						//-移除了点，先移除结点，并
						if(mSelectedInputPointIndex == 0 && spline.mInputPoints.Count >= 3)
						{
							//闭合
							spline.mIsClosed = !spline.mIsClosed;
						}
						else
						{
							//移除
							spline.mInputPoints.RemoveAt(mSelectedInputPointIndex);
						}
						//-如果没有结点了
						if(spline.mInputPoints.Count <= 0)
						{
							sCurves.Remove(spline);
							mSelectedCurve = null;
							isRemoved = true;
						}
						else
						{
							spline.Refresh();
						}
					}
				}
				// Reset even when nothing was grabbed, so the next drag cannot move a stale node.
				mSelectedInputPointIndex = -1;
				// 更新曲线
				RecreateCurves(mImageView);
				if(isRemoved)
				{
					UpdateUIStates();
					OnButtonNewPressed();
				}
				else
				{
					SelectCurve(mImageView, spline, true);
				}
			}
		}
	}

	//缩放时
	void OnImageScaleChanged(float scale)
	{
		// Line widths depend on the image scale, so each curve is marked for re-meshing. This only
		// happens while the child count matches the spline count.
		Transform trans_curves = mImageView.mRectTransformImage.Find("Curves");
		if(trans_curves == null)
		{
			return;
		}
		int n = sCurves.Count;
		int curveChildCount = trans_curves.childCount;
		if(n == curveChildCount)
		{
			for(int i = 0; i < n; ++i)
			{
				UICurve uiCurve = trans_curves.GetChild(i).GetComponent<UICurve>();
				uiCurve.SetVerticesDirty();
			}
		}
	}

	// 按钮事件
	void OnButtonOkPressed()
	{
		SceneManager.UnloadSceneAsync("SceneCurveEdit");
		if(mOnSceneUnload != null)
		{
			mOnSceneUnload();
		}
	}
	void OnButtonNewPressed()
	{
		// Returns early when already in New mode, so a repeated press does not re-run the
		// deselection.
		if (mMode == Mode.New)
		{
			return;
		}
		mMode = Mode.New;
		// 取消选中
		mSelectedCurve = null;
		// Passing null turns every curve blue and hides all nodes.
		SelectCurve(mImageView, null);
		OnToolModeChanged();
	}
	void OnButtonSelectPressed()
	{
		// Selecting keeps the current spline highlighted but hides its nodes. Edit mode shows
		// them.
		if (mMode == Mode.Select)
		{
			return;
		}
		mMode = Mode.Select;
		// 选中
		SelectCurve(mImageView, mSelectedCurve);
		OnToolModeChanged();
	}
	void OnButtonEditPressed()
	{
		if (mMode == Mode.Edit)
		{
			return;
		}
		mMode = Mode.Edit;
		// 选中
		SelectCurve(mImageView, mSelectedCurve, true);
		OnToolModeChanged();
	}
	void OnButtonDeletePressed()
	{
		// Delete does nothing without a selection. After deleting, the tool returns to New mode.
		if (mSelectedCurve != null)
		{
			// 删除曲线
			CatmullRomSpline spline = mSelectedCurve;
			sCurves.Remove(spline);
			mSelectedCurve = null;
			// 重绘曲线
			RecreateCurves(mImageView);
			// 更新ui
			UpdateUIStates();
			//切换模式
			OnButtonNewPressed();
		}
	}
	void OnButtonViewPressed()
	{
		if (mMode == Mode.View)
		{
			return;
		}
		mMode = Mode.View;
		OnToolModeChanged();
	}

	// ZoomBar
	void OnSliderZoomValueChanged(float value)
	{
		// The label shows the zoom as a whole percentage, e.g. 1.5 becomes 150.
		mTextZoom.SetStringFormatArgs((int)(value * 100));
		//view
		Vector2 imagePosition = mImageView.GetImagePosition();
		float imageScale = mImageView.GetImageScale();
		// 改变缩放
		float scale = value / imageScale;
		Vector2 center = mImageView.mRectTransformView.rect.size * 0.5f;
		// 重新设定缩放
		mImageView.SetImageScale(value);
		// 重新设定位置
		mImageView.SetImagePosition(center - (center - imagePosition) * scale);
		mImageView.UpateAdjust();
	}
	// 工具模式改变
	void OnToolModeChanged()
	{
		mButtonNew.SetIsSelected(mMode == Mode.New);
		mButtonEdit.SetIsSelected(mMode == Mode.Edit);
		mButtonSelect.SetIsSelected(mMode == Mode.Select);
		mButtonView.SetIsSelected(mMode == Mode.View);
		// Free panning and zooming of the image is allowed only in View mode.
		mImageView.mIsEnabledFreeView = mMode == Mode.View;
		bool isShowZoomBar = (mMode == Mode.View);
		if(mObjectZoomBar.activeSelf != isShowZoomBar)
		{
			mObjectZoomBar.SetActive(isShowZoomBar);
		}
		// The view fills the space below a 64-unit top bar. A 54-unit bottom bar for the zoom
		// slider is reserved only in View mode.
		float topBarHeight = 64;
		float bottomBarHeight = 0;
		if(mMode == Mode.View)
		{
			bottomBarHeight = 54;
		}
		mImageView.mRectTransformView.offsetMin = new Vector2(0,  bottomBarHeight);
		mImageView.mRectTransformView.offsetMax = new Vector2(0, -topBarHeight);
		mRectTransformBottomBar.sizeDelta = new Vector2(mRectTransformBottomBar.sizeDelta.x, bottomBarHeight);
	}
	// 更新UI状态
	void UpdateUIStates()
	{
		bool isNewEnable = true;
		// Select needs at least one spline. Edit and Delete need a selected spline. New and View
		// are always enabled.
		bool isSelectEnable = sCurves.Count > 0;
		bool isSelectAndEditEnable = (mSelectedCurve != null);
		bool isDeleteEnable = (mSelectedCurve != null);
		bool isViewEnable = true;
		if(mButtonNew.interactable != isNewEnable)
		{
			mButtonNew.interactable = isNewEnable;
		}
		if(mButtonSelect.interactable != isSelectEnable)
		{
			mButtonSelect.interactable = isSelectEnable;
		}
		if(mButtonEdit.interactable != isSelectAndEditEnable)
		{
			mButtonEdit.interactable = isSelectAndEditEnable;
		}
		if(mButtonDelete.interactable != isDeleteEnable)
		{
			mButtonDelete.interactable = isDeleteEnable;
		}
		if(mButtonView.interactable != isViewEnable)
		{
			mButtonView.interactable = isViewEnable;
		}
	}

	// 静态方法
	// 根据线条，重新生成曲线
	public static void RecreateCurves(FreeImageView imageView)
	{
		//-Curves
		Transform trans_curves = imageView.mRectTransformImage.Find("Curves");
		if(trans_curves == null)
		{
			// The container is created on first use from Resources and named "Curves", so later
			// Find calls return it.
			GameObject prefab = Resources.Load<GameObject>("SceneCurveEdit/Curves");
			GameObject clone = GameObject.Instantiate(prefab, imageView.mRectTransformImage);
			clone.name = "Curves";
			trans_curves = clone.transform;
		}
		//-Curve
		int n = sCurves.Count;
		int curveChildCount = trans_curves.childCount;
		// A positive difference means surplus children, which are destroyed from index 0.
		// DestroyImmediate updates childCount at once. A negative difference adds that many new
		// Curve instances; for example, 1 child and 3 splines adds 2.
		int number = curveChildCount - n;
		for (; number > 0; --number)
		{
			GameObject.DestroyImmediate(trans_curves.GetChild(0).gameObject);
		}
		for (; number < 0; ++number)
		{
			GameObject prefab = Resources.Load<GameObject>("SceneCurveEdit/Curve");
			GameObject.Instantiate(prefab, trans_curves);
		}
		//-更新样式
		for (int i = 0; i < n; ++i)
		{
			UICurve uiCurve = trans_curves.GetChild(i).GetComponent<UICurve>();
			uiCurve.mCurve = sCurves[i];
			uiCurve.mImageView = imageView;
			uiCurve.mIsShowNode = false;
			uiCurve.SetVerticesDirty();
		}
	}
	// 显示或者隐藏曲线
	public static void ShowCurves(FreeImageView imageView, bool isShow)
	{
		//-Curves
		Transform trans_curves = imageView.mRectTransformImage.Find("Curves");
		// Does nothing if the container has not been created yet.
		if(trans_curves == null)
		{
			return;
		}
		if(trans_curves.gameObject.activeSelf != isShow)
		{
			trans_curves.gameObject.SetActive(isShow);
		}
	}
	//选中线条（多个线条时，单个曲线时，设为空，可以取消选中）
	public static void SelectCurve(FreeImageView imageView, CatmullRomSpline spline, bool isEdit = false)
	{
		Transform trans_curves = imageView.mRectTransformImage.Find("Curves");
		if(trans_curves == null)
		{
			return;
		}
		// Walks the first sCurves.Count children. The matching spline is drawn red and shows nodes
		// only when isEdit is true; all others are blue.
		int n = sCurves.Count;
		for (int i = 0; i < n; ++i)
		{
			UICurve uiCurve = trans_curves.GetChild(i).GetComponent<UICurve>();
			uiCurve.mCurve = sCurves[i];
			if (spline == sCurves[i])
			{
				uiCurve.mLineColor = Color.red;
				uiCurve.mIsShowNode = isEdit;
			}
			else
			{
				uiCurve.mIsShowNode = false;
				uiCurve.mLineColor = Color.blue;
			}
			uiCurve.SetVerticesDirty();
		}
	}

	// Curves相关
	// 检测选中曲线
	public static CatmullRomSpline CheakSelectCurve(Vector2 mouse)
	{
		int n = sCurves.Count;
		for(int i = 0; i < n; ++i)
		{
			CatmullRomSpline spline = sCurves[i];
			int pointIndex = -1;
			int pointType = PNMath.PointOnCurveType(spline, mouse, mPointerDistance, out pointIndex);
			// A type above 0 means the point is on a segment or a node. The first match in list
			// order wins.
			if(pointType > 0)
			{
				return spline;
			}
		}
		return null;
	}
}
