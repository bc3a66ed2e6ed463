// Stand-in for the threaded-job helper: runs a job's ThreadFunction on a worker thread while the main loop waits, so the job is finished when Start returns.
using System;
using System.Threading;
using UnityEngine;

public class ThreadedJob
{
	public Action doOnFinished;

	// The game's jobs call OnFinished from their ThreadFunction and touch scene objects there, so the main loop
	// waits for the thread instead of running beside it.
	public void Start()
	{
		Thread thread = new Thread(Run);
		thread.IsBackground = true;
		thread.Start();
		thread.Join();
	}

	void Run()
	{
		try
		{
			ThreadFunction();
		}
		catch (Exception e)
		{
			Debug.Log("ThreadedJob: " + e.Message + "\n" + e.StackTrace);
		}
	}

	protected virtual void ThreadFunction()
	{
	}

	protected virtual void OnFinished()
	{
		if (doOnFinished != null)
		{
			doOnFinished();
		}
	}
}
