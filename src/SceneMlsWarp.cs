/*
 * Lets the user place control points on an image, mark some as group points, then drag them to
 * bend the image, and finally adds the result to the app history and returns to the main scene.
 * Start finds the UI parts, hooks the button and image-view callbacks, and loads the texture,
 * which builds a 50 by 50 grid mesh and enters node edit mode. Node edit and group edit change
 * mControlPointsBefore and mControlPointsIsGroup together, so they keep the same length. Entering
 * warp mode copies the before points into mControlPointsAfter and starts a fresh history. Each
 * finished drag stores a copy of the moved points, and UpdateVerticesAndDisplay re-maps every grid
 * vertex and redraws the display texture, which Ok reads back into a new Texture2D.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// MLS 变形场景管理器
/// 实现基于移动最小二乘（Moving Least Squares）算法的图像变形功能
/// </summary>
public class SceneMLSWarp : MonoBehaviour {
    /// <summary>组件引用</summary>
    private FreeImageView mImageView;              // 图像查看器组件
    /// <summary>
    /// Draws the control point markers; its geometry comes from GenerateMesh each time
    /// SetVerticesDirty is called.
    /// </summary>
    private UIGraphic mUIGraphic;                  // UI图形组件
    /// <summary>
    /// Shown only in view mode; OnToolModeChanged toggles it.
    /// </summary>
    private GameObject mObjectZoomBar;            // 缩放栏对象
    private RectTransform mRectTransformBottomBar; // 底部工具栏RectTransform
    private Button mButtonClose;                  // 关闭按钮
    private CustomButton mButtonUndo;             // 撤销按钮
    private CustomButton mButtonRedo;             // 重做按钮
    private CustomButton mButtonReset;            // 重置按钮
    private CustomButton mButtonOk;               // 确认按钮
    private CustomButton mButtonNodeEdit;         // 节点编辑按钮
    private CustomButton mButtonGroupEdit;        // 组编辑按钮
    private CustomButton mButtonWarp;             // 变形按钮
    private CustomButton mButtonView;             // 查看按钮
    private Slider mSliderZoom;                   // 缩放滑块
    private LanguageClient mTextZoom;             // 缩放文本

    /// <summary>当前工作模式</summary>
    private Mode mMode;
    /// <summary>操作历史记录（支持撤销/重做）</summary>
    private OperationHistory<List<Vector2>> mHistoryList;
    /// <summary>Warp模式下的组控制点数量</summary>
    private int mGroupControlPointsCount;
    /// <summary>当前拖拽的控制点索引</summary>
    private int mDrawControlPointIndex = -1;

    /// <summary>控制点显示大小（像素）</summary>
    private const float mControlPointSize = 12f;
    /// <summary>变形网格</summary>
    private Grid2D mGrid;
    /// <summary>网格Mesh</summary>
    private Mesh mMesh;
    /// <summary>网格渲染材质</summary>
    private Material mMaterialGrid2D;

    /// <summary>原始图像纹理</summary>
    private Texture2D mTextureOriginal;
    /// <summary>变形后的显示纹理</summary>
    private RenderTexture mRenderTextureDisplay;

    /// <summary>原始控制点（变形前的参考位置）</summary>
    private List<Vector2> mControlPointsBefore = new List<Vector2>();
    /// <summary>变形后控制点（目标位置）</summary>
    private List<Vector2> mControlPointsAfter = new List<Vector2>();
    /// <summary>控制点组标记</summary>
    private List<bool> mControlPointsIsGroup = new List<bool>();

    /// <summary>
    /// 初始化界面和事件绑定
    /// </summary>
    void Start() {
        // The child names below must match the scene hierarchy. If one is missing, Find returns
        // null and the next access throws.
        Transform windowTrans = transform.Find("Window");

        Transform titlebarTrans = windowTrans.Find("TitleBar");
        Transform contentTrans = windowTrans.Find("Content");
        Transform topbarTrans = contentTrans.Find("TopBar");
        Transform bottombarTrans = contentTrans.Find("BottomBar");
        Transform viewTrans = contentTrans.Find("View");

        this.mObjectZoomBar = bottombarTrans.Find("ZoomBar").gameObject;
        this.mRectTransformBottomBar = bottombarTrans.GetComponent<RectTransform>();

        this.mButtonClose = titlebarTrans.Find("ButtonClose").GetComponent<Button>();
        this.mButtonReset = topbarTrans.Find("ButtonReset").GetComponent<CustomButton>();
        this.mButtonUndo = topbarTrans.Find("ButtonUndo").GetComponent<CustomButton>();
        this.mButtonRedo = topbarTrans.Find("ButtonRedo").GetComponent<CustomButton>();
        this.mButtonOk = topbarTrans.Find("ButtonOk").GetComponent<CustomButton>();
        this.mButtonNodeEdit = topbarTrans.Find("ButtonNodeEdit").GetComponent<CustomButton>();
        this.mButtonGroupEdit = topbarTrans.Find("ButtonGroupEdit").GetComponent<CustomButton>();
        this.mButtonWarp = topbarTrans.Find("ButtonWarp").GetComponent<CustomButton>();
        this.mButtonView = topbarTrans.Find("ButtonView").GetComponent<CustomButton>();

        this.mButtonClose.onClick.AddListener(this.OnButtonCancelPressed);
        this.mButtonReset.onClick.AddListener(this.OnButtonResetPressed);
        this.mButtonUndo.onClick.AddListener(this.OnButtonUndoPressed);
        this.mButtonRedo.onClick.AddListener(this.OnButtonRedoPressed);
        this.mButtonOk.onClick.AddListener(this.OnButtonOkPressed);
        this.mButtonNodeEdit.onClick.AddListener(this.OnButtonNodeEditPressed);
        this.mButtonGroupEdit.onClick.AddListener(this.OnButtonGroupEditPressed);
        this.mButtonWarp.onClick.AddListener(this.OnButtonWarpPressed);
        this.mButtonView.onClick.AddListener(this.OnButtonViewPressed);

        this.mImageView = viewTrans.GetComponent<FreeImageView>();
        // The image view reports input through these delegates, so all editing input arrives at
        // OnPointerDown and the three drag handlers.
        this.mImageView.mOnBeginDrag = this.OnBeginDrag;
        this.mImageView.mOnDrag = this.OnDrag;
        this.mImageView.mOnEndDrag = this.OnEndDrag;
        this.mImageView.mOnPointerDown = this.OnPointerDown;

        this.mUIGraphic = viewTrans.Find("Image").Find("Graphic").GetComponent<UIGraphic>();
        this.mUIGraphic.mGenerateMeshFunction = this.GenerateMesh;

        this.mSliderZoom = this.mObjectZoomBar.transform.Find("Slider").GetComponent<Slider>();
        this.mTextZoom = this.mObjectZoomBar.transform.Find("Text").GetComponent<LanguageClient>();

        this.mHistoryList = new OperationHistory<List<Vector2>>(5);

        this.mMaterialGrid2D = Resources.Load<Material>("SceneMlsWarp/SceneMlsWarp_Grid2D");

        // Mode starts at None so that the switch to node edit inside SetTexture is not skipped by
        // that handler's early return.
        this.mMode = Mode.None;
        this.SetTexture(App.Instance().mHistoryList.Current());
    }

    void Update() {
        if(this.mMode == Mode.View) {
            // Both scales are compared as whole percentages, so the slider is written back only
            // when the view scale moved by about one percent; for example, 1.234 and 1.236 both
            // give 123. The write fires OnSliderZoomValueChanged with a ratio of exactly 1, so the
            // image position stays put and only the percent text refreshes.
            int sliderZoom = Mathf.RoundToInt(this.mSliderZoom.value * 100f);
            int imageZoom = Mathf.RoundToInt(this.mImageView.GetImageScale() * 100f);
            if(sliderZoom != imageZoom) {
                this.mSliderZoom.value = this.mImageView.GetImageScale();
            }
        }
    }

    /// <summary>设置编辑纹理并初始化网格与控制点</summary>
    public void SetTexture(Texture2D texture) {
        this.mTextureOriginal = texture;

        // The display texture matches the source size and starts as a plain copy, so the view
        // shows the unmodified image until a warp is drawn.
        this.mRenderTextureDisplay = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
        this.mRenderTextureDisplay.wrapMode = TextureWrapMode.Repeat;
        Graphics.Blit(texture, this.mRenderTextureDisplay);
        this.mImageView.SetImageTexture(this.mRenderTextureDisplay, 10f);

        this.mGrid = new Grid2D(50, 50, texture.width, texture.height);
        this.mMesh = new Mesh();
        this.mMesh.vertices = this.mGrid.mVertices;
        this.mMesh.uv = this.mGrid.mUvs;
        this.mMesh.triangles = this.mGrid.mTriangles;
        // Marked dynamic because its vertices are rewritten on every drag frame.
        this.mMesh.MarkDynamic();

        // The slider runs from the view's smallest allowed scale up to ten times.
        this.mSliderZoom.minValue= this.mImageView.GetImageMinScale();
        this.mSliderZoom.maxValue = 10;
        this.mSliderZoom.onValueChanged.AddListener(this.OnSliderZoomValueChanged);

        this.mUIGraphic.SetVerticesDirty();

        // Besides setting the mode, this highlights the node edit button and hides the zoom bar.
        this.OnButtonNodeEditPressed();
        this.UpdateButtonStates();
    }

    public void OnButtonCancelPressed() {
        SceneManager.LoadScene("SceneMain");
    }

    public void OnButtonOkPressed() {
        // ReadPixels copies from the active render texture, so the display texture is made active
        // first and the active target is cleared afterwards.
        RenderTexture.active = this.mRenderTextureDisplay;
        Texture2D texture = new Texture2D(this.mRenderTextureDisplay.width, this.mRenderTextureDisplay.height, TextureFormat.ARGB32, false);
        texture.wrapMode = TextureWrapMode.Repeat;
        texture.ReadPixels(new Rect(0, 0, this.mRenderTextureDisplay.width, this.mRenderTextureDisplay.height), 0, 0);
        texture.Apply();
        RenderTexture.active = null;

        App.Instance().AddHistory(texture);
        SceneManager.LoadScene("SceneMain");
    }

    public void OnButtonResetPressed() {
        // Reset, Undo and Redo take a copy of the stored list, so a drag cannot change the history.
        this.mControlPointsAfter = new List<Vector2>(this.mHistoryList.Reset());
        // The restored after points are pushed through the warp, so the image matches the chosen
        // history entry.
        this.UpdateVerticesAndDisplay();
        this.UpdateButtonStates();
        this.mUIGraphic.SetVerticesDirty();
    }

    public void OnButtonUndoPressed() {
        this.mControlPointsAfter = new List<Vector2>(this.mHistoryList.Undo());
        this.UpdateVerticesAndDisplay();
        this.UpdateButtonStates();
        this.mUIGraphic.SetVerticesDirty();
    }
    
    public void OnButtonRedoPressed() {
        this.mControlPointsAfter = new List<Vector2>(this.mHistoryList.Redo());
        this.UpdateVerticesAndDisplay();
        this.UpdateButtonStates();
        this.mUIGraphic.SetVerticesDirty();
    }
    
    public void OnButtonNodeEditPressed() {
        // Pressing the current mode's button again does nothing.
        if(this.mMode == Mode.NodeEdit)  {
            return;
        }

        this.mMode = Mode.NodeEdit;
        this.mUIGraphic.SetVerticesDirty();
        this.OnToolModeChanged();
    }

    public void OnButtonGroupEditPressed() {
        if(this.mMode == Mode.GroupEdit)  {
            return;
        }

        this.mMode = Mode.GroupEdit;
        this.mUIGraphic.SetVerticesDirty();
        this.OnToolModeChanged();
    }

    public void OnButtonWarpPressed() {
        if(this.mMode == Mode.Warp)  {
            return;
        }

        this.mMode = Mode.Warp;
        // Warp starts from the identity: every after point equals its before point, so the grid is
        // unchanged until a point moves. Any earlier warp is discarded. Group points are counted
        // here, because two or more of them disable dragging.
        this.mGroupControlPointsCount = 0;
        this.mControlPointsAfter.Clear();
        for(int i=0; i<this.mControlPointsBefore.Count; i++) {
            this.mControlPointsAfter.Add(this.mControlPointsBefore[i]);
            if(this.mControlPointsIsGroup[i]) {
                this.mGroupControlPointsCount++;
            }
        }
        // The history is cleared and seeded with the unmoved layout, which becomes its first
        // entry.
        this.mHistoryList.Clear();
        this.Backup(this.mControlPointsAfter);
        this.mUIGraphic.SetVerticesDirty();
        this.OnToolModeChanged();
    }

    public void OnButtonViewPressed() {
        if(this.mMode == Mode.View)  {
            return;
        }

        // No marker redraw is requested here. GenerateMesh draws no markers in view mode.
        this.mMode = Mode.View;
        this.OnToolModeChanged();
    }

    /// <summary>处理缩放滑块值变化事件</summary>
    public void OnSliderZoomValueChanged(float value) {
        // Shows the scale as a percentage, so 1.5 is shown as 150.
        this.mTextZoom.SetStringFormatArgs((int)(value * 100));

        Vector2 imagePosition = this.mImageView.GetImagePosition();
        float imageScale = this.mImageView.GetImageScale();
        // Zooms around the view centre: an image point at offset d from the centre moves to offset
        // d times the ratio. For a centre at (200,150), an image at (100,50) and a scale going
        // from 1 to 2, the ratio is 2 and the new position is (200,150) − (100,100)·2 = (0,−50).
        float deltaRatio = value / imageScale;
        Vector2 pos = this.mImageView.mRectTransformView.rect.size * 0.5f;
        this.mImageView.SetImageScale(value);
        this.mImageView.SetImagePosition(pos - (pos - imagePosition) * deltaRatio);
        this.mImageView.UpateAdjust();
    }

    /// <summary>
    /// 处理指针按下事件
    /// - NodeEdit模式：添加或删除控制点
    /// - GroupEdit模式：切换控制点组标记
    /// </summary>
    public void OnPointerDown(PointerEventData eventData) {
        if(this.mMode == Mode.NodeEdit) {
            // The mouse position is converted into image coordinates, the same space the control
            // points are stored in.
            Vector2 pos = this.mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            float dist = float.MaxValue;
            int currIndex = -1;

            // Linear scan for the nearest point. On ties the lower index wins, because only a
            // strictly smaller distance replaces the current choice.
            for(int i=0; i<this.mControlPointsBefore.Count; i++) {
                float distToPoint = Vector2.Distance(pos, this.mControlPointsBefore[i]);
                if(distToPoint < dist) {
                    dist = distToPoint;
                    currIndex = i;
                }
            }

            float scale = this.mImageView.mRectTransformImage.localScale.x;
            // The hit radius is three marker sizes on screen, converted to image units so it keeps
            // its on-screen size at any zoom. For example, 12·3 at scale 2 gives 18 image units.
            float range = mControlPointSize*3 / scale;
            // A click in range removes the nearest point; otherwise a new non-group point is added
            // at the click. Both lists change at the same index, so their indices keep matching.
            // With no points, currIndex stays -1 and a point is always added.
            if(dist <= range && currIndex >= 0) {
                this.mControlPointsBefore.RemoveAt(currIndex);
                this.mControlPointsIsGroup.RemoveAt(currIndex);
            } else {
                this.mControlPointsBefore.Add(pos);
                this.mControlPointsIsGroup.Add(false);
            }
            // The warp steps were made for the points as they were, so they are dropped.
            this.mHistoryList.Clear();
            this.UpdateButtonStates();

            this.mUIGraphic.SetVerticesDirty();
        }

        if(this.mMode == Mode.GroupEdit) {
            Vector2 pos = this.mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            float dist = float.MaxValue;
            int currIndex = -1;

            for(int i=0; i<this.mControlPointsBefore.Count; i++) {
                float distToPoint = Vector2.Distance(pos, this.mControlPointsBefore[i]);
                if(distToPoint < dist) {
                    dist = distToPoint;
                    currIndex = i;
                }
            }

            float scale = this.mImageView.mRectTransformImage.localScale.x;
            float range = mControlPointSize*3 / scale;
            // A click farther than the hit radius from every point changes nothing in group edit.
            if(dist <= range && currIndex >= 0) {
                this.mControlPointsIsGroup[currIndex] = !this.mControlPointsIsGroup[currIndex];
            }

            this.mUIGraphic.SetVerticesDirty();
        }
    }

    /// <summary>处理拖拽开始事件（确定拖拽控制点）</summary>
    public void OnBeginDrag(PointerEventData eventData) {
        if(this.mMode == Mode.Warp) {
            // With two or more group points, dragging is off in warp mode. No point is picked
            // here, and OnDrag and OnEndDrag return early too.
            if(this.mGroupControlPointsCount >= 2) {
                return;
            }

            Vector2 pos = this.mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            float dist = float.MaxValue;
            int currIndex = -1;

            // Searches the after positions, because in warp mode the markers are drawn where the
            // points have moved to.
            for(int i=0; i<this.mControlPointsAfter.Count; i++) {
                float distToPoint = Vector2.Distance(pos, this.mControlPointsAfter[i]);
                if(distToPoint < dist) {
                    dist = distToPoint;
                    currIndex = i;
                }
            }

            float scale = this.mImageView.mRectTransformImage.localScale.x;
            float range = mControlPointSize*3 / scale;
            if(dist <= range && currIndex >= 0) {
                // If nothing is in range, the index keeps its value, which OnEndDrag sets back to
                // -1 after each drag.
                this.mDrawControlPointIndex = currIndex;
            }
        }
    }

    /// <summary>处理拖拽过程事件（实时更新变形）</summary>
    public void OnDrag(PointerEventData eventData) {
        if(this.mMode == Mode.Warp) {
            Vector2 pos = this.mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            if(this.mGroupControlPointsCount >= 2) {
                return;
            }

            // Each drag frame moves the chosen point and re-warps the whole grid but stores no
            // history; only the drag end does.
            if(this.mDrawControlPointIndex >= 0 && this.mDrawControlPointIndex < this.mControlPointsAfter.Count) {
                this.mControlPointsAfter[this.mDrawControlPointIndex] = pos;
                this.mUIGraphic.SetVerticesDirty();
                this.UpdateVerticesAndDisplay();
            }
        }
    }

    /// <summary>处理拖拽结束事件（保存历史并结束拖拽）</summary>
    public void OnEndDrag(PointerEventData eventData) {
        if(this.mMode == Mode.Warp) {
            Vector2 pos = this.mImageView.ScreenPositionToImagePosition(Input.mousePosition);
            if(this.mGroupControlPointsCount >= 2) {
                return;
            }

            if(this.mDrawControlPointIndex >= 0 && this.mDrawControlPointIndex < this.mControlPointsAfter.Count) {
                this.mControlPointsAfter[this.mDrawControlPointIndex] = pos;
                // The final position is stored as a new history step, and Backup copies it so
                // later drags cannot alter it.
                this.Backup(this.mControlPointsAfter);
                this.mUIGraphic.SetVerticesDirty();
                this.UpdateVerticesAndDisplay();
                this.UpdateButtonStates();
            }

            // Clearing the index means a later drag that starts away from every point moves
            // nothing.
            this.mDrawControlPointIndex = -1;
        }
    }

    /// <summary>保存当前状态到历史记录</summary>
    private void Backup(List<Vector2> controlPoints) {
        // Copies element by element. Vector2 is a struct, so the stored list shares nothing with
        // the working list.
        List<Vector2> list = new List<Vector2>();
        for(int i=0; i<controlPoints.Count; i++) {
            list.Add(controlPoints[i]);
        }
        this.mHistoryList.Add(list);
    }

    /// <summary>
    /// 根据当前控制点变形网格并更新显示
    /// 对每个网格顶点应用MLS变形算法
    /// </summary>
    private void UpdateVerticesAndDisplay() {
        // Each vertex is computed from its undeformed position, not from the last warped one, so
        // warps never build up: the same before and after points always give the same mesh.
        // VertexIndex takes the Y counter j first.
        for(int i=0; i<this.mGrid.mVertexCountX; i++) {
            for(int j=0; j<this.mGrid.mVertexCountY; j++) {
                Vector2 v = this.mGrid.mVerticesOriginal[this.mGrid.VertexIndex(j, i)];
                this.mGrid.mVertices[this.mGrid.VertexIndex(j, i)] = MLS.Run2(this.mControlPointsBefore, this.mControlPointsAfter, v);
            }
        }

        // The mesh sees the new positions only once the array is assigned back to it.
        this.mMesh.vertices = this.mGrid.mVertices;

        // Redraws the display from the original texture through the deformed mesh, with the grid
        // material, so earlier warps do not stack up in the pixels.
        PNImageEffect.Blit(this.mTextureOriginal, this.mRenderTextureDisplay, this.mMesh, this.mMaterialGrid2D);
    }

    /// <summary>工具模式切换时更新UI</summary>
    private void OnToolModeChanged() {
        // At most one mode button is highlighted, and none while the mode is None.
        this.mButtonGroupEdit.SetIsSelected(this.mMode == Mode.GroupEdit);
        this.mButtonNodeEdit.SetIsSelected(this.mMode == Mode.NodeEdit);
        this.mButtonWarp.SetIsSelected(this.mMode == Mode.Warp);
        this.mButtonView.SetIsSelected(this.mMode == Mode.View);

        // Free pan and zoom are on only in view mode, leaving pointer input to the point editors
        // in the other modes.
        this.mImageView.mIsEnabledFreeView = this.mMode == Mode.View;
        
        bool opened = this.mMode == Mode.View;
        if(this.mObjectZoomBar.activeSelf != opened) {
            this.mObjectZoomBar.SetActive(opened);
        }

        //调整下方栏尺寸
        float height = 0;
        if(this.mMode == Mode.View) {
            // The bottom bar is 54 units high while the zoom bar shows, and 0 otherwise.
            height = 54;
        }
     
        Vector2 size = this.mRectTransformBottomBar.sizeDelta;
        size.y = height;
        this.mRectTransformBottomBar.sizeDelta = size;
    }

    /// <summary>更新按钮可用状态（撤销/重做/重置/确认）</summary>
    private void UpdateButtonStates() {
        bool buttonRedoInteractable = this.mHistoryList.CanRedo();
        bool buttonUndoInteractable = this.mHistoryList.CanUndo();
        bool buttonResetInteractable = this.mHistoryList.CanReset();
        // Ok needs more than one history entry, that is, at least one stored step besides the
        // first.
        bool buttonOkInteractable = this.mHistoryList.Count() > 1;

        // Each property is written only when its value changes.
        if(this.mButtonUndo.interactable != buttonUndoInteractable) {
            this.mButtonUndo.interactable = buttonUndoInteractable;
        }

        if(this.mButtonRedo.interactable != buttonRedoInteractable) {
            this.mButtonRedo.interactable = buttonRedoInteractable;
        }

        if(this.mButtonReset.interactable != buttonResetInteractable) {
            this.mButtonReset.interactable = buttonResetInteractable;
        }

        if(this.mButtonOk.interactable != buttonOkInteractable) {
            this.mButtonOk.interactable = buttonOkInteractable;
        }
    }

    /// <summary>生成控制点的UI渲染网格（红色=组控制点，绿色=普通控制点）</summary>
    private void GenerateMesh(UnityEngine.UI.VertexHelper vertexHelper) {
        // The markers are rebuilt from scratch on every redraw. Before points are drawn in node
        // and group edit, after points in warp, and nothing in view mode or None.
        vertexHelper.Clear();

        // The marker size is divided by the image scale, so markers do not grow or shrink with
        // zoom.
        float imageScale = this.mImageView.GetImageScale();

        if(this.mMode == Mode.NodeEdit) {
            for(int i=0; i<this.mControlPointsBefore.Count; i++) {
                // Red marks group points and green marks the rest; both branches of the size
                // choice give the same value.
                Color color = this.mControlPointsIsGroup[i]? Color.red: Color.green;
                float size = this.mControlPointsIsGroup[i]? mControlPointSize: mControlPointSize;
                UIGraphic.AddPoint(vertexHelper, this.mControlPointsBefore[i], color, size / imageScale);
            }
        } else if(this.mMode == Mode.GroupEdit) {
            for(int i=0; i<this.mControlPointsBefore.Count; i++) {
                Color color = this.mControlPointsIsGroup[i]? Color.red: Color.green;
                float size = this.mControlPointsIsGroup[i]? mControlPointSize: mControlPointSize;
                UIGraphic.AddPoint(vertexHelper, this.mControlPointsBefore[i], color, size / imageScale);
            }
        } else if(this.mMode == Mode.Warp) {
            for(int i=0; i<this.mControlPointsAfter.Count; i++) {
                // The group flags are read with the after-point index, which lines up because
                // entering warp copies exactly one after point per before point.
                Color color = this.mControlPointsIsGroup[i]? Color.red: Color.green;
                float size = this.mControlPointsIsGroup[i]? mControlPointSize: mControlPointSize;
                UIGraphic.AddPoint(vertexHelper, this.mControlPointsAfter[i], color, size / imageScale);
            }
        }
    }

    /// <summary>编辑工具模式枚举</summary>
    private enum Mode {
        NodeEdit,   // 节点编辑：添加/删除控制点
        GroupEdit,  // 组编辑：标记控制点组
        Warp,       // 变形：拖拽控制点变形图像
        View,       // 查看：缩放和平移
        /// <summary>
        /// Only the initial state; no button switches back to it.
        /// </summary>
        None,       // 空闲
    }
}
