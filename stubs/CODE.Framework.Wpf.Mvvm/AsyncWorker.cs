// Stand-in for CODE.Framework.Wpf.Mvvm (not served here): AsyncWorker runs work off the UI thread and completes on it.
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CODE.Framework.Wpf.Mvvm
{
    public static class AsyncWorker
    {
        /// <summary>
        /// Runs worker on a pool thread, then completeMethod with its result on the UI thread (the thread of
        /// Application.Current, else the calling thread). The model, if given, shows workingStatus meanwhile
        /// and is Ready again before completeMethod runs. An exception from worker is rethrown on the UI thread.
        /// </summary>
        public static void Execute<TResult>(Func<TResult> worker, Action<TResult> completeMethod, ViewModel model = null,
            ModelStatus workingStatus = ModelStatus.Loading)
        {
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            if (model != null) model.Status = workingStatus;
            Task.Run(() =>
            {
                var result = default(TResult);
                ExceptionDispatchInfo error = null;
                try
                {
                    result = worker();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
                dispatcher.BeginInvoke(new Action(() =>
                {
                    if (model != null) model.Status = ModelStatus.Ready;
                    error?.Throw();
                    completeMethod?.Invoke(result);
                }));
            });
        }
    }
}
