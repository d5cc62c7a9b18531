//////////////////////////////////////////////////////////////////////////////////////////
public class LanguageEnglish : Language
{
	/// <summary>
	/// The constructor is private, so this table is built only through Instance(), and the
	/// AddString calls below run once per process.
	/// </summary>
	private LanguageEnglish()
	{
		// App's constructor picks this table for every system language except Chinese and
		// ChineseSimplified, so it also serves ChineseTraditional and all other languages.
		SetName("English");
		//Common
		AddString("CommonS1", "Cancel");
		// The words in the Common block come back in many screen blocks below under their own
		// keys. For example, Reset is also SceneEraseS2 and SceneMosaicS2.
		AddString("CommonS2", "Reset");
		AddString("CommonS3", "Undo");
		AddString("CommonS4", "Redo");
		AddString("CommonS5", "Complete");
		AddString("CommonS6", "View");
		AddString("CommonS7", "Zoom: {0}%");
		// The radius here carries no unit, so 20 shows as Radius: 20.
		AddString("CommonS8", "Radius: {0}");

		//SceneSplash
		AddString("SceneSplashS1", "Photo");
		// Joined with a space, S1 and S2 give the same text as the single strings SceneAboutS2 and
		// SceneMainS0.
		AddString("SceneSplashS2", "Plastic Surgery Professional");
		AddString("SceneSplashS3", "2018");

		//ColorPickerDialog
		AddString("ColorPickerDialogS1", "Color Picker");
		AddString("ColorPickerDialogS2", "Red");
		AddString("ColorPickerDialogS3", "Green");
		AddString("ColorPickerDialogS4", "Blue");
		AddString("ColorPickerDialogS5", "Alpha");
		AddString("ColorPickerDialogS6", "Ok");
		AddString("ColorPickerDialogS7", "Cancel");

		//SceneBlur
		AddString("SceneBlurS0", "Blur");
		AddString("SceneBlurS1", "Blur: {0}%");
		// The trailing space after {0} is part of the text, so 8 gives "Radius: 8 " ending in a
		// space. SceneCircleWarpS4 and SceneMosaicS7 to S9 end the same way.
		AddString("SceneBlurS2", "Radius: {0} ");
		AddString("SceneBlurS3", "Zoom: {0}%");
		AddString("SceneBlurS4", "Blur");
		AddString("SceneBlurS5", "Reset");
		AddString("SceneBlurS6", "Undo");
		AddString("SceneBlurS7", "Redo");
		AddString("SceneBlurS8", "View");
		AddString("SceneBlurS9", "Complete");

		//SceneCircleCopy
		AddString("SceneCircleCopyS0", "Rapid Copy");
		AddString("SceneCircleCopyS1", "Rapid Copy");
		AddString("SceneCircleCopyS3", "Radius: {0}");
		AddString("SceneCircleCopyS4", "Feather: {0}");

		//SceneCurveEdit
		AddString("SceneCurveEditS0", "Curve Edit");
		AddString("SceneCurveEditS3", "New");
		AddString("SceneCurveEditS4", "Select");
		AddString("SceneCurveEditS5", "Edit");
		AddString("SceneCurveEditS6", "Delete");

		//SceneCircleWarp
		AddString("SceneCircleWarpS0", "Rapid Circle Warp");
		AddString("SceneCircleWarpS1", "Move");
		AddString("SceneCircleWarpS2", "Scale");
		AddString("SceneCircleWarpS3", "Rotate");
		// This radius string has no colon, so 30 shows as "Radius 30 ".
		AddString("SceneCircleWarpS4", "Radius {0} ");

		//SceneCircleRegionWarp
		AddString("SceneCircleRegionWarpS0", "Cut Region Warp");
		//Common
		AddString("SceneCircleRegionWarpS4", "Refresh");
		AddString("SceneCircleRegionWarpS5", "Setting");
		AddString("SceneCircleRegionWarpS6", "Move");
		AddString("SceneCircleRegionWarpS7", "Scale");
		AddString("SceneCircleRegionWarpS8", "Rotate");
		AddString("SceneCircleRegionWarpS9", "Radius: {0}");
		AddString("SceneCircleRegionWarpS10", "Feather: {0}");
		AddString("SceneCircleRegionWarpS12", "Region Select");
		AddString("SceneCircleRegionWarpS13", "Region Edit");
		// S14 and S15 choose between inside and outside the region, and S16 and S17 choose between
		// top and bottom.
		AddString("SceneCircleRegionWarpS14", "Morph inside the region");
		AddString("SceneCircleRegionWarpS15", "Morph outside the region");
		AddString("SceneCircleRegionWarpS16", "Region at the top");
		AddString("SceneCircleRegionWarpS17", "Region at the bottom");
		// There is no slot, so this waiting text shows as written whatever the progress is.
		AddString("SceneCircleRegionWarpS20", "Processing, waiting...");

		//SceneRegionWarp
		AddString("SceneRegionWarpS0", "Region Warp");
		AddString("SceneRegionWarpS1", "Complete");
		// Numbers are assigned within each block, so the same word can sit under different
		// numbers. Reset is SceneRegionWarpS2 here but SceneRotateS6 in the rotate block.
		AddString("SceneRegionWarpS2", "Reset");
		AddString("SceneRegionWarpS3", "Undo");
		AddString("SceneRegionWarpS4", "Redo");
		AddString("SceneRegionWarpS5", "View");
		AddString("SceneRegionWarpS6", "Move");
		AddString("SceneRegionWarpS7", "Scale");
		AddString("SceneRegionWarpS8", "Rotate");
		AddString("SceneRegionWarpS9", "Region Inner Select");
		AddString("SceneRegionWarpS10", "Region Outer Select");
		AddString("SceneRegionWarpS11", "Region Edit");
		// A literal % follows the slot, so the value must already be a percentage. For example,
		// 200 shows as Zoom: 200%.
		AddString("SceneRegionWarpS12", "Zoom: {0}%");

		//SceneColorAdjust
		AddString("SceneColorAdjustS0", "Color Adjust");
		AddString("SceneColorAdjustS4", "Brightness: {0}%");
		AddString("SceneColorAdjustS5", "Contrast: {0}%");
		AddString("SceneColorAdjustS6", "Saturation: {0}%");

		//SceneCrop
		AddString("SceneCropS0", "Crop Photo");
		AddString("SceneCropS1", "Complete");
		AddString("SceneCropS2", "Reset");
		AddString("SceneCropS3", "Apply");
		// Two slots are joined by the letter x. For example, 1024 and 768 give 1024x768, so the
		// order of the values sets which number leads.
		AddString("SceneCropS4", "{0}x{1}");

		//SceneErase
		AddString("SceneEraseS0", "Erase");
		AddString("SceneEraseS1", "Complete");
		AddString("SceneEraseS2", "Reset");
		AddString("SceneEraseS3", "Undo");
		AddString("SceneEraseS4", "Redo");
		AddString("SceneEraseS5", "View");
		AddString("SceneEraseS6", "Erase");
		AddString("SceneEraseS7", "Radius: {0}");
		AddString("SceneEraseS8", "Zoom: {0}%");

		//SceneHandDrawn
		AddString("SceneHandDrawnS0", "Hand Drawn");
		AddString("SceneHandDrawnS1", "Complete");
		AddString("SceneHandDrawnS2", "Reset");
		AddString("SceneHandDrawnS3", "Undo");
		AddString("SceneHandDrawnS4", "Redo");
		AddString("SceneHandDrawnS5", "View");
		AddString("SceneHandDrawnS6", "Current");
		AddString("SceneHandDrawnS7", "Drawn");
		AddString("SceneHandDrawnS8", "Erase");
		AddString("SceneHandDrawnS9", "Palette");
		// S9 and S10 name the two colour actions. S12 and S13 further down hold identical text.
		AddString("SceneHandDrawnS10", "Pipette");
		AddString("SceneHandDrawnS11", "Zoom: {0}%");
		AddString("SceneHandDrawnS12", "Radius: {0}");
		AddString("SceneHandDrawnS13", "Radius: {0}");

		//SceneRegionClone
		AddString("SceneRegionCloneS0", "Region Clone");
		AddString("SceneRegionCloneS1", "Complete");
		AddString("SceneRegionCloneS2", "Reset");
		AddString("SceneRegionCloneS3", "View");
		AddString("SceneRegionCloneS4", "Region Select");
		AddString("SceneRegionCloneS5", "Region Edit");
		AddString("SceneRegionCloneS6", "Clone");
		AddString("SceneRegionCloneS7", "Feather: {0}");
		AddString("SceneRegionCloneS8", "Zoom: {0}%");
		AddString("SceneRegionCloneS9", "Precessing, waiting...");

		//SceneRegionPointWarp
		AddString("SceneRegionPointWarpS0", "Region Point Warp");
		AddString("SceneRegionPointWarpS1", "Complete");
		AddString("SceneRegionPointWarpS2", "Reset");
		AddString("SceneRegionPointWarpS3", "Undo");
		AddString("SceneRegionPointWarpS4", "Redo");
		AddString("SceneRegionPointWarpS5", "View");
		AddString("SceneRegionPointWarpS6", "Move");
		AddString("SceneRegionPointWarpS7", "Scale");
		AddString("SceneRegionPointWarpS8", "Rotate");
		AddString("SceneRegionPointWarpS9", "Region Select");
		AddString("SceneRegionPointWarpS10", "Region Edit");
		AddString("SceneRegionPointWarpS11", "Zoom: {0}%");

		//SceneRemoveAcne
		AddString("SceneRemoveAcneS0", "Acne");
		AddString("SceneRemoveAcneS1", "Complete");
		AddString("SceneRemoveAcneS2", "Reset");
		AddString("SceneRemoveAcneS3", "Undo");
		AddString("SceneRemoveAcneS4", "Redo");
		AddString("SceneRemoveAcneS5", "View");
		AddString("SceneRemoveAcneS6", "Acne");
		AddString("SceneRemoveAcneS7", "Radius: {0}");
		AddString("SceneRemoveAcneS8", "Zoom: {0}%");
		// There is no slot here, unlike the radius and zoom entries around it.
		AddString("SceneRemoveAcneS9", "Processing...");

		//SceneRemoveRedEye
		AddString("SceneRemoveRedEyeS0", "Remove RedEye");
		AddString("SceneRemoveRedEyeS1", "Complete");
		AddString("SceneRemoveRedEyeS2", "Reset");
		AddString("SceneRemoveRedEyeS3", "Undo");
		AddString("SceneRemoveRedEyeS4", "Redo");
		AddString("SceneRemoveRedEyeS5", "View");
		AddString("SceneRemoveRedEyeS6", "Remove RedEye");
		AddString("SceneRemoveRedEyeS7", "Radius: {0}");
		AddString("SceneRemoveRedEyeS8", "Zoom: {0}%");

		//SceneResize
		AddString("SceneResizeS0", "Resize");
		AddString("SceneResizeS4", "Image Size");
		AddString("SceneResizeS5", "Width");
		AddString("SceneResizeS6", "Height");
		AddString("SceneResizeS7", "By Ratio");
		// This uses the same two-slot pattern as SceneCropS4, joined with x.
		AddString("SceneResizeS8", "{0}x{1}");

		//SceneRotate
		AddString("SceneRotateS0", "Rotate Photo");
		AddString("SceneRotateS1", "Flip H");
		AddString("SceneRotateS2", "Flip V");
		AddString("SceneRotateS3", "Rotate CW");
		// S3 and S4 are opposite rotation directions, and S1 and S2 are the two flip axes.
		AddString("SceneRotateS4", "Rotate CCW");
		AddString("SceneRotateS5", "Complete");
		AddString("SceneRotateS6", "Reset");

		//SceneSkin
		AddString("SceneSkinS0", "Skin Beauty");
		AddString("SceneSkinS1", "Dermabrasion: {0}");
		AddString("SceneSkinS2", "Whitening: {0}");
		AddString("SceneSkinS3", "Radius: {0}");
		AddString("SceneSkinS4", "Soft: {0}");
		AddString("SceneSkinS5", "Mask");
		AddString("SceneSkinS6", "Erase");
		AddString("SceneSkinS7", "Dermabrasion");
		AddString("SceneSkinS8", "Whitening");
		AddString("SceneSkinS9", "Run");
		// Like ProgressDialogS2, this text has no slot, so no percentage can be shown in it.
		AddString("SceneSkinS10", "Processing, waiting...");

		//SceneMosaic
		AddString("SceneMosaicS0", "Mosaic");
		AddString("SceneMosaicS1", "Complete");
		AddString("SceneMosaicS2", "Reset");
		AddString("SceneMosaicS3", "Undo");
		AddString("SceneMosaicS4", "Redo");
		AddString("SceneMosaicS5", "View");
		AddString("SceneMosaicS6", "Mosaic");
		AddString("SceneMosaicS7", "Size: {0} ");
		AddString("SceneMosaicS8", "Radius: {0} ");
		// The zoom text keeps a trailing space after the % sign, so 50 gives "Zoom: 50% ".
		AddString("SceneMosaicS9", "Zoom: {0}% ");

		//SceneMlsWarp
		AddString("SceneMlsWarpS0", "Control Points Warp");
		AddString("SceneMlsWarpS1", "Complete");
		AddString("SceneMlsWarpS2", "Reset");
		AddString("SceneMlsWarpS3", "Undo");
		AddString("SceneMlsWarpS4", "Redo");
		AddString("SceneMlsWarpS5", "View");
		// S6 to S8 are three modes that sit beside the shared Complete, Reset, Undo, Redo and View
		// words.
		AddString("SceneMlsWarpS6", "Node Edit");
		AddString("SceneMlsWarpS7", "Group Edit");
		AddString("SceneMlsWarpS8", "Warp");
		AddString("SceneMlsWarpS9", "Zoom: {0}%");

		//SceneHome
		AddString("SceneHomeS1", "Open Photo");
		AddString("SceneHomeS2", "Disclaimer");
		AddString("SceneHomeS3", "About");
		AddString("SceneHomeS4", "Exit");

		//SceneAbout
		AddString("SceneAboutS0", "About");
		AddString("SceneAboutS1", "Back");
		AddString("SceneAboutS2", "Photo Plastic Surgery Professional");
		AddString("SceneAboutS3", "Version: 2018");
		AddString("SceneAboutS4", "© EXAMPLE STUDIO 2011-2018. All rights reserved.");

		//SceneDisclaimer
		AddString("SceneDisclaimerS0", "Disclaimer");
		AddString("SceneDisclaimerS1", "Disclaimer");
		AddString("SceneDisclaimerS3", "Accept");
		AddString("SceneDisclaimerS4", "Reject");
		AddString("SceneDisclaimerS5", "You have accepted");
		AddString("SceneDisclaimerS6", "Back");
		// The four pieces joined by + make one string passed as a single argument. Its three \n
		// escapes split it into four lines of text.
		AddString("SceneDisclaimerS7", 
				"Although we simulated as many plastic surgery results as possible in the software, but this software is just a digital image processing application.\n"+
		        "The effects of software processing are for reference only and cannot be used as the basis for your final decision. There may be significant differences between the actual surgical results and the software simulation results.\n"+
		        "In this regard, we do not assume any responsibility. Only certified surgeons can assess the results that can be achieved.\n"+
		        "Before any cosmetic surgery, you must always evaluate it with a certified surgeon.");

		//SceneMainMessageReset
		AddString("SceneMainMessageResetS1", "Reset Photo?");
		// This is a short body line for the reset confirmation; S3 and S4 hold the reset and
		// cancel words.
		AddString("SceneMainMessageResetS2", "All previous actions will be invalid after reset.");
		AddString("SceneMainMessageResetS3", "Reset");
		AddString("SceneMainMessageResetS4", "Cancel");

		//SceneMainMessageClose
		AddString("SceneMainMessageCloseS1", "Close Photo?");
		// The close confirmation uses the same four-key shape as the reset block above: a title, a
		// body and two action words.
		AddString("SceneMainMessageCloseS2", "The photo will be closed. Please confirm that it has been saved in time.");
		AddString("SceneMainMessageCloseS3", "Close");
		AddString("SceneMainMessageCloseS4", "Cancel");

		//OpenPhotoFailed
		AddString("OpenPhotoFailedS1", "Open failed!");
		AddString("OpenPhotoFailedS2", "The photo can not be loaded sucessfully!");
		AddString("OpenPhotoFailedS3", "Ok");

		//SavePhotoFailed
		AddString("SavePhotoFailedS1", "Photo saved failed !");
		AddString("SavePhotoFailedS2", "The photo can not be saved successfully!");
		AddString("SavePhotoFailedS3", "Ok");

		//SavePhotoSuccess
		AddString("SavePhotoSuccessS1", "Photo saved successfully !");
		// The saved path goes into {0} after "Path: ". For example, a folder string shows as Path:
		// followed by that folder.
		AddString("SavePhotoSuccessS2", "Path: {0}");
		AddString("SavePhotoSuccessS3", "Ok");

		//SceneMain
		AddString("SceneMainS0", "Photo Plastic Surgery Professional");
		AddString("SceneMainS1", "Reset");
		AddString("SceneMainS2", "Undo");
		AddString("SceneMainS3", "Redo");
		AddString("SceneMainS4", "Compare");
		// This zoom slot also expects a value already in percent, so 75 shows as Zoom: 75%.
		AddString("SceneMainS5", "Zoom: {0}%");

		//SceneMainMenu
		AddString("SceneMainMenuS0", "Main Menu");
		AddString("SceneMainMenuS1", "Back");
		AddString("SceneMainMenuS2", "Open Photo");
		AddString("SceneMainMenuS3", "Save Photo");
		AddString("SceneMainMenuS4", "Close Photo");
		AddString("SceneMainMenuS5", "About");
		AddString("SceneMainMenuS6", "Exit");
		// S7 and S8 hold two group labels. S11 to S29 name the tools, and S10 is not added.
		AddString("SceneMainMenuS7", "Plastic Surgery Tools");
		AddString("SceneMainMenuS8", "Common Tools");
		AddString("SceneMainMenuS9", "Disclaimer");
		AddString("SceneMainMenuS11", "Rotate");
		AddString("SceneMainMenuS12", "Crop");
		AddString("SceneMainMenuS13", "Resize");
		//-------------------------
		AddString("SceneMainMenuS14", "Rapid Warp");
		AddString("SceneMainMenuS15", "Cut Region Warp");
		AddString("SceneMainMenuS16", "Region Point Warp");
		AddString("SceneMainMenuS17", "Region Warp");
		AddString("SceneMainMenuS18", "Control Points Warp");
		AddString("SceneMainMenuS19", "Edit Curve");
		AddString("SceneMainMenuS20", "Rapid Copy");
		AddString("SceneMainMenuS21", "Region Clone");
		AddString("SceneMainMenuS22", "Skin Beauty");
		AddString("SceneMainMenuS23", "Acne");
		AddString("SceneMainMenuS24", "Remove RedEye");
		AddString("SceneMainMenuS25", "Hand Drawn");
		AddString("SceneMainMenuS26", "Blur");
		AddString("SceneMainMenuS27", "Color Adjust");
		AddString("SceneMainMenuS28", "Erase");
		AddString("SceneMainMenuS29", "Mosaic");

		//ProgressDialog
		AddString("ProgressDialogS1", "{0} %");
		AddString("ProgressDialogS2", "Processing, waiting...");
		// S2 and S3 hold identical text here, while the Chinese table words them differently.
		AddString("ProgressDialogS3", "Processing, waiting...");
	}

	/// <summary>
	/// The first call builds the table, and every later call returns that same object.
	/// </summary>
	public static LanguageEnglish Instance()
	{
		if (mInstance == null)
		{
			mInstance = new LanguageEnglish();
		}
		return mInstance;
	}
	/// <summary>
	/// This cache for Instance() stays null until the first call.
	/// </summary>
	private static LanguageEnglish mInstance = null;
};
