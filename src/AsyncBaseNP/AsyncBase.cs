/*
 * Keeps a shared list of pending tasks. Each call to Activate polls them and runs the finish
 * callbacks of those that are done. A task counts as done through a caller check, a delay that
 * runs out, or at once when it has no check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AsyncBaseNP
{
    public static class AsyncBase
    {
        public static List<BaseTask> s_lstNormalTask = new List<BaseTask>();

        public static List<BaseTask> s_lstTaskToRemove = new List<BaseTask>();

        public static void Activate()
        {
            s_lstTaskToRemove.Clear();
            for (int i = 0; i < s_lstNormalTask.Count; i++)
            {
                if (s_lstNormalTask[i].DoCheck())
                {
                    s_lstTaskToRemove.Add(s_lstNormalTask[i]);
                    // At most 10 tasks finish per call; tasks past the tenth finished one wait and
                    // are checked again on the next call.
                    if (s_lstTaskToRemove.Count >= 10)
                    {
                        break;
                    }
                }
            }
            if (s_lstTaskToRemove.Count > 0)
            {
                for (int j = 0; j < s_lstTaskToRemove.Count; j++)
                {
                    // The callback runs before the task leaves the list.
                    s_lstTaskToRemove[j].DoFinish();
                    s_lstNormalTask.Remove(s_lstTaskToRemove[j]);
                }
            }
        }

        public static void AddNormalTask(object obj, object param, ResourceLoader.OnFinishEventHandler finish = null, CheckDoneHandler check = null)
        {
            s_lstNormalTask.Add(new BaseTask(obj, param, check, finish));
        }

        public static void AddNormalTask(object obj, object param, ResourceLoader.OnFinishEventHandler finish, int nDelayTime)
        {
            s_lstNormalTask.Add(new BaseTask(obj, param, nDelayTime, finish));
        }
    }

    public class BaseTask
    {
        public object obj;

        public object param;

        public long lDelayTime;

        public CheckDoneHandler check = null;

        public ResourceLoader.OnFinishEventHandler finish = null;

        public BaseTask(object obj, object param, int nDelayTime, ResourceLoader.OnFinishEventHandler finish)
        {
            // The delay is nDelayTime times 1000, at least 1, added to the current tick count; 2
            // gives 2000 ticks, and 0 still waits 1 tick.
            lDelayTime = ToolFunction.GetTickCount() + Mathf.Max(nDelayTime * 1000, 1);
            this.obj = obj;
            this.param = param;
            check = DoCheckTime;
            this.finish = finish;
        }

        public BaseTask(object obj, object param, CheckDoneHandler check, ResourceLoader.OnFinishEventHandler finish)
        {
            this.obj = obj;
            this.param = param;
            this.check = check;
            this.finish = finish;
        }

        public bool DoCheck()
        {
            if (check == null)
            {
                // A task made with no check finishes on the first Activate after it is added.
                return true;
            }
            return check(obj, param);
        }

        public bool DoCheckTime(object obj, object param)
        {
            return ToolFunction.GetTickCount() >= lDelayTime;
        }

        public void DoFinish()
        {
            try
            {
                if (finish != null)
                {
                    finish(obj, param);
                }
            }
            catch (System.Exception e)
            {
                // The error is logged here, so one failing callback doesn't stop Activate from
                // finishing and removing the other tasks.
                Debug.LogError("AsyncBase DoFinish callback catch exception !!\n" + e.ToString() + "\n\nparam = " + param);
            }
        }
    }
}
