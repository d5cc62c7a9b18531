/*
 * Keeps a bounded list of states with a pointer to the current one. Add stores a new state after
 * the pointer and discards any redo tail. Undo and Redo move the pointer and return the state it
 * lands on, and Reset goes back to the first state. Entry 0 is a fixed base that Undo never passes
 * and trimming never removes.
 */
using System.Collections.Generic;
using UnityEngine;

// 操作历史表：用于 撤销、重做 功能。
public class OperationHistory<T>
{
	private List<T> mOperationList;				// 操作列表
	private int mOperationPointer;				// 操作指针：指向当前位置
	private int mFullSize;						// 最大容量：控制撤销、重做步数

	public OperationHistory(int fullSize)
	{
        mOperationList = new List<T>();
        mOperationPointer = -1;
		mFullSize = fullSize;
	}

	// 增加一步。
	public void Add(T operation)
	{
		mOperationPointer++;

		mOperationList.Insert(mOperationPointer, operation);

		mOperationList.RemoveRange(mOperationPointer + 1, mOperationList.Count - mOperationPointer - 1);

		if (mOperationList.Count > mFullSize)
        {
			// Drops the oldest entries after the base. Example with fullSize 3: [A,B,C] at pointer
			// 2, then Add D gives [A,B,C,D] at 3. This removes B, giving [A,C,D], and the pointer
			// moves back by one to 2.
			mOperationList.RemoveRange(1, mOperationList.Count - mFullSize);
			mOperationPointer = mOperationPointer - (mOperationList.Count - mFullSize + 1);
		}
	}

    // 清空操作历史表。
    public void Clear()
    {
        mOperationPointer = -1;
        mOperationList.Clear();
    }

	// 得到最大长度。
	public int FullSize()
	{
		return mFullSize;
	}
	
	// 得到已有步数。
	public int Count()
	{
		return mOperationList.Count;
	}

	public T Reset()
	{
        if (mOperationList.Count > 0)
        {
            mOperationPointer = 0;

            mOperationList.RemoveRange(1, mOperationList.Count - 1);

            return mOperationList[mOperationPointer];
        }
        else
            return default(T);
	}

	public T Undo()
	{
        if (mOperationPointer > 0)
        {
            mOperationPointer--;

            // Returns the state to restore, not the step being undone; default(T) means there is
            // nothing to undo.
            return mOperationList[mOperationPointer];
        }
        else
            return default(T);
	}

	public T Redo()
	{
        if (mOperationPointer < mOperationList.Count - 1)
        {
            mOperationPointer++;

            return mOperationList[mOperationPointer];
        }
        else
            return default(T);
	}

	public T Current()
	{
        if ((mOperationPointer >= 0) && (mOperationPointer <= mOperationList.Count - 1))
        {
            return mOperationList[mOperationPointer];
        }
        else
            return default(T);
	}
	
	public bool CanUndo()
	{
		return (mOperationPointer > 0);
	}
	
	public bool CanRedo()
	{
		return (mOperationPointer < mOperationList.Count - 1);
	}
	
	public bool CanReset()
	{
		return (mOperationPointer > 0);
	}
	
	public int GetCurrentPointer()
	{
		return mOperationPointer;
	}
	
	public List<T> GetPrivateList()
	{
		return mOperationList;
	}
}
