using System.Threading;
using UnityEngine;

/// <summary>
/// A task that runs Run on a background thread; the main thread polls Update every frame.
/// </summary>
public class PNThread
{
    // 进度：0..1，由工作线程写入。
    public float mProgress;

    private Thread mThread;

    // 在后台线程上开始 Run。
    public void Start()
    {
        mProgress = 0.0f;
        mThread = new Thread(RunLogged);
        mThread.IsBackground = true;
        mThread.Start();
    }

    // 每帧调用：Run 结束后返回 true。
    public bool Update()
    {
        return mThread != null && mThread.Join(0);
    }

    protected virtual void Run()
    {
    }

    // An exception in a worker is logged, as Unity logs one from any thread, so the task still ends.
    private void RunLogged()
    {
        try
        {
            Run();
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }
}
