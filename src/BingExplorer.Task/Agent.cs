/*
 * Runs as a Windows Phone background task that sets the app's first live tile to a randomly chosen
 * Bing image thumbnail. OnInvoke starts an asynchronous image list load. Its completion handler
 * picks one image and downloads that thumbnail, and the download handler saves the thumbnail to
 * isolated storage and points the tile at it. Both error branches and the success path end with
 * NotifyComplete.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using BingExplorer.Services;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace BingExplorer.Task
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// Static flag so that only the first agent instance created in the process attaches the
        /// unhandled exception handler.
        /// </summary>
        private static volatile bool _classInitialized;

        /// <remarks>
        /// ScheduledAgent constructor, initializes the UnhandledException handler
        /// </remarks>
        public ScheduledAgent()
        {
            if (!_classInitialized)
            {
                _classInitialized = true;
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        protected override void OnInvoke(ScheduledTask task)
        {
            BingImagesClient client = new BingImagesClient();
            client.LoadCompleted += client_LoadCompleted;
            client.LoadAsync();
        }

        private void client_LoadCompleted(object sender, LoadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // Next(0, Count) returns an index from 0 to Count minus 1, so with 8 images any of
                // indexes 0 through 7 can be chosen.
                Uri imageUri = new Uri(e.Images.ElementAt((new Random(Environment.TickCount)).Next(0, e.Images.Count())).Thumbnail);
                WebClient webClient = new WebClient();
                webClient.OpenReadCompleted += Image_OpenReadCompleted;
                webClient.OpenReadAsync(imageUri);
            }
            else
            {
                this.NotifyComplete();
            }
        }

        private void Image_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // CreateFile replaces the previous run's image at the same path, which the
                    // isostore URI below refers to.
                    using (var isoFileStream = isoFile.CreateFile("Shared/ShellContent/task.jpg"))
                    {
                        e.Result.CopyTo(isoFileStream);
                    }
                }

                var tileData = new StandardTileData();
                tileData.BackgroundImage = new Uri("isostore:/Shared/ShellContent/task.jpg");

                // The first entry in ActiveTiles is the application's primary tile.
                var tile = ShellTile.ActiveTiles.First();
                tile.Update(tileData);

                // Requests that the task named refresh run again about 60 seconds from now.
                ScheduledActionService.LaunchForTest("refresh", TimeSpan.FromSeconds(60.0));
                this.NotifyComplete();
            }
            else
            {
                this.NotifyComplete();
            }
        }
    }
}
