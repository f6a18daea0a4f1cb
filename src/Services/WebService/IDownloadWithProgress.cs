/*
 * Declares a disposable file download that raises progress, completion and failure events once
 * started. It also declares its own parameterless DownloadCompletedHandler, separate from the
 * bonus handler of the same name.
 */
using ObnoLin.DependencyInterfaces;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObnoLin.Services.WebService
{
    public interface IDownloadWithProgress : IDisposable
    {
        event ProgressChangedHandler ProgressChanged;
        event DownloadCompletedHandler DownloadCompleted;
        event Action DownloadFailed;

        Task StartDownload();
    }

    public delegate void DownloadCompletedHandler();
}
