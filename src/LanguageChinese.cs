///////////////////////////////////////////////////////////////////////////
public class LanguageChinese : Language
{
	/// <summary>
	/// The constructor is private, so Instance() is the only way to build this table, and all the
	/// AddString calls below run once, on that first build.
	/// </summary>
	private LanguageChinese()
	{
		// App's constructor hands this table to LanguageServer when Application.systemLanguage is
		// Chinese or ChineseSimplified.
		SetName("Chinese");
	//Common
		AddString("CommonS1", "放弃");
		// Each key is a block prefix plus S and a number. A number that is skipped, such as
		// SceneCircleCopyS2 or SceneRegionCloneS3, is simply not added to this table.
		AddString("CommonS2", "重置");
		AddString("CommonS3", "后退一步");
		AddString("CommonS4", "前进一步");
		AddString("CommonS5", "完成");
		AddString("CommonS6", "自由视图");
		// A literal % follows the slot, so the value put into {0} must already be a percentage.
		// For example, 150 reads as 缩放比例：150%.
		AddString("CommonS7", "缩放比例：{0}%");

	//ColorPickerDialog
		AddString("ColorPickerDialogS1", "颜色选择");
		AddString("ColorPickerDialogS2", "红色");
		AddString("ColorPickerDialogS3", "绿色");
		AddString("ColorPickerDialogS4", "蓝色");
		AddString("ColorPickerDialogS5", "透明");
		AddString("ColorPickerDialogS6", "确定");
		AddString("ColorPickerDialogS7", "取消");

	//SceneBlur
		AddString("SceneBlurS1", "模糊强度：{0}%");
		// {0} takes a pixel count, and the unit follows after a space. For example, 12 becomes
		// 模糊半径：12 像素.
		AddString("SceneBlurS2", "模糊半径：{0} 像素");
		AddString("SceneBlurS3", "缩放比例：{0}%");
		AddString("SceneBlurS4", "整图模糊");
		AddString("SceneBlurS5", "区域模糊");

	//SceneCircleCopy
		AddString("SceneCircleCopyS1", "复制模式");
		// The radius text here uses the same pixel-count slot as the blur radius, with a
		// full-width colon before it.
		AddString("SceneCircleCopyS3", "操作半径：{0} 像素");

	//SceneCurveEdit
		AddString("SceneCurveEditS3", "新建曲线");
		AddString("SceneCurveEditS4", "选择曲线");
		AddString("SceneCurveEditS5", "编辑曲线");
		AddString("SceneCurveEditS6", "删除曲线");
	//------------
	//SceneCircleWarp
		AddString("SceneCircleWarpS1", "移动变形");
		AddString("SceneCircleWarpS2", "缩放变形");
		AddString("SceneCircleWarpS3", "旋转变形");
		// This entry and the other warp radius entries use an ASCII colon and a space before {0},
		// so 30 becomes 操作半径: 30 像素.
		AddString("SceneCircleWarpS4", "操作半径: {0} 像素");

	//SceneCircleRegionWarp
		AddString("SceneCircleRegionWarpS4", "刷新曲线");
		AddString("SceneCircleRegionWarpS5", "变形设置");
		AddString("SceneCircleRegionWarpS6", "移动变形");
		AddString("SceneCircleRegionWarpS7", "缩放变形");
		AddString("SceneCircleRegionWarpS8", "旋转变形");
		AddString("SceneCircleRegionWarpS9", "操作半径: {0} 像素");
		// The feather radius takes the same kind of pixel count as the operation radius just above
		// it.
		AddString("SceneCircleRegionWarpS10", "羽化半径: {0} 像素");
		AddString("SceneCircleRegionWarpS12", "选择区域");
		AddString("SceneCircleRegionWarpS13", "编辑区域");
		AddString("SceneCircleRegionWarpS14", "选区内变形");
		AddString("SceneCircleRegionWarpS15", "选区外变形");
		AddString("SceneCircleRegionWarpS16", "选区在上");
		AddString("SceneCircleRegionWarpS17", "选区在下");
		// There is no slot here, so the text shows exactly as written. SceneRegionCloneS8 holds
		// the same wording.
		AddString("SceneCircleRegionWarpS20", "正在预处理，请耐心等待...");

	//SceneRegionWarp
		AddString("SceneRegionWarpS1", "移动变形");
		AddString("SceneRegionWarpS2", "缩放变形");
		AddString("SceneRegionWarpS3", "旋转变形");
		AddString("SceneRegionWarpS4", "选择区域");
		AddString("SceneRegionWarpS5", "选择内区域");
		AddString("SceneRegionWarpS6", "选择外区域");
		AddString("SceneRegionWarpS7", "编辑区域");
		AddString("SceneRegionWarpS8", "刷新曲线");

	//SceneColorAdjust
		AddString("SceneColorAdjustS1", "亮度");
		AddString("SceneColorAdjustS2", "对比度");
		AddString("SceneColorAdjustS3", "饱和度");
		AddString("SceneColorAdjustS4", "亮度: {0} %");
		AddString("SceneColorAdjustS5", "对比度: {0} %");
		AddString("SceneColorAdjustS6", "饱和度: {0} %");

	//SceneCrop
		//Common
		AddString("SceneCropS1", "放弃");
		AddString("SceneCropS2", "确定");
		AddString("SceneCropS3", "裁剪");
		// Two slots are joined by the letter x. For example, 800 and 600 give 800x600, so the
		// order of the values decides which number comes first.
		AddString("SceneCropS4", "{0}x{1}");

	//SceneErase

		AddString("SceneEraseS1", "橡皮擦");
		AddString("SceneEraseS2", "擦除半径：{0} 像素");

	//SceneHandDrawn

		AddString("SceneHandDrawnS1", "当前颜色");
		AddString("SceneHandDrawnS2", "涂鸦");
		AddString("SceneHandDrawnS3", "擦除");
		AddString("SceneHandDrawnS4", "设置颜色");
		AddString("SceneHandDrawnS5", "取色");
		AddString("SceneHandDrawnS6", "画笔半径: {0} 像素");
		AddString("SceneHandDrawnS7", "擦除半径：{0} 像素");

	//SceneRegionClone
		AddString("SceneRegionCloneS1", "克隆");
		AddString("SceneRegionCloneS2", "区域选择");
		AddString("SceneRegionCloneS4", "羽化半径: {0} 像素");
		AddString("SceneRegionCloneS5", "编辑区域");
		AddString("SceneRegionCloneS6", "刷新区域");
		AddString("SceneRegionCloneS8", "正在预处理，请耐心等待...");

	//SceneRegionPointWarp
		AddString("SceneRegionPointWarpS2", "变形设置");
		AddString("SceneRegionPointWarpS3", "移动变形");
		AddString("SceneRegionPointWarpS4", "缩放变形");
		AddString("SceneRegionPointWarpS5", "旋转变形");
		AddString("SceneRegionPointWarpS6", "操作半径: {0} 像素");
		AddString("SceneRegionPointWarpS7", "羽化半径: {0} 像素");
		AddString("SceneRegionPointWarpS8", "选择区域");
		AddString("SceneRegionPointWarpS9", "编辑区域");
		AddString("SceneRegionPointWarpS10", "刷新区域");

	//SceneRemoveAcne
		AddString("SceneRemoveAcneS1", "祛痘");
		AddString("SceneRemoveAcneS5", "操作半径: {0} 像素");
		AddString("SceneRemoveAcneS6", "处理中...");

	//SceneRemoveRedEye   
		AddString("SceneRemoveRedEyeS1", "去红眼");
		AddString("SceneRemoveRedEyeS5", "操作半径: {0} 像素");

	//SceneResize
		AddString("SceneResizeS4", "图片尺寸");
		AddString("SceneResizeS5", "宽（像素）");
		AddString("SceneResizeS6", "高（像素）");
		AddString("SceneResizeS7", "按比例变化");
		// This uses the same two-slot pattern as SceneCropS4.
		AddString("SceneResizeS8", "{0}x{1}");

	//SceneRotate
		//Common
		AddString("SceneRotateS4", "水平翻转");
		AddString("SceneRotateS5", "竖直翻转");
		AddString("SceneRotateS6", "顺时针旋转");
		AddString("SceneRotateS7", "逆时针旋转");

	//SceneSkin
		AddString("SceneSkinS1", "磨皮强度: {0}");
		AddString("SceneSkinS2", "美白强度: {0}");
		AddString("SceneSkinS3", "操作半径: {0}");
		AddString("SceneSkinS4", "柔软度: {0}");
		AddString("SceneSkinS5", "制做面膜");
		AddString("SceneSkinS6", "擦除面膜");
		AddString("SceneSkinS7", "磨皮模式");
		AddString("SceneSkinS8", "美白模式");
		AddString("SceneSkinS9", "运行");
		// Like the other waiting messages, this text has no slot, so no progress value can appear
		// in it.
		AddString("SceneSkinS10", "处理中, 请耐心等待...");

	//SceneMosaic
		AddString("SceneMosaicS1", "马赛克");
		AddString("SceneMosaicS2", "设置");
		AddString("SceneMosaicS3", "方形");
		AddString("SceneMosaicS4", "六边形");
		AddString("SceneMosaicS5", "马赛克大小：{0} 像素");
		AddString("SceneMosaicS6", "马赛克半径：{0} 像素");

	//SceneMlsWarp
		AddString("SceneMlsWarpS1", "编辑控制点");
		AddString("SceneMlsWarpS2", "变形");

	//SceneHome
		AddString("SceneHomeS1", "打开照片");
		AddString("SceneHomeS2", "关于应用");
		AddString("SceneHomeS3", "退出程序");

	//SceneAbout
		AddString("SceneAboutS1", "返回");
		AddString("SceneAboutS2", "照片专业整形");
		AddString("SceneAboutS3", "版本: 2018");
		AddString("SceneAboutS4", "© EXAMPLE STUDIO 2011-2018。保留所有版权。");

	//SceneMain
		AddString("SceneMainS1", "菜单");
		AddString("SceneMainS2", "放弃");
		AddString("SceneMainS3", "重置");
		AddString("SceneMainS4", "后退一步");
		AddString("SceneMainS5", "前进一步");
		AddString("SceneMainS6", "保存");
		AddString("SceneMainS7", "前后对比");
	//SceneMainMessageReset
		AddString("SceneMainMessageResetS1", "确定重置？");
		// This body text is the only long entry in the reset block; the two short entries after it
		// hold the reset and cancel words.
		AddString("SceneMainMessageResetS2", "重置后，图像将恢复到打开时的初始状态，之前的所有操作将无效，并且无法恢复。");
		AddString("SceneMainMessageResetS3", "重置");
		AddString("SceneMainMessageResetS4", "取消");

	//SceneMainMessageCancel
		AddString("SceneMainMessageCancelS1", "确定放弃？");
		AddString("SceneMainMessageCancelS2", "返回后之前的所有操作将无效。");
		AddString("SceneMainMessageCancelS3", "放弃");
		AddString("SceneMainMessageCancelS4", "取消");

	//OpenPhotoFailed
		AddString("OpenPhotoFailedS1", "打开图片失败");
		AddString("OpenPhotoFailedS2", "图片未能成功加载！");
		AddString("OpenPhotoFailedS3", "知道啦");
		

	//SavePhotoFailed
		AddString("SavePhotoFailedS1", "保存图片失败");
		AddString("SavePhotoFailedS2", "图片未能成功保存！");
		AddString("SavePhotoFailedS3", "知道啦");
		

	//SavePhotoSuccess
		AddString("SavePhotoSuccessS1",  "图片保存成功");
		// The saved location goes into {0}, after a full-width colon and a space.
		AddString("SavePhotoSuccessS2", "保存位置： {0}");
		AddString("SavePhotoSuccessS3", "知道啦");
		

	//SceneMainMenu
		AddString("SceneMainMenuS01", "功能菜单");
		AddString("SceneMainMenuS0", "返回");
		AddString("SceneMainMenuS1", "常规工具");//常规
		AddString("SceneMainMenuS2", "变形工具");//手绘
		AddString("SceneMainMenuS3", "复制工具");//修复
		AddString("SceneMainMenuS4", "美化工具");//皮肤
		AddString("SceneMainMenuS5", "其他工具");//高级
		AddString("SceneMainMenuS11", "旋转图片");
		AddString("SceneMainMenuS12", "裁剪");
		AddString("SceneMainMenuS13", "改变尺寸");
		//-------------------------
		AddString("SceneMainMenuS14", "快速变形");
		// S15 to S17 share one label and differ only in their trailing digit.
		AddString("SceneMainMenuS15", "区域变形1");
		AddString("SceneMainMenuS16", "区域变形2");
		AddString("SceneMainMenuS17", "区域变形3");
		AddString("SceneMainMenuS18", "控制点变形");
		AddString("SceneMainMenuS19", "曲线编辑");
		AddString("SceneMainMenuS20", "快速复制");
		AddString("SceneMainMenuS21", "选区克隆");
		AddString("SceneMainMenuS22", "皮肤美化");
		AddString("SceneMainMenuS23", "祛痘");
		AddString("SceneMainMenuS24", "去红眼");
		AddString("SceneMainMenuS25", "涂鸦");
		AddString("SceneMainMenuS26", "模糊");
		AddString("SceneMainMenuS27", "调整颜色");
		AddString("SceneMainMenuS28", "橡皮擦");
		AddString("SceneMainMenuS29", "马赛克");

	//ProgressDialog
		AddString("ProgressDialogS1", "{0} %");
		AddString("ProgressDialogS2", "处理中，请稍后...");
		AddString("ProgressDialogS3", "正在进行预处理，请稍后...");
	}

	/// <summary>
	/// The first call builds the table, and every later call returns that same object.
	/// </summary>
	public static LanguageChinese Instance()
	{
		if (mInstance == null)
		{
			mInstance = new LanguageChinese();
		}
		return mInstance;
	}
	/// <summary>
	/// This cache for Instance() stays null until the first call.
	/// </summary>
	private static LanguageChinese mInstance = null;
}
