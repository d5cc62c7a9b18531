/*
 * Holds the app-wide state of an image editor: the active language table, the edit history of
 * textures, and a second list that keeps one "before" texture for each run of equal image size.
 * Instance() builds it on first use. The constructor picks Chinese or English strings, creates
 * both lists, clears them, and in the Unity editor adds a test texture. AddHistory, UndoHistory,
 * RedoHistory and ResetHistory move the history first and then realign the before index by
 * matching width and height. GetTextureBefore reads the texture at that index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

////////////////////////////////////////////////////////////////////
public class App
{
	private static App mInstance = null;
	// 历史列表
	public OperationHistory<Texture2D> mHistoryList;
	// 显示广告条
	public bool mIsShowAdBanner = false;
	// 广告条高度
	public int mAdBannerHeight = 0;

	//历史前步列表
	private List<Texture2D> mHistoryTextureBefore;
	//历史前步索引
	private int mHistoryTextureBeforeIndex;

	// 构造函数
	private App()
	{
		// 加载语言文件
		if (Application.systemLanguage == SystemLanguage.Chinese ||
			Application.systemLanguage == SystemLanguage.ChineseSimplified)
		{
			// Only Chinese and ChineseSimplified reach this branch; ChineseTraditional and every
			// other system language fall through to English.
			LanguageServer.SetLanguage(LanguageChinese.Instance());
		}
		else
		{
			LanguageServer.SetLanguage(LanguageEnglish.Instance());
		}

		// 清空
		mHistoryList = new OperationHistory<Texture2D>(6);
		// This list must exist before Clear() below, because Clear empties both lists and sets the
		// before index to -1.
		mHistoryTextureBefore = new List<Texture2D>();
		Clear();

		// test
		if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
		{
			AddHistory(Resources.Load<Texture2D>("Common/Textures/test"));
		}
	}

	public static App Instance()
	{
		if (mInstance == null)
		{
			mInstance = new App();
		}
		return mInstance;
	}

	// 获取物体前的图像
	public Texture2D GetTextureBefore()
	{
		// The index is -1 after Clear, and the Undo and Redo walks can push it past either end, so
		// any out-of-range index returns null instead of throwing.
		if (mHistoryTextureBeforeIndex >= 0 && mHistoryTextureBeforeIndex < mHistoryTextureBefore.Count)
		{
			return mHistoryTextureBefore[mHistoryTextureBeforeIndex];
		}
		return null;
	}

	// 清空
	public void Clear()
	{
		mHistoryList.Clear();
		mHistoryTextureBefore.Clear();
		mHistoryTextureBeforeIndex = -1;
	}

	// 添加历史
	public void AddHistory(Texture2D texture)
	{
		// Adding the texture that is already current does nothing, so the same step is never
		// recorded twice in a row.
		if (texture != mHistoryList.Current())
		{
			mHistoryList.Add(texture);

			int count = mHistoryTextureBefore.Count;
			if (count == 0)
			{
				mHistoryTextureBefore.Add(texture);
				mHistoryTextureBeforeIndex = 0;
			}
			else
			{
				//如果和当前不一样
				if (mHistoryTextureBefore[mHistoryTextureBeforeIndex].width != texture.width ||
					mHistoryTextureBefore[mHistoryTextureBeforeIndex].height != texture.height)
				{
					// A new size opens a new before entry. A same-size texture keeps the older
					// entry, so the before image stays the first one of that size. Example: the
					// list is [A 100x100, B 50x50] and the index is 0 after an undo. Adding E
					// 60x60 inserts it at 1, giving [A, E, B], and the RemoveRange below then
					// drops B.
					mHistoryTextureBeforeIndex++;
					if (mHistoryTextureBeforeIndex >= count)
					{
						mHistoryTextureBefore.Add(texture);
					}
					else
					{
						mHistoryTextureBefore.Insert(mHistoryTextureBeforeIndex, texture);
					}
				}
				//清空后面的部分
				mHistoryTextureBefore.RemoveRange(mHistoryTextureBeforeIndex + 1, mHistoryTextureBefore.Count - mHistoryTextureBeforeIndex - 1);
			}
		}
	}

	// 返回历史操作
	public Texture2D UndoHistory()
	{

		// After the undo, the before index walks back until an entry matches the size of the
		// returned texture. Example: with [A 100x100, D 80x80] at index 1, a 100x100 result lands
		// on index 0.
		Texture2D tex = Instance().mHistoryList.Undo();

		//安排映射
		while (mHistoryTextureBefore[mHistoryTextureBeforeIndex].width != tex.width ||
			   mHistoryTextureBefore[mHistoryTextureBeforeIndex].height != tex.height)
		{
			mHistoryTextureBeforeIndex--;
			if (mHistoryTextureBeforeIndex < 0)
			{
				break;
			}
		}
		return tex;
	}

	// 重置历史操作
	public Texture2D ResetHistory()
	{
		Texture2D tex = Instance().mHistoryList.Reset();

		//安排映射
		mHistoryTextureBefore.Clear();
		// A reset leaves exactly one before entry: the texture the history returned.
		mHistoryTextureBefore.Add(tex);
		mHistoryTextureBeforeIndex = 0;
		return tex;
	}

	// 重做历史操作
	public Texture2D RedoHistory()
	{
		Texture2D tex = Instance().mHistoryList.Redo();


		//安排映射
		while (mHistoryTextureBefore[mHistoryTextureBeforeIndex].width != tex.width ||
			   mHistoryTextureBefore[mHistoryTextureBeforeIndex].height != tex.height)
		{
			// This mirrors UndoHistory, but the walk goes forward and stops once the index passes
			// the last entry.
			mHistoryTextureBeforeIndex++;
			if (mHistoryTextureBeforeIndex >= mHistoryTextureBefore.Count)
			{
				break;
			}
		}

		return tex;
	}

	public void SavePhoto()
	{
		PNPlatform platform = PNPlatform.mInstance;
		if (platform != null)
		{
			// The texture passed to the save dialog is the current history step, not the before
			// image.
			platform.SavePhotoDialog(mHistoryList.Current());
		}
	}

	public void OpenPhoto()
	{
		PNPlatform platform = PNPlatform.mInstance;
		if (platform != null)
		{
			platform.OpenPhotoDialog();
		}
	}

	public void ClosePhoto()
	{

	}

	public void SetTextureOriginal(Texture2D texture)
	{
		Clear();
		// Clear runs first so AddHistory takes its empty-list path, making the new texture both
		// the only history step and before entry 0.
		AddHistory(texture);
	}
}
