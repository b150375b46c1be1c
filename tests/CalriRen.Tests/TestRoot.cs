/*
 * Base class for test classes. The static constructor registers the three service hosts once per
 * process. Each instance creates its own temp data folder, points DatabaseUtilities.RootPath at
 * it, and deletes it on Dispose. Call runs an operation through ServiceClient and returns its
 * result.
 */
using System;
using System.IO;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CODE.Framework.Services.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalriRen.Tests
{
    /// <summary>
    /// Hosts the three services as the apps do and points the data root at a fresh temp folder, never the user's own.
    /// </summary>
    public abstract class TestRoot : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "calriren-tests", Guid.NewGuid().ToString("N"));

        static TestRoot()
        {
            ServiceGardenLocal.AddServiceHost(typeof(CalriRenService), typeof(ICalriRenService));
            ServiceGardenLocal.AddServiceHost(typeof(ReportService), typeof(IReportService));
            ServiceGardenLocal.AddServiceHost(typeof(ProtocolImportExportService), typeof(IProtocolImportExportService));
        }

        protected TestRoot()
        {
            Directory.CreateDirectory(Root);
            DatabaseUtilities.RootPath = Root;
        }

        protected static T Call<T>(Func<ICalriRenService, T> operation) => Call<ICalriRenService, T>(operation);

        protected static T Call<TContract, T>(Func<TContract, T> operation) where TContract : class
        {
            // ServiceClient.Call takes an action, so the result is passed out through this
            // captured local.
            T response = default;
            ServiceClient.Call<TContract>(s => response = operation(s));
            return response;
        }

        public void Dispose()
        {
            // An IOException, such as from a file still in use, is ignored, and the folder is then
            // left in temp.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
