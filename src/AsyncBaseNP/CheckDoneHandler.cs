/*
 * The completion check of an AsyncBase task: polled on every AsyncBase.Activate, the task
 * finishes once it returns true.
 */
namespace AsyncBaseNP
{
    public delegate bool CheckDoneHandler(object obj, object param);
}
